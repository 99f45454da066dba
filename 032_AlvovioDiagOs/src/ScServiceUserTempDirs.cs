using Microsoft.Win32;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Os
{
    //--------------------------------------------------------------------------------
    /// <summary>Collect items selected for collection (e.g. directories)</summary>
    //--------------------------------------------------------------------------------
    public class ScServiceUserTempDirs : DirCollectorBase<ScServiceUserTempDir, ViewMultiDir, ViewDirectory>
    {
        //--------------------------------------------------------------------------------
        /// <summary>Execute the file collection</summary>
        //--------------------------------------------------------------------------------
        public override SdCmdTbl.Status Run()
        {
            // Adds nothing to the base behavior.
            return base.Run();
        }
    }
}
