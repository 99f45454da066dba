using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Handlers;
using Alvovio.Diag.Keywords.Collectors;
using Alvovio.Diag.Override;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Tables.BlockHelp;
using Alvovio.Diag.Tables.Definitions;
using Alvovio.Diag.Util;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    public class ScDirsPermission : DirCollectorBase<ScDirPermission, ViewMultiDir, ViewDirectory>
    {
        public override SdCmdTbl.Status Run()
        {
            return base.Run();
        }

        /// <summary>
        /// A resource key for the progress text, not the text itself.
        /// </summary>
        protected override string ProgressText { get { return "CollectDirPermissions_LT"; } }
    }
}
