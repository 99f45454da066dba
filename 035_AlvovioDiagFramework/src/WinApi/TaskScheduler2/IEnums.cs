/*
 * Enums for scheduled-task data. Session change kinds use the fixed codes 1–4 and 7–8, so 5 and 6
 * are unused. Task states number 0–4, starting from Unknown.
 */
namespace Alvovio.Diag.Framework.WinApi.TaskScheduler2
{
    public enum TaskSessionStateChangeType
    {
        ConsoleConnect = 1,
        ConsoleDisconnect = 2,
        RemoteConnect = 3,
        RemoteDisconnect = 4,
        SessionLock = 7,
        SessionUnlock = 8
    }
    public enum TaskState
    {
        Unknown,
        Disabled,
        Queued,
        Ready,
        Running
    }
}
