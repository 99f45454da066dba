/*
 * Start-up run modes, some under alias names.
 */
namespace Alvovio.Help
{
    public enum RunMode
    {
        Normal,
        Silent,
        Relaunch,
        AutofixRelaunch,
        OpenSdb,
        ExtractFiles,
        ExtractEventLogs,
        DebugCommand,
        // names the start-up uses
        None = Normal,
        File = OpenSdb,
        ExtractEvtLogs = ExtractEventLogs,
        DebugLogging = DebugCommand,
        /// <summary>
        /// ReloadLast follows the alias DebugLogging = DebugCommand (7), so it takes 8; Automatic
        /// is 9 and Compact is 10.
        /// </summary>
        ReloadLast,
        Automatic,
        Compact
    }
}
