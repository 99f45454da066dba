using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Diag.Override;
using Alvovio.Diag.Tables;

using Alvovio.Diag.Tables.Definitions;
using Alvovio.Diag.Keywords.Collectors;

namespace Alvovio.Diag.Os
{
    public class ScDirs : DirCollectorBase<ScDir, ViewMultiDir, ViewDirectory>
    {
        public override SdCmdTbl.Status Run()
        {
            return base.Run();
        }
    }
}
