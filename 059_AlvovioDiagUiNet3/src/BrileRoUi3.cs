using System;
using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using App = Alvovio.Diag.Framework.App;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The diagnostic tool's WPF UI: the start-up, the pages and menu buttons it adds, the open
    /// report and the reboot it asks for. Reading Current makes the single instance, and its
    /// constructor makes it AppUi's Current as well.
    /// </summary>
    public class BrileRoUi3 : AppUi3
    {
        private static readonly BrileRoUi3 _Instance = new BrileRoUi3();

        private BrileRoUi3()
        {
            AppUi3.Current = this;
        }

        public static new BrileRoUi3 Current { get { return _Instance; } }

        public StartupBrileRo Startup { get; set; }

        /// <summary>Raised after each scan, so the home page widgets read the results again.</summary>
        public event EventHandler ScanCompleted;

        /// <summary>Creates the tool's App (BrileRo), which the start-up fills in.</summary>
        public void Create()
        {
            // BrileRo's static constructor makes it App.Current.
            var app = Alvovio.Diag.BrileRo.Current;
        }

        public void FireScanCompleted()
        {
            if (ScanCompleted != null) ScanCompleted(this, EventArgs.Empty);
        }

        public void AddSavePage()
        {
            AddPage(new SavePage());
        }

        public void AddThreatAnalysisPage()
        {
            AddPage(new ThreatAnalysisPage());
        }

        /// <summary>
        /// Adds the menu button of that name: its view model registers it with the menu. Home is the
        /// home page the start adds (HomePage).
        /// </summary>
        public void AddButton(AppUi.Button button)
        {
            switch (button)
            {
                case AppUi.Button.Home:
                    AddPage(new HomePage());
                    break;
                case AppUi.Button.Save:
                    new SaveViewModel();
                    break;
            }
        }

        /// <summary>The buttons of a report: home, information, the report and best-practice tabs, the threat analysis.</summary>
        public void AddReadOnlyButtonsToUi()
        {
            new HomeReadOnlyViewModel();
            new InformationViewModel();
            new TabReportViewModel(TabReportViewModel.TabType.Report);
            new TabReportViewModel(TabReportViewModel.TabType.BestPractice);
            new ThreatAnalysisReportVM();
        }

        /// <summary>Tells the menu bar its button list changed.</summary>
        public void OnMenuButtonRefresh()
        {
            if (MenuButtons != null) MenuButtons.OnPropertyChanged("MenuButtonList");
        }

        /// <summary>After a relaunch: the reboot this session asked for is the one it comes back from.</summary>
        public void OnRelaunched()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                RebootType reboot;
                if (Enum.TryParse(DbVar.Get<string>(db, "RebootTypeStr", RebootType.Off.ToString()), out reboot))
                    RebootState = reboot;
            }
        }

        public override bool IsSameMachine()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                string machine = SdVar.Get<string>(db, "ComputerName", SdVarTbl.VarType.System, Environment.MachineName);
                return string.Equals(machine, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>The open report is this run's session (or the one it was relaunched with).</summary>
        public override bool IsSameSession()
        {
            return App.Current.Sdb != null && App.Current.Sdb.Settings.SessionId == PingSingleton.Current.SessionId;
        }

        /// <summary>
        /// Records the reboot in the session (the relaunch reads RebootTypeStr back, takes over the
        /// files of this process's private temp folder and its working folder), schedules the
        /// start after the reboot and marks the tool as rebooting, so it exits with the code the
        /// launcher reboots on (DalreLinStartup.OnExit). Blocking asks the user first, and a "No"
        /// leaves no reboot set; false too when the relaunch cannot be scheduled.
        /// </summary>
        public override bool EnableReboot(RebootType rebootType, bool blocking)
        {
            if (blocking && LtMessageBox.Show("RebootRequired_LT", UiNames.ThisApp, new string[] { "Yes_LT", "No_LT" }) != "Yes_LT")
                return false;
            using (Db db = App.Current.Sdb.OpenDb())
            {
                DbVar.Set(db, "RebootTypeStr", rebootType.ToString(), new ObjectName(this));
                DbVar.Set(db, "BrileRo.TempPid", System.Diagnostics.Process.GetCurrentProcess().Id, new ObjectName(this));
                DbVar.Set(db, "BrileRo.WorkingDir", System.IO.Directory.GetCurrentDirectory(), new ObjectName(this));
            }
            if (!ScheduleRelaunch())
                return false;
            RebootState = rebootType;
            Alvovio.Diag.Framework.Win.SdRebooter.IsRebooting = true;
            return true;
        }

        /// <summary>
        /// Windows starts the launcher once at the next logon in its relaunch mode (046 Program.Main:
        /// -relaunch and the session file): it starts this interface on the session, waits for it
        /// and reboots again or cleans up by its exit code.
        /// </summary>
        private static bool ScheduleRelaunch()
        {
            try
            {
                string launcher = System.IO.Path.Combine(BrileRoProperties.Current.ExecutionDir, "RunSymDiag.exe");
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce"))
                {
                    key.SetValue(UiNames.ThisApp, "\"" + launcher + "\" -relaunch \"" + App.Current.Sdb.FileNameInTemp + "\"");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Detaches the open report, so another can be opened.</summary>
        public override bool CloseReport()
        {
            if (App.Current.Sdb != null)
                App.Current.Sdb.Detach();
            OpenReportFileStatus = OpenReportFileStatus.Closed;
            return true;
        }

        /// <summary>Unpacks the saved report (.sdbz) and makes its database the session's.</summary>
        public override void OpenReport(string filename, BackgroundWorker bw)
        {
            string files7z;
            var sdb = new DbFile() { FileNameInTemp = App.Current.ExtractSdbFromSdbz(filename, out files7z), FileNameOriginal = filename };
            using (Db db = sdb.OpenDb())
            {
                sdb.Settings.Read(db);
            }
            UserSdb.Current.Sdb = sdb;
            App.Current.ArchivePath = files7z;
        }

        /// <summary>An opened report shows its pages from the home page on.</summary>
        public override void OnReportOpened()
        {
            OpenReportFileStatus = OpenReportFileStatus.Opened;
            using (Db db = App.Current.Sdb.OpenDb())
                Smr.ThreatScanSettings.Read(db);
            AddPage(new HomePage());
            AddPage(new ReportPage());
            AddThreatAnalysisPage();
            if (new Smr.LpaStatus().Status != Smr.LpaStatus.StatusType.NotRun) AddPage(new LpaPage());
            if (new Smr.SpeStatus().IsReportSaved) AddPage(new SpePage());
            // the products' proactive-service reports of the opened report, and the tabs of its services
            foreach (var plugin in App.Current.ProductPlugins.Values) plugin.OnSavedReportOpened();
            ProactiveServiceTabs.Add(this, true);
            NavigateFirst();
        }

        protected override void ShutdownApplication()
        {
            // Goes through WPF shutdown, so the application's exit (DalreLinStartup.OnExit) runs.
            System.Windows.Application.Current.Shutdown();
        }
    }
}
