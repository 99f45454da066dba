using System;
using System.ComponentModel;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Runs work on a BackgroundWorker that reports progress and can be cancelled; the completion
    /// callback runs whether the work ended normally or not.
    /// </summary>
    public static class SdBackgroundWorker
    {
        public delegate TResult WorkFn<TArg, TResult>(TArg arg);

        public static BackgroundWorker Do(Action work)
        {
            return Start((s, e) => work(), null, null);
        }

        public static BackgroundWorker Do(SdAction work, Action completed)
        {
            return Do(bw => work(), completed);
        }

        public static BackgroundWorker Do(Action<BackgroundWorker> work, Action completed, Action<ProgressChangedEventArgs> progress = null)
        {
            return Start((s, e) => work((BackgroundWorker)s), (s, e) => { if (completed != null) completed(); }, progress);
        }

        public static BackgroundWorker Do(Action<BackgroundWorker> work, Action<RunWorkerCompletedEventArgs> completed, Action<ProgressChangedEventArgs> progress = null)
        {
            return Start((s, e) => work((BackgroundWorker)s), (s, e) => completed(e), progress);
        }

        /// <summary>The work's result is the completion's e.Result.</summary>
        public static BackgroundWorker Do<T>(WorkFn<BackgroundWorker, T> work, Action<RunWorkerCompletedEventArgs> completed, Action<ProgressChangedEventArgs> progress = null)
        {
            return Start((s, e) => e.Result = work((BackgroundWorker)s), (s, e) => completed(e), progress);
        }

        static BackgroundWorker Start(DoWorkEventHandler work, RunWorkerCompletedEventHandler completed, Action<ProgressChangedEventArgs> progress)
        {
            var bw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bw.DoWork += work;
            if (completed != null)
                bw.RunWorkerCompleted += completed;
            if (progress != null)
                bw.ProgressChanged += (s, e) => progress(e);
            bw.RunWorkerAsync();
            return bw;
        }

        /// <summary>Ends the work with OperationCanceledException once cancellation is asked for.</summary>
        public static void CheckForCancel(this BackgroundWorker bw)
        {
            if (bw != null && bw.CancellationPending)
                throw new OperationCanceledException();
        }
    }
}
