using System;
using System.ComponentModel;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A background worker that carries the session it was started for, so its handlers can reach
    /// that session.
    /// </summary>
    [DesignerCategory("Code")]
    public class SfdcBackgroundWorker : BackgroundWorker
    {
        public SfdcBackgroundWorker(SfdcSession session) { SfdcSession = session; }

        public SfdcSession SfdcSession { get; private set; }

        /// <summary>
        /// Starts the work on this worker; its result is the completion's e.Result. The handlers stay
        /// on the worker, so RunWorkerAsync runs the same work again (a retry with new credentials).
        /// </summary>
        public SfdcBackgroundWorker Do<T>(SdBackgroundWorker.WorkFn<SfdcBackgroundWorker, T> work, Action<RunWorkerCompletedEventArgs> completed, Action<ProgressChangedEventArgs> progress)
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            DoWork += (s, e) => e.Result = work(this);
            RunWorkerCompleted += (s, e) => completed(e);
            ProgressChanged += (s, e) => progress(e);
            RunWorkerAsync();
            return this;
        }
    }
}
