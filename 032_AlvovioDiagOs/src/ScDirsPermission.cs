using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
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
