/*
 * A view with only a display name, source and path. Its XML object is null and its assembly name
 * is empty, and both are stored that way.
 */
using System.Windows.Markup;

using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class ScView : SdvView
    {
        private string _DisplayedBy;

		public override string DisplayedBy 
		{
			get { return _DisplayedBy; }
		}

		public override string XmlAssembly 
		{
			get { return string.Empty; }
		}

		public override object XmlObject 
		{
			get { return null; }
		}
		
        public ScView(string displayedBy, ObjectName source, string path) :
			base (source, path)
        {
			_DisplayedBy = displayedBy;
		}
	}
}
