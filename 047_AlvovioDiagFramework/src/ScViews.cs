/*
 * A collector holding a list of views, filled from markup through its content property. Its Run
 * writes each view to the database in list order and returns Done.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;

using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    [ContentProperty ("Views")]
    public class ScViews : Collector
    {
        public List <SdvView> Views { get; private set; }

        protected override bool AddNameToSource {
            get { return true; }
        }
        public override string ProgressOperation {
            get { return LtStringEx.Translate("CreatingViews_LT"); }
        }

        public ScViews() : base()
        {
            // Each instance starts with a distinct default name taken from a new GUID.
            this.Name = Guid.NewGuid().ToString();
            this.Views = new List <SdvView> ();
        }

        public override SdCmdTbl.Status Run ()
        {
			foreach (SdvView view in this.Views)
			{
				view.Write(this.Db);
			}
			return SdCmdTbl.Status.Done;
        }
    }
}
