/*
 * Records the process architecture at background startup in the shared BrileRoProperties.Current
 * object, where other code can read it.
 */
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


			// The check receives a null Process. A true result stores x64, and anything else
			// stores x32.
			if (WinApi.Process.IsWow64Process(proc))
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
