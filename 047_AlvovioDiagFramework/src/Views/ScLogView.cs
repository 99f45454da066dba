/*
 * A log view whose only stored setting is a log type name, wrapped in a serializable Data struct
 * for the LogView display.
 */
using System;
using System.Windows.Markup;

using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework.Views
{
    public class ScLogView : SdvView
    {
		public string LogType { get; set; }

		public ScLogView (string log_type, ObjectName source, string path) :
			base (source, path)
		{
			this.LogType = log_type;
		}

		public override string DisplayedBy 
		{
			get { return "SdvData.LogView"; }
		}

		public override object XmlObject 
		{
			// A new Data is built on each read, so Write stores LogType as it stands at that
			// moment.
			get { return new Data (this.LogType); }
		}

		public override string XmlAssembly 
		{
			get { return "ScriptEngine.dll"; }
		}

		[Serializable]
		public struct Data
		{
			public string LogType;

			public Data (string type)
			{
				this.LogType = type;
			}
		}
    }
}
