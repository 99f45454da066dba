/*
 * Shows a progress dialog, records a trace while a threat scan builds its SMR, then uploads the
 * resulting trace files to support and closes the dialog. Create must run before Ftp, because only
 * DisplayMesg (called from Create) creates the dialog that every later UI call uses. An exception
 * from CreateSmr is kept in a field and reported in a ping before each upload rather than thrown.
 * The uploader reports percentages through the shared BackgroundWorker, and the handler forwards
 * them to the dialog on the UI thread.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Factory;
using Alvovio.Help.Pings;
using Alvovio.Help.Reporting;

namespace Alvovio.Diag.Smr
{
    class SmrFtpWpp
    {
        #region  private/publics
        /// <summary>
        /// Shared with SupportFtpUploader; here only its ProgressChanged event is used, to move the
        /// dialog's bar during uploads.
        /// </summary>
        private BackgroundWorker _BackgroundWorker = new BackgroundWorker();
        private TCustomMessageProgressBox _TCustomMessageProgressBox;
        private SupportFtpUploader _SupportFtpUploader;
        private string _Cancel;
        /// <summary>
        /// Stays null unless CreateSmr throws; each upload ping then carries "Null exception".
        /// </summary>
        private Exception _Exception;
        /// <summary>
        /// Ftp searches this logger's OutputDirectory for the trace files to upload.
        /// </summary>
        public SmrWppLogger SmrWppLogger = new SmrWppLogger("Init");
        #endregion

        #region  SmrFtpWpp - ctor
        internal SmrFtpWpp()
        {
            // BackgroundWorker.ReportProgress throws InvalidOperationException unless
            // WorkerReportsProgress is true.
            _BackgroundWorker.WorkerReportsProgress = true;
            _BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(_BackgroundWorker_ProgressChanged);
        }
        #endregion

        #region  Create - CreateSmr
        /// <summary>
        /// Opens the dialog first, then enables logging only around CreateSmr. Any exception is
        /// caught, so Disable always runs. Returns this so Ftp can be chained, e.g. new
        /// SmrFtpWpp().Create(scan).Ftp().
        /// </summary>
        internal SmrFtpWpp Create(ThreatScan threatScan)
        {
            DisplayMesg();
            SmrWppLogger.Enable();

            try
            {
                threatScan.CreateSmr(App.Current.MachineId);
            }
            catch (Exception ex) { _Exception = ex; }

            SmrWppLogger.Disable();
            return this;
        }
        #endregion

        #region  Ftp - To Support
        /// <summary>
        /// Uploads matching files one at a time and stops at the first upload that does not end as
        /// Finished. If no file matches, nothing is uploaded and the dialog simply closes.
        /// </summary>
        internal void Ftp()
        {
            _SupportFtpUploader = new SupportFtpUploader(_BackgroundWorker);

            SdFactory.Return<Alvovio.Help.Globals.IUiProperties>().InvokeUiThread(delegate
            {
                _TCustomMessageProgressBox.ShowProgressBar();
            });
            // Directory.GetFiles guarantees no order, so the upload order is not fixed.
            string[] fileList = Directory.GetFiles(SmrWppLogger.OutputDirectory, "SmrTrace_Init*.etl");
            foreach (string file in fileList) if (Ftp(file) == false) break;
            Close();
        }
        #endregion

        #region  DisplayMesg - show progress bar messge
        /// <summary>
        /// The dialog is created inside the UI-thread delegate, so the field is set there and not
        /// on the calling thread.
        /// </summary>
        private void DisplayMesg()
        {
            SdFactory.Return<Alvovio.Help.Globals.IUiProperties>().InvokeUiThread(delegate
            {
                _TCustomMessageProgressBox = SdFactory.Create<TCustomMessageProgressBox>();
                _Cancel = _TCustomMessageProgressBox.Show("CreateSmrWpp_LT", UiNames.ThisApp, "Cancel_LT");
            });
        }
        #endregion

        #region  ShowMessage - show progress message
        private void ShowMessage(string text)
        {
            SdFactory.Return<Alvovio.Help.Globals.IUiProperties>().InvokeUiThread(delegate
            {
                _TCustomMessageProgressBox.UpdateText(text);
            });
        }
        #endregion

        #region  Ftp - to internal support
        /// <summary>
        /// Sends a ping naming the file and the Create error before each upload, then resets the
        /// bar to 0. Returns true only when the upload status is Finished.
        /// </summary>
        private bool Ftp(string file)
        {
            string fileName = Path.GetFileName(file);
            new JsonPing<SmrWppError>(new SmrWppError()
            {
                File = fileName,
                Exception = _Exception==null ? "Null exception" : _Exception.Message
            }).Send();
            ShowMessage(LtString.Format("UploadSmrWpp_LT", fileName));
            ProgressChanged(0);

            NetworkCredential credential = null;

            return (_SupportFtpUploader.UploadFileToSupport(file, credential, null, false) == UploadStatus.Finished);
        }
        #endregion

        #region  _BackgroundWorker_ProgressChanged - progress changed
        /// <summary>
        /// Only forwards the percentage; ProgressChanged does the hop to the UI thread.
        /// </summary>
        void _BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressChanged(e.ProgressPercentage);
        }
        #endregion

        #region  ProgressChanged
        private void ProgressChanged(int percent)
        {
            SdFactory.Return<Alvovio.Help.Globals.IUiProperties>().InvokeUiThread(delegate
            {
                _TCustomMessageProgressBox.ProgressChanged(percent);
            });
        }
        #endregion
        #region  Close - close progress bar dlg
        internal void Close()
        {
            SdFactory.Return<Alvovio.Help.Globals.IUiProperties>().InvokeUiThread(delegate
            {
                _TCustomMessageProgressBox.CloseWindow();
            }, true);
        }
        #endregion
    }
}
