/*
 * A collector step that stores a XAML flow document and a view that points at it. Run reads the
 * named XAML resource from this code's assembly, or from AssemblyName under the execution
 * directory. It writes that resource as a FlowDoc row, then writes a FlowDocView at Path carrying
 * the new row id.
 */
using System.IO;
using System.Reflection;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    public class ScFlowDocView : Collector
    {
        public override string ProgressOperation {
            get { return LtStringEx.Translate("CreatingViews_LT"); }
        }
        protected override bool AddNameToSource {
            get { return true; }
        }

		public string Xaml { get; set; }
		public string AssemblyName { get; set; }
		public string Path { get; set; }

        public ScFlowDocView() : base()
        {
		}
		public override SdCmdTbl.Status Run ()
		{
			ObjectName source = new ObjectName (this);
			long rowId = 0;
			
			if (string.IsNullOrEmpty (this.AssemblyName)) {
				rowId = new FlowDoc (this.Name, SdResource.GetString (Assembly.GetExecutingAssembly (), this.Xaml), new ObjectName()).Write (Db);
			} else {
				string aAssemblyName = System.IO.Path.Combine (App.Current.ExecutionDir, this.AssemblyName);
				Assembly assembly = VerifiedAssembly.LoadFrom (aAssemblyName);
				rowId = new FlowDoc (this.Name, SdResource.GetString (assembly, this.Xaml), new ObjectName()).Write (Db);
			}
						
			// This runs after the FlowDoc write because the view needs the row id that Write
			// returned.
			new FlowDocView (source, this.Path, rowId).Write (Db);
			return SdCmdTbl.Status.Done;
		}  
    }
}
