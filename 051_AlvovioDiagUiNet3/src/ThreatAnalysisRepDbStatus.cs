using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Whether the reputation database can be reached: UpdateStatus tests it in the background
    /// (through the threat scan's proxy settings) and raises PropertyChanged for RepDbStatus when
    /// the test ends; Cancel stops a running test.
    /// </summary>
    public class ThreatAnalysisRepDbStatus : NotifyPropertyChanged
    {
        public enum Status
        {
            Unknown,
            Available,
            NotAvailable,
            Failed = NotAvailable,
            NotConfigurable = NotAvailable,
        }

        private static ThreatAnalysisRepDbStatus _Current = new ThreatAnalysisRepDbStatus();
        private BackgroundWorker _Worker;
        private Status _RepDbStatus = Status.Unknown;

        public static ThreatAnalysisRepDbStatus Current
        {
            get { return _Current; }
        }

        public Status RepDbStatus
        {
            get { return _RepDbStatus; }
            private set
            {
                _RepDbStatus = value;
                OnPropertyChanged("RepDbStatus");
            }
        }

        public void UpdateStatus()
        {
            var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += (sender, e) => e.Result = SmrScanBase.UpdateIsRepDbAvailable2((BackgroundWorker)sender);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (_Worker == sender)
                    _Worker = null;
                RepDbStatus = (e.Error == null && !e.Cancelled && (bool)e.Result) ? Status.Available : Status.NotAvailable;
            };
            _Worker = worker;
            worker.RunWorkerAsync();
        }

        public void Cancel()
        {
            if (_Worker != null)
                _Worker.CancelAsync();
        }
    }
}
