using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    public class ScDirStats : ScDirs
    {
        /// <summary>
        /// Stats are collected after the main directory pass, once each ScDir has its expanded
        /// paths.
        /// </summary>
        protected override void PostCollect(IFileInfoCollector collector)
        {
            foreach (var x in Items)
                x.CollectStats(collector, this);
        }

        protected override string ProgressText { get { return "CollectDirStats_LT"; } }

        public override SdCmdTbl.Status Run()
        {
            return base.Run();
        }
    }
}
