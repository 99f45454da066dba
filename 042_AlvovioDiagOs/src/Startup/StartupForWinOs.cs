using Alvovio.Diag.Framework;
using WinApi = Alvovio.Diag.Framework.WinApi;
using System.Diagnostics;
using Alvovio.Help.Globals;



namespace Alvovio.Diag.Os.Startup
{
    /// <summary>
    /// Windows specific startup work.
    /// </summary>
    public class StartupForWinOs : Alvovio.Help.Startup.IStartupForOs
    {
        /// <summary>
        /// Determines the architecture the application runs under.
        /// </summary>
		public void BackgroundInit()
		{
			SetAppArchitecture();
		}

		private void SetAppArchitecture()
		{
			Process proc = null;


			// A 64-bit process runs on 64-bit Windows; a 32-bit one does when it runs under WOW64
			// (IsWow64Process of a null process asks about this one).
			if (System.Environment.Is64BitProcess || WinApi.Process.IsWow64Process(proc))
			{
				BrileRoProperties.Current.Architecture = Alvovio.Diag.Framework.SdOs.OsArchitecture.x64;
			}
			else
			{
				BrileRoProperties.Current.Architecture = Alvovio.Diag.Framework.SdOs.OsArchitecture.x32;
			}
		}
    }
}
