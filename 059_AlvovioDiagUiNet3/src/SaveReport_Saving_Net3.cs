/*
 * Copies a session report to its destination behind a modal progress window, running the work on a
 * BackgroundWorker so the window stays responsive. The view model's Loaded handler fills in the
 * source and destination texts and starts the worker, passing it the window's progress bar. The
 * save's progress callback drives that bar and carries cancellation back into the save. Closing
 * the window and pressing its button both request cancellation. When the worker finishes, a clean
 * save clears the session's dirty flag and sends a size ping, and then the window closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using App = Alvovio.Diag.Ui.AppUi;
using Framework = Alvovio.Diag.Framework;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag;
using Alvovio.Help;
using Alvovio.Help.UI;
using DC = Alvovio.Help.DC;


namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Saving.xaml.cs
    /// </summary>
    public partial class Saving : Window
    {
        public Saving()
        {
            InitializeComponent();
            // Closing by any means routes through Cancel, including the Close call made when the
            // worker completes.
            this.Closing += new System.ComponentModel.CancelEventHandler(Saving_Closing);
        }
        void Saving_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (this.DataContext as SavingViewModel).Cancel();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SavingViewModel).Cancel();
        }

    } // end


    class SdbzSaveError : Ping
    {
        /// <summary>
        /// Constructing the ping sends it at once, so SendPing only has to create one.
        /// </summary>
        public static void SendPing() { new SdbzSaveError(); }
        internal SdbzSaveError()
        {
            this.Module = "SdbzSaveError";
            this.Send();
        }
    }

    class SdbzSize : Ping
    {
        internal SdbzSize()
        {
            this.Module = "SdbzSize";
        }
        internal void SendPing(long size)
        {
            // Each call appends another SizeInBytes parameter, which is why a fresh instance is
            // used for each ping.
            this.ParameterList.Add(new Parameter("SizeInBytes", size.ToString()));
            this.Send();
        }
    }

    /// <summary>
    /// Saving.xaml view model
    /// </summary>
    [Localize]
    public class SavingViewModel : WindowViewModel<Saving>
    {
        public string SourceFile { get; set; }
        public string DestFile { get; set; }

        public CustomerInfo CustomerInfo { get; set; }
        BackgroundWorker _BgWorker = new BackgroundWorker();

        public LtString Title { get; set; }
        public LtStringEx ActionText { get; set; }
        public string SourceFile_Text { get; set; }
        public string DestFile_Text { get; set; }

        public LtString SourceTitleStr { get; set; }
        public LtString DestTitleStr { get; set; }
        public LtString CancelStr { get; set; }


        /// <summary>
        /// ctor
        /// </summary>
        public SavingViewModel()
        {
            this.Title = UiNames.ThisApp;
            this.ActionText = "SavingFileDots_LT";
            SourceTitleStr = "SourceTitle_LT";
            DestTitleStr = "DestTitle_LT";
            CancelStr = "Cancel_LT";

            _BgWorker.WorkerSupportsCancellation = true;
            _BgWorker.WorkerReportsProgress = true;
            _BgWorker.DoWork += new DoWorkEventHandler(RunBackgroundThread);
            _BgWorker.ProgressChanged += new ProgressChangedEventHandler(_BgWorker_ProgressChanged);
            _BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_bgWorker_RunWorkerCompleted);
            this.Loaded += new ViewModelEventHandler(SavingViewModel_Loaded);
        }

        void SavingViewModel_Loaded(object sender, object eventArgs)
        {
            this.SourceFile_Text = this.SourceFile;
            this.DestFile_Text = this.DestFile;
            OnPropertyChanged("SourceFile_Text");
            OnPropertyChanged("DestFile_Text");
            OnPropertyChanged("ActionText");

            // The progress bar is passed as the worker argument so that the background callback
            // reaches it through e.Argument.
            _BgWorker.RunWorkerAsync(this.View.MyProgressBar);
        }

        void RunBackgroundThread(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Receives the save's position and range. It returns false once Cancel has been
            // requested, which is how a cancel reaches the running save.
            DC.ProgressCallbackFn progresCallbackFn = delegate(ulong pos, ulong range)
            {
                BulletMessageBoxVM.UpdateProgressBar(pos, range, e.Argument as ProgressBar);
                return worker.CancellationPending == false;
            };

            try
            {
                App.Current.Save(
                    this.SourceFile,
                    this.DestFile,
                    this.CustomerInfo,
                    progresCallbackFn);

                // A cancel that arrives after Save has returned is still reported as cancelled, so
                // completion skips the success steps.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                LtStringEx text = new LtStringEx("SaveException_LT", ex.Message);
                // Exceptions are shown here and then rethrown, so e.Error is set and completion
                // does not treat a failed save as a success.
                LtMessageBoxEx.Show(text);                        
                throw;
            }
        }


        /// <summary>
        /// The backgroundWorker complete process work
        /// </summary>
        void m_bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool closeWindow = true;

            if (e.Cancelled == false)
            {
                // The worker has already shown this failure to the user before rethrowing it.
                if (e.Error != null)
                {
                    LtStringEx.Translate(LtString.Format("SavingViewModel_ErrOccur_LT", e.Error.Message));
                }
                else
                {
                    // Reached only for a finished, uncancelled save without error. This is the one
                    // place here that marks the session clean, and the save page reads that flag
                    // into IsSaved.
                    Framework.App.Current.Sdb.IsDirty = false;
                    // ping the sdbz size...
                    try
                    {
                        // The size ping is best effort: a missing or unreadable destination file
                        // is ignored.
                        var finfo = new FileInfo(this.DestFile);
                        new SdbzSize().SendPing(finfo.Length);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (closeWindow)
                if (this.Control != null)
                    (this.Control as Saving).Close();
        }

        /// <summary>
        /// ProgressChanged Event to catch filename and progress value. This is where
        /// we update the fields and the progress bar, which is on a different thread
        /// from where the message comes from, so we can't update these directly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            string s = e.UserState as string;
            if (s != null)
            {
                this.DestFile_Text = s;
                OnPropertyChanged("DestFile_Text");
            }
            // A double is taken as a fraction of the whole and mapped onto 1000 steps with
            // truncation, so 0.2507 becomes 250 of 1000.
            double? v = e.UserState as double?;
            if (v != null)
            {
                var vl = v * 1000.0;
                var uv = (ulong?)vl;

                BulletMessageBoxVM.UpdateProgressBar((ulong)uv, 1000, this.View.MyProgressBar);
            }
        }


       public bool WasCanceled { get; private set; }

        internal void Cancel()
        {
            // Only requests cancellation. The worker notices it through the progress callback, and
            // again after the save returns.
            _BgWorker.CancelAsync();
        }

        delegate void Action();

    } // end class SavingViewModel

}
