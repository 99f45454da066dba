/*
 * Hosts the main window and its view model. The constructor attaches a MainWindowViewModel, then
 * either maximizes the window on screens narrower than 1024 pixels or sizes it to 1024x600,
 * centered. On closing with unsaved data, the window asks whether to save and may cancel the close
 * to go to the Home or Save page instead. For the diagnostic app type, the first close is
 * cancelled so a usefulness survey can run through WasToolUseful, which sets WasHelpfulDisplayed
 * and closes the window again. On that second pass through Closing, both checks are skipped. The
 * title can also show the current report file's name.
 */
using System;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class MainWindow
    {
        /// <summary>
        /// Yields null whenever DataContext is not a MainWindowViewModel.
        /// </summary>
        private MainWindowViewModel ViewModel { get { return DataContext as MainWindowViewModel; } }

        public MainWindow()
        {
            InitializeComponent();

            // The instance is not kept in a field, so the window reaches it later only through
            // DataContext.
            new MainWindowViewModel(this);

            // Determine Screen Width and manipulate the window as appropriate
            double width = ActualWidth;

            // Min Window Width is 1024, so adjust for smaller window sizes
            if (System.Windows.SystemParameters.PrimaryScreenWidth < 1024)
            {
                // Sets the window to the "MAXIMIZED" state
                this.WindowState = WindowState.Maximized;
            }
            // For larger windows, shrink to 1024 Width
            else
            {
                // For example, a screen 1366 pixels wide gets a 1024x600 window, while an
                // 800-pixel screen is maximized instead.
                this.Width = 1024;
                this.Height = 600;
            }
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public MainWindow(string title)
            : this()
        {
            // This runs after the parameterless constructor has created the view model, so
            // ViewModel is available here.
            ViewModel.Title = title;
        }

        public MainWindow(string title, bool isFileNameInTitle)
            : this(title)
        {
            ViewModel.IsFileNameInTitle = isFileNameInTitle;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            App.Current.OnAppWindowRendered(BrileRoDisplay);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The flag is set before any prompt, so it stays true even if the close is cancelled
            // below.
            App.Current.IsClosing = true;

            // The user is prompted only when there is unsaved data and the survey has not yet run,
            // so the second Closing pass after WasToolUseful skips this block.
            if (App.Current.Sdb != null && App.Current.Sdb.IsDirty && !ViewModel.WasHelpfulDisplayed)
            {
                var str = LtString.Format("WarnExitBeforeSave_LT", "Alvovio Help");
                var ret = LtMessageBox.Show(str, Alvovio.Help.UiNames.ThisApp, System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                // Cancel keeps the window open and does nothing else.
                if (ret == System.Windows.Forms.DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                // Yes does not close the window: the paths below cancel the close and navigate to
                // Save or Home, except the default branch of the inner switch. An answer of No
                // falls through to the survey check further down.
                if (ret == System.Windows.Forms.DialogResult.Yes)
                {
                    // According to requirements, if no products were scanned, cancel and highlight tab out.
                    //     This is okay even if there were scan attempts that did not succeed

                    // But then, the exception will be if an LP is available, then go ahead and save.

                    // If only the Self Help Scans are present, it is assued the user has decided this is as good as it gets.
                    // So save the data

                    int productScanCount = 0;
                    using (var db = App.Current.Sdb.OpenDb())
                    {
                        // Counts scans other than self-help ones, and the database handle is
                        // disposed before any dialog is shown.
                        productScanCount = SdProdScan.NonSelfHelpScans(db);
                    }

                    if (productScanCount == 0)
                    {
                        // If only self-help scans exist but the LP scan has completed, the code
                        // falls through to the normal Save navigation.
                        if (!ThreatScanSettings.Current.ScanLPCompleted)
                        {
                            // Yes returns to Home so more scans can be run, and No goes on to
                            // Save.
                            switch (LtMessageBox.Show("WarnIfOnlySelfHelpScans_LT", System.Windows.Forms.MessageBoxButtons.YesNo))
                            {
                                case System.Windows.Forms.DialogResult.Yes:
                                    AppUi.Current.Navigate(AppUi.Button.Home.ToString());
                                    e.Cancel = true;
                                    break;
                                case System.Windows.Forms.DialogResult.No:
                                    AppUi.Current.Navigate(AppUi.Button.Save.ToString());
                                    e.Cancel = true;
                                    break;
                                default:
                                    break;
                            }
                            // Returns without reaching the survey check; in the default branch the
                            // close is not cancelled.
                            return;
                        }
                    }

                    // Reached when scans other than self-help ones exist, or when the LP scan has
                    // completed.
                    AppUi.Current.Navigate(AppUi.Button.Save.ToString());
                    e.Cancel = true;
                    return;
                }
            }

            // The survey check is skipped during a reboot, after the survey has already run, and
            // for app types other than Diag.
            if (SdRebooter.IsRebooting == false
                && this.ViewModel.WasHelpfulDisplayed == false
                && App.Current.Type == AppType.Diag)
            {
                e.Cancel = true;
                // This close is cancelled, and WasToolUseful closes the window itself afterwards.
                this.ViewModel.WasToolUseful();
            }
        }

    }

    public class MainWindowViewModel : WindowViewModel<MainWindow>
    {
        public System.Windows.Media.Brush BackGroundPanel { get; set; }
        /// <summary>
        /// Set once the survey step has run; both checks in Window_Closing read it so that the next
        /// close attempt goes through.
        /// </summary>
        internal bool WasHelpfulDisplayed { get; private set; }
        internal bool IsFileNameInTitle { get; set; }

        /// <summary>
        /// Created only when View.Close throws, and used to retry the close later.
        /// </summary>
        System.ComponentModel.BackgroundWorker _Bw;

        string _Title;
        public string Title
        {
            get
            {
                // For example, _Title "Report" with the file "data\x.sdbz" gives "Report:
                // x.sdbz", with two spaces after the colon.
                if (IsFileNameInTitle && !string.IsNullOrEmpty(CurrentSDBZFile))
                {
                    return string.Format("{0}:  {1}", _Title, System.IO.Path.GetFileName(CurrentSDBZFile));
                }
                return _Title;
            }
            internal set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }

        string _currentSDBZFile;
        public string CurrentSDBZFile
        {
            get
            {
                return _currentSDBZFile;
            }
            set
            {
                if (_currentSDBZFile != value)
                {
                    _currentSDBZFile = value;
                    OnPropertyChanged("CurrentSDBZFile");
                    // Title is computed from the file name, so bindings on Title are told to
                    // refresh only when the flag is on.
                    if (IsFileNameInTitle)
                    {
                        OnPropertyChanged("Title");
                    }
                }
            }
        }

        public virtual System.Windows.Visibility StatusBarVisibility
        {
            get
            {
                // Reads the value from AppUi3 each time; the setter is empty, so assignments have
                // no effect.
                return (AppUi.Current as AppUi3).StatusBarVisibility;
            }
            private set
            {
            }
        }

        public MainWindowViewModel(MainWindow window)
            : base(window)
        {
            BackGroundPanel = System.Windows.Media.Brushes.White;
            IsFileNameInTitle = false;
            WasHelpfulDisplayed = false;
            // Passes close events on to the application UI's OnClosing.
            Closing += new ViewModelEventHandler(MainWindowViewModel_Closing);
        }

        void MainWindowViewModel_Closing(object sender, object eventArgs)
        {
            AppUi.Current.OnClosing(sender, eventArgs);
        }

        internal void WasToolUseful()
        {
            // Defaults to true, so if opening the database or reading the variable throws, the
            // survey is still shown.
            bool isHelpfullDisplayed = true;
            try
            {
                using (var db = App.Current.Sdb.OpenDb())
                {
                    // Reads the stored "IsHelpfulDisplayed" variable, which falls back to true
                    // when it is not set.
                    isHelpfullDisplayed = DbVar.Get<bool>(db, "IsHelpfulDisplayed", true);
                }
            }
            catch (Exception)
            {
            }
            if (isHelpfullDisplayed)
            {
                try
                {
                    // Hides the main window while the survey dialog is shown modally.
                    View.Visibility = Visibility.Hidden;
                }
                catch (Exception)
                {
                }
                new HowHelpfulVM().ShowDialog();
            }
            // Set before Close so that the Closing handler, entered again by View.Close, lets the
            // window close.
            WasHelpfulDisplayed = true;
            try
            {
                View.Close();
            }
            catch (Exception)
            {
                // WPF throws if Close is called while the window is already closing, which is the
                // case when this runs from Window_Closing. A worker therefore waits off the UI
                // thread and tries again when it completes.
                _Bw = new System.ComponentModel.BackgroundWorker();
                _Bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(_Bw_RunWorkerCompleted);
                _Bw.DoWork += new System.ComponentModel.DoWorkEventHandler(_Bw_DoWork);
                _Bw.RunWorkerAsync();
            }
        }
        void _Bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Sleeps for 3 milliseconds; the delay only serves to run Close after the current
            // Closing handler has returned.
            System.Threading.Thread.Sleep(3);
        }

        void _Bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                View.Close();
            }
            catch (Exception)
            {
                // Retries until Close succeeds, reusing the same worker because it has already
                // finished its run.
                _Bw.RunWorkerAsync();
            }
        }
    }

}
