using Alvovio.Help.Globals;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Reporter that only runs on Windows platforms.
    /// </summary>
    public abstract class ReporterWin : Reporter
    {
        /// <summary>
        /// Every derived reporter is limited to Windows platforms unless its own constructor sets
        /// OS again.
        /// </summary>
        protected ReporterWin()
        {
            OS = PlatformId.Windows | PlatformId.WinConsole;
        }
    }
}
