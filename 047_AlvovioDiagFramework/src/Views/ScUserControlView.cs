/*
 * A view that names a user control by assembly and type name. Its XML object is a serializable
 * Data struct that copies both strings for the UserControlView display.
 */
using System;
using System.Windows.Markup;

using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework.Views
{
    public class ScUserControlView : SdvView
    {
		public string UcAssembly { get; set; }
		public string UcTypeName { get; set; }

		public ScUserControlView (ObjectName source, string path,
			string ucAssembly, string ucTypeName) :
			 base (source, path)
		{
			UcAssembly = ucAssembly;
			UcTypeName = ucTypeName;
		}
		
		public override string DisplayedBy 
		{
			get { return @"SdvData.UserControlView"; }
		}

		public override object XmlObject 
		{
			// The copy is made at read time, so changes to UcAssembly or UcTypeName made before
			// Write are included.
			get { return new Data (this); }
		}

		public override string XmlAssembly 
		{
			get { return @"ScriptEngine.dll"; }
		}

		[Serializable]
		public struct Data
		{
			public string UcAssembly;
			public string UcTypeName;

			public Data (ScUserControlView scUserControlView)
			{
				UcAssembly = scUserControlView.UcAssembly;
				UcTypeName = scUserControlView.UcTypeName;
			}
		}
	}
}
