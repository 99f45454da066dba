namespace Alvovio.Help
{
    /// <summary>
    /// How the application was started.
    /// </summary>
    public enum RunMode
    {
        Normal,
        Silent,
        Relaunch,
        AutofixRelaunch,
        OpenSdb,
        ExtractFiles,
        ExtractEventLogs,
        DebugCommand
    }
}
