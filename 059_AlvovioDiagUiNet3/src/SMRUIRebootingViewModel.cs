/*
 * Brief transition screen for the reboot path. Once its control loads, a BackgroundWorker waits
 * 500 ms off the UI thread. When the wait ends, the owning SMRUiViewModel's Exit closes the SMRUi
 * window.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    internal class SMRUiRebootingViewModel : UserControlViewModel<SMRUiRebooting>
    {
        private SMRUiViewModel _SMRUiViewModel;

        public LtString RebootingStr { get; set; }

        BackgroundWorker bw = new BackgroundWorker();

        internal SMRUiRebootingViewModel(SMRUiViewModel sMRUiViewModel)
        {
            RebootingStr = "Rebooting_LT";

            _SMRUiViewModel = sMRUiViewModel;

            Loaded += new ViewModelEventHandler(SMRUiRebootingViewModel_Loaded);
        }

        /// <summary>
        /// Handlers are attached here, so the worker starts only after the control is loaded, not
        /// at construction.
        /// </summary>
        void SMRUiRebootingViewModel_Loaded(object sender, object eventArgs)
        {
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerAsync();
        }

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted runs on the thread that started the worker when it has a
            // synchronization context, so the window is closed from the UI thread.
            _SMRUiViewModel.Exit();
        }

        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(500);
        }
    }
}
