using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Os
{
    public class ScFilePermissions : FileCollectorBase<ScFilePermission, ViewFiles, ViewFiles>
    {
        public override SdCmdTbl.Status Run()
        {
            return base.Run();
        }
        protected override string ProgressText { get { return "CollectFilePermissions_LT"; } }
    }
}
