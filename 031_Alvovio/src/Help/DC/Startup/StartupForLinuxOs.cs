/*
 * Sets the global architecture during background startup from the output of `uname -m`: 64-bit
 * when it is exactly x86_64, 32-bit for any other value.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Help.Globals;

namespace Alvovio.Help.DC.Startup
{
    public class StartupForLinuxOs : Alvovio.Help.Startup.IStartupForOs
    {
        public void BackgroundInit()
        {
            SetArchitecture();
        }

        void SetArchitecture()
        {
            // Trim removes the trailing newline; a failed run yields an empty string and so the
            // 32-bit setting.
            String chArch = NixCmd.StringOut("uname", "-m").Trim();
            if (chArch == "x86_64")
            {
                BrileRoProperties.Current.Architecture = SdOs.OsArchitecture._64;
                return;
            }
            BrileRoProperties.Current.Architecture = SdOs.OsArchitecture._32;
        }

    }
}
