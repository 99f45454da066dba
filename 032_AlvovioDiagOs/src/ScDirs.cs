using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Diag.Tables;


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
