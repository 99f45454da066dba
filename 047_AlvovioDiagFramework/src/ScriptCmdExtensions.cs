using System;
using System.ComponentModel;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A cancel asked of the background worker stops the work with OperationCanceledException,
    /// which the script engine and the start-up catch as a cancelled run.
    /// </summary>
    public static class ScriptCmdExtensions
    {
        public static void CheckForCancel(this BackgroundWorker worker)
        {
            if (worker != null && worker.CancellationPending)
                throw new OperationCanceledException();
        }
    }
}
