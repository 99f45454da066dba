using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Runs work on a background worker behind a modal progress window: ShowDialog returns when the
    /// work is done, with its return value in Result. An exception of the work is thrown again from
    /// ShowDialog. completed, when given, gets the result before the window closes.
    /// </summary>
    [Localize]
    public class QuickProgressVM<T> : WindowViewModel<QuickProgress>
    {
        private readonly Func<BackgroundWorker, T> _Work;
        private readonly Action<T> _Completed;
        private Exception _Error;

        public QuickProgressVM(string label, Func<BackgroundWorker, T> work, Action<T> completed = null)
        {
            _Work = work;
            _Completed = completed;
            Label = label;
        }

        [Localize]
        public LtString Label { get; private set; }

        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set { _IsIndeterminate = value; OnPropertyChanged("IsIndeterminate"); }
        }

        private int _Progress;
        public int Progress
        {
            get { return _Progress; }
            private set { _Progress = value; OnPropertyChanged("Progress"); }
        }

        public T Result { get; private set; }

        public new Nullable<bool> ShowDialog()
        {
            UpdateIsoText();

            var bw = new BackgroundWorker { WorkerReportsProgress = true };
            bw.DoWork += (s, e) => e.Result = _Work(bw);
            bw.ProgressChanged += (s, e) => Progress = e.ProgressPercentage;
            bw.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                    _Error = e.Error;
                else
                    Result = (T)e.Result;

                if (_Completed != null && _Error == null)
                    _Completed(Result);

                View.Close();
            };
            View.Loaded += (s, e) => bw.RunWorkerAsync();

            var rc = base.ShowDialog();
            if (_Error != null)
                ExceptionDispatchInfo.Capture(_Error).Throw();
            return rc;
        }
    }
}
