/*
 * A view whose XML object is a ViewObject naming an object type, shown by the VarClassView
 * display.
 */
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class ScVarClassView : SdvView
    {
		public override string DisplayedBy 
		{
			get { return @"SdvData.VarClassView"; }
		}

		public override string XmlAssembly 
		{
			get { return _XmlAssembly; }
		}

		public override object XmlObject 
		{
			get { return _XmlObject; }
		}

		

		/// <summary>
		/// Not set by the constructor; the type passed there lives only in the stored ViewObject.
		/// </summary>
		public string ObjectType { get; set; }

		private string _XmlAssembly;
		private object _XmlObject;
		
        public ScVarClassView (ObjectName source, string path, string objectType) : 
			base (source, path)
        {
			_XmlAssembly = "ScriptEngine.dll";
			_XmlObject = new ViewObject (objectType);
        }
    }
    
    public class ViewObject
    {
        public string ViewType { get; set; }
        
        public ViewObject() {}
        public ViewObject (string viewType)
        {
            ViewType = viewType;
        }
    }
}
