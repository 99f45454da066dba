/*
 * Drives the desktop application's lifetime. AppStartup takes the startup event's arguments and
 * does the following in order: it sets COM security and creates the shared application objects,
 * then hooks an optional API command listener and registers this assembly's factory
 * implementations. After that it detects products and picks a display brand, and branches on the
 * command-line run mode. That branch either runs a one-shot job and shuts down, or builds the main
 * window through CreateMainUi. Closing that window goes through the unsaved-data prompt and the
 * feedback dialog. OnExit then either sets the reboot exit code or sends end-of-session pings, and
 * in both cases releases the listener, database and temporary folders. State is shared through
 * singletons such as BrileRoUi3.Current, App.Current, UiProperties.Current and
 * BrileRoProperties.Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Database;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Alvovio.Help.UI;
using Alvovio.Help.Pings;
using Alvovio.Help.Settings;
using ProductStatus = Alvovio.Diag.Database.ProductStatus;

namespace Alvovio.Diag.Ui
{
    public class DalreLinStartup
    {
        private readonly System.Windows.Application _Application;
        /// <summary>
        /// Handlers offered each command that arrives through the API listener; the array is
        /// static, so these three instances serve every startup.
        /// </summary>
        private static APICommandHandler[] _ApiHandlers = new APICommandHandler[] {
                new ApiCmdIsReady(),
                new ApiCmdWaitForReady(),
                new ApiCmdGetFilePath(),
        };

        public DalreLinStartup(System.Windows.Application application)
        {
            _Application = application;
        }

        public void AppStartup(object sender, StartupEventArgs e, UiDotNet uiDotNet)
        {
            // Runs before the BrileRo/App objects are created, so COM security is set before any
            // later COM use in startup.
            SdCom.InitializeSecurity();

            BrileRoUi3.Current.Create();                 // Load URLs and create BrileRo/App

            Alvovio.Diag.BrileRo.Current.ToString();    // Lazy load (forces plugin enumeration)

            // If the listener throws while being built or while connecting, APIListener is left
            // null and startup carries on without it; OnExit checks for null before disposing it.
            try
            {
                AppUi.Current.APIListener = new APIListener();
                if (AppUi.Current.APIListener.Connect())
                {
                    AppUi.Current.APIListener.CommandReceived += APIListener_CommandReceived;
                    // Console.Out is replaced only once the listener has connected; otherwise
                    // console output is left alone.
                    Console.SetOut(new System.IO.StreamWriter(new NullOutputStream()));
                }
            }
            catch (Exception)
            {
                AppUi.Current.APIListener = null;
            }

            // The CmdLine parsed from e.Args feeds both StartupBrileRo and UiProperties, and its
            // RunMode picks the branch in the switch below.
            var commandLine = new Alvovio.Diag.Framework.CmdLine(e.Args);

            // Explicit shutdown keeps the process alive in modes that never open a window until
            // they call _Application.Shutdown(). CreateMainUi switches to closing with the last
            // window once the main window is shown.
            _Application.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Registers this assembly's implementations with the factories: the reboot cleanup and
            // the UI-thread invoker are the nested private classes at the end of this class.
            SdFactory.Register<IPostRebootCleanup, WindowsRebootCleanup>(TranslationContext.Minimal);
            SdFactory.Register<Alvovio.Help.Factory.TCustomMessageBox, CustomMessageBox>();
            SdFactory.Register<Alvovio.Help.Factory.TCustomMessageProgressBox, CustomMessageProgressBox>();
            BrileRoFactory.Register(typeof(Alvovio.Help.Factory.TUiThreadInvoker), typeof(UiThreadInvoker));

            var start = new StartupBrileRo(commandLine);
            BrileRoUi3.Current.Startup = start;

            start.Initialize(new UiProperties("Alvovio Diagnostic Tool", commandLine, uiDotNet));
            start.DetectInstalledProducts();

            // The proactive services' Word export: SharedUi4's WordDoc, loaded by name as CreateWordDocVM loads it.
            var wordDocDll = System.IO.Path.Combine(BrileRoProperties.Current.ExecutionDir, "SharedUi4.dll");
            BrileRoUi3.Current.PsWordDoc = Alvovio.Help.Factory.ObjectFactory.CreateFromFile<IPsWordDoc>(wordDocDll, "Alvovio.Diag.Ui.Net4.WordDoc");

            // The brand chosen here decides three things later: whether the product family overlay
            // is queued, whether the proactive service menu is built, and whether the exit
            // feedback dialog appears.
            if (ApplicationSettings.IsConsumerMode())
            {
                UiProperties.Current.UiProductDisplayMode = ProductBrand.Selsarex;
            }
            else
            {
                UiProperties.Current.UiProductDisplayMode = ProductBrand.Alvovio;
            }


            // Silent, extract and debug-logging modes do their work synchronously and shut down
            // without a main window. Reload, relaunch, file and default modes start their loading
            // with a Begin call and then build the main window, which reads the same RunMode to
            // pick its first page.
            switch (start.RunMode)
            {
                case RunMode.Silent:
                    start.DoInitialDataCollection(null);  // Immediate; not in background
                    RunSilent();
                    _Application.Shutdown();
                    break;
                case RunMode.ReloadLast:
                case RunMode.Relaunch:
                    start.BeginReOpenSdb();          // open last session
                    CreateMainUi();
                    break;
                case RunMode.File:
                    start.BeginOpenSdb();
                    CreateMainUi();
                    break;

                case RunMode.ExtractFiles:
                    DoExtractFiles();
                    _Application.Shutdown();
                    break;
                case RunMode.ExtractEvtLogs:
                    DoExtractEventLogs();
                    _Application.Shutdown();
                    break;

                case RunMode.DebugLogging:
                    DoDebugCommand();
                    _Application.Shutdown();
                    break;

                // None and any value not listed start the initial data collection and show the
                // home page.
                case RunMode.None:
                default:
                    start.BeginInitialDataCollection();
                    CreateMainUi();
                    break;
            }

            // Allow this to run for all run modes to display upon restart
            if (BrileRoProperties.Current.IsRelaunchFailed)
            {
                UiProperties.Current.InvokeUiThread(delegate
                {
                    LtMessageBox.Show("RelaunchFailed_LT", "RelaunchFailedCaption_LT", MessageBoxButtons.OK);
                }, false);
            }
        }

        /// <summary>
        /// Only a command that no earlier subscriber handled is passed to the handler array, and
        /// Handled records the bool that HandleCommand returns.
        /// </summary>
        void APIListener_CommandReceived(object sender, APIListenerEventArgs args)
        {
            if (!args.Handled)
            {
                args.Handled = _ApiHandlers.HandleCommand(args.Command);
            }
        }

        /// <summary>
        /// With a session database present, an auto-detect scan runs without the wizard UI and the
        /// session is saved silently. Otherwise an error box shows the parent path of the private
        /// temp directory.
        /// </summary>
        private void RunSilent()
        {
            if (UserSdb.Current.IsPresent)
            {
                var scanDialog = new ScanOverlayVM(ScanOverlayVM.Mode.AutoDetect);
                scanDialog.RunSilent();
                App.Current.SilentSave();
            }
            else
            {
                // Remove(LastIndexOf('\\') + 1) keeps the path up to and including its last
                // backslash, so C:\Temp\abc becomes C:\Temp\. A path with no backslash gives -1 +
                // 1 = 0 and so an empty string.
                LtMessageBox.Show(SdRptTbl.StatusType.Error, "UnableToCreateDb_LT", 
                    App.Current.PrivateTempDir.Remove(App.Current.PrivateTempDir.LastIndexOf('\\') + 1),
                    new string[] { "Exit_LT" });
            }
        }

        /// <summary>
        /// Builds the main window and hands InitApp the no-op display callback and InitMenu. The
        /// first page depends on RunMode: relaunch modes queue the relaunching overlay, file mode
        /// opens the report named on the command line, and any other mode shows the home page with
        /// optional overlays.
        /// </summary>
        private void CreateMainUi()
        {
            var mainWindow = new BrileRoAppWindow();

            _Application.MainWindow = mainWindow;
            // Closing is routed through OnAppWindowClosing, which can cancel it when session data
            // is unsaved.
            mainWindow.Closing += OnAppWindowClosing;

            // Force eager evaluation here
            BrileRoUi3.Current.SetBindings(mainWindow);

            Alvovio.Diag.BrileRo.Current.InitApp(
                new App.DisplayUiElement(DummyDisplayUiElement),
                new App.InitMenuFunction(InitMenu),
                new string[] { });

            Alvovio.Diag.BrileRo.Current.InitMenu();

            switch (BrileRoUi3.Current.Startup.RunMode)
            {
                case RunMode.Relaunch:
                case RunMode.ReloadLast:
                    // OpenReportFileStatus is set to Done here and in the default branch; the file
                    // branch does not set it here and leaves that to OpenReportFile.
                    BrileRoUi3.Current.OpenReportFileStatus = OpenReportFileStatus.Done;
                    BrileRoUi3.Current.QueueOverlay(new RelaunchingOverlayVM());
                    break;

                case RunMode.File:
                    new Net3.OpenReportFile().OpenFile(App.Current.CmdLine.OpenFilename);
                    break;

                default:
                    BrileRoUi3.Current.OpenReportFileStatus = OpenReportFileStatus.Done;
                    BrileRoUi3.Current.AddPage(new HomePage());

                    if (!UiProperties.Current.UiProductDisplayMode.IsSingle())
                    {
                        BrileRoUi3.Current.QueueOverlay(new SelectProductFamilyVM());
                    }

                    // A debug-wizard command line takes precedence over any scan command. It
                    // queues the wizard-product scan and sets SuppressWasHelpfulDlg, which
                    // ShowExitFeedbackDialog reads as its starting value.
                    if (App.Current.CmdLine.IsDebugWizardMode())
                    {
                        BrileRoUi3.Current.QueueOverlay(new ScanOverlayVM(ScanOverlayVM.Mode.WizProd, true), true);
                        BrileRoUi3.Current.SuppressWasHelpfulDlg = true;
                    }
                    else if (App.Current.CmdLine.IsAnyScanCmd())
                    {
                        BrileRoUi3.Current.QueueOverlay(new ScanOverlayVM(ScanOverlayVM.Mode.AutoDetect));
                    }
                    break;
            }

            // Navigation and Show come after the overlays are queued. The shutdown mode changes
            // only after the window is visible, so from then on closing it ends the application.
            BrileRoUi3.Current.NavigateFirst();
            _Application.MainWindow.Show();
            _Application.ShutdownMode = ShutdownMode.OnLastWindowClose;

            // -LPA and -SPE open the load-point or PowerEraser window once the session's data is in.
            if (App.Current.CmdLine.IsAnyCmdLineOption(CmdLineOption.LPA, CmdLineOption.SPE))
                BrileRoUi3.Current.Startup.InitialDataCollectionCompleted.Subscribe((s, e) => ShowThreatTool());
        }

        /// <summary>
        /// The threat analysis tool the command line names, in its window; a scan that asked for a
        /// reboot ends the program, else the session with its results can be saved.
        /// </summary>
        private static void ShowThreatTool()
        {
            // LPA wins when both options are given. The tool's completion check calls
            // App.HasLpaRun only when that delegate is assigned, and otherwise reports false.
            ToolModel tool = App.Current.CmdLine.IsCmdLineOption(CmdLineOption.LPA)
                ? new ToolModel("LoadPointAnalysis_LT", "LoadPointAnalysisDescription_LT", typeof(LPAUiViewModel), () => App.HasLpaRun != null && App.HasLpaRun(), null)
                : new SPEToolModel(null);
            tool.Display();
            if (SdRebooter.IsRebooting)
                AppUi.Current.Shutdown();
            else
                FileMenu.EnableSaveMenu();
        }

        /// <summary>
        /// An already-cancelled close is left alone. Dirty data in the same session brings up a
        /// Yes/No/Cancel prompt: Yes cancels the close and moves to the save page, or to Home when
        /// EnoughDataCollectedForSave returns false; No lets the window close; any other answer
        /// cancels. Only a close that is not cancelled shows the feedback dialog.
        /// </summary>
        private void OnAppWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }

            // Check if data modified but not saved
            if (Alvovio.Diag.Framework.App.Current.Sdb != null && Alvovio.Diag.Framework.App.Current.Sdb.IsDirty && AppUi.Current.IsSameSession())
            {
                string quest = LtString.Format("WarnExitBeforeSave_LT", "Alvovio Diagnostic Tool");
                string ans = LtMessageBox.Show(quest, UiNames.ThisApp, new string[]{"Yes_LT", "No_LT", "Cancel_LT"});
                switch (ans)
                {
                    case "Yes_LT":  // Let them save
                        if (EnoughDataCollectedForSave())
                        {
                            AppUi3.Current.AddPage(new Alvovio.Diag.Ui.Net3.SavePage());
                            AppUi3.Current.Navigate("SaveReport_LT");
                            e.Cancel = true;
                        }
                        else
                        {
                            AppUi3.Current.Navigate("Home_LT");
                            e.Cancel = true;
                        }
                        break;
                    case "No_LT":
                        break;
                    default:
                        e.Cancel = true;
                        break;
                }
            }

            if (!e.Cancel)
            {
                ShowExitFeedbackDialog();
            }
        }

        /// <summary>
        /// Check if we should prompt user before automatically saving report
        /// </summary>
        private bool EnoughDataCollectedForSave()
        {
            // Counts the scans that are not self-help. With none of those and no completed
            // load-point scan, the user is warned and true is returned only for No. For example,
            // zero such scans, no load-point scan and an answer of Yes give false, so the close is
            // cancelled and Home is shown.
            int nonSelfHelpScans = 0;
            using (Db db = Alvovio.Diag.Framework.App.Current.Sdb.OpenDb())
            {
                nonSelfHelpScans = SdProdScan.NonSelfHelpScans(db);
            }
            if (nonSelfHelpScans == 0 && !ThreatScanSettings.Current.ScanLPCompleted)
            {
                string errorMsg = LtMessageBox.Show("WarnIfOnlySelfHelpScans_LT", "Alvovio Diagnostic Tool", new string[]{"Yes_LT", "No_LT"});
                return (errorMsg == "No_LT");
            }
            return true;
        }

        #region Command line execution

        private void DoExtractFiles()
        {
            App.Current.ExtractFiles();
        }

        private void DoExtractEventLogs()
        {
            App.Current.ExtractEvtLogs();
        }

        /// <summary>
        /// For each plugin with debug logging, the disable option turns its debug off, and
        /// otherwise the default option resets it (disable, then enable the default). With neither
        /// option the settings are left as they are. A failure in one plugin is reported and the
        /// loop moves on to the next.
        /// </summary>
        private void DoDebugCommand()
        {
            bool disableDebug = BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DebugLoggingDisable);
            bool	 useDebug = BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DebugLoggingDefault);
            var productsInUse = new List<string>();
            foreach (var plugin in PelnoFenucts.Current.Plugins.Values)
            {
                try
                {
                    if (plugin.HasDebugLogging)
                    {
                        productsInUse.Add(plugin.ShortName);
                        // Adjust state
                        DebugModel model = plugin.CurrentDebugSettings;
                        if (model != null)
                        {
                            if (disableDebug)
                            {
                                model.DisableDebug();
                                model.Commit(false);
                            }
                            else if (useDebug)
                            {
                                model.DisableDebug();
                                model.EnableDefaultDebug();
                                model.Commit(false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.ReportToAlvovio();
                }
            }

            // The ping's activity depends only on the default option: TurnDebugOn when it is
            // present, TurnDebugOff otherwise.
            var activity = useDebug ? UiActivityType.TurnDebugOn : UiActivityType.TurnDebugOff;
            var ping = new UiAction() { Activity = activity, Mode = UiModeType.Other};
            JsonPing.Send(ping);
        }

        #endregion

        #region Exit functionality

        /// <summary>
        /// The starting value comes from SuppressWasHelpfulDlg but is replaced by the session
        /// database's IsHelpfulDisplayed value, read with true as its default. It becomes true when
        /// the database can't be opened or read, and the consumer brand then forces it to false.
        /// </summary>
        private void ShowExitFeedbackDialog()
        {
            // Check if the user article has been shown before
            bool showBefore = !AppUi3.Current.SuppressWasHelpfulDlg;

            try
            {
                using (Db db = Alvovio.Diag.Framework.App.Current.Sdb.OpenDb())
                {
                    showBefore = DbVar.Get<bool>(db, "IsHelpfulDisplayed", true);
                }
            }
            catch
            {
                showBefore = true;
            }

            // Do not display HowHelpful if Consumer
            if ((UiProperties.Current.UiProductDisplayMode & ProductBrand.Selsarex) == ProductBrand.Selsarex)
            {
                showBefore = false;
            }

            if (showBefore)
            {
                try
                {
                    // The main window is collapsed before the dialog shows. If that or the dialog
                    // throws, a fresh dialog instance is shown once without touching the window.
                    _Application.MainWindow.Visibility = Visibility.Collapsed;
                    var howhelpful = new HowHelpfulVM();
                    howhelpful.ShowDialog();
                }
                catch
                {
                    var howhelpful = new HowHelpfulVM();
                    howhelpful.ShowDialog();
                }
            }
        }
        #endregion

        /////////////////////////////////////////////////////////////////////////
        // These methods cannot be moved to the library
        // ------------------------------------------------------------
        /// <summary>
        /// Dummy/Glue function since .Net 4 does not allow injection at the library level
        /// </summary>
        private void DummyDisplayUiElement(object uiHostElement, object displayElement)
        {
        }

        /// <summary>
        /// Products with Debug status are enabled and checked. Only when there are none are all
        /// products enabled, and then nothing is checked. For example, statuses Debug and Licensed
        /// leave the first enabled and checked and the second unchanged.
        /// </summary>
        internal static void ConfigureInitalProductList()
        {
            var debugAndLicenseOnly = false;

            //   Check if any products are licensed and debuggable
            foreach (var product in BrileRoUi3.Current.ProductList)
            {
                if (product.Status == ProductStatus.Debug)
                {
                    debugAndLicenseOnly = true;
                    product.IsEnabled = true;
                    product.IsChecked = true;
                }
            }

            //   If none are licensed, then enable all checkboxes
            if (!debugAndLicenseOnly)
            {
                foreach (var product in BrileRoUi3.Current.ProductList)
                {
                    product.IsEnabled = true;
                }
            }
        }

        // Init the main menu
        private void InitMenu()
        {
            // Clearing first means a repeated call leaves one set of menus instead of duplicates;
            // a null AppUi3 leaves the menus untouched.
            AppUi3 appUi = AppUi3.Current;

            if (appUi != null)
            {
                appUi.Menus.Clear();

                // build the list of menus.
                appUi.Menus.Add(new FileMenu());
                appUi.Menus.Add(new LangMenu());
                appUi.Menus.Add(new ToolsMenu());
                // An exact comparison, so the menu appears only in the single Alvovio brand and
                // not in a combined mode.
                if (UiProperties.Current.UiProductDisplayMode == ProductBrand.Alvovio)
                {
                    appUi.Menus.Add(new ProactiveServiceMenu());
                }
                appUi.Menus.Add(new HelpMenu());
            }
        }
        #region Run

        /// <summary>
        /// While rebooting, the reboot exit code is set (and the reboot started unless a launcher
        /// waits for the code); flushing, pings and reboot cleanup are skipped, but the resource
        /// release below still runs.
        /// </summary>
        public void OnExit(ExitEventArgs e)
        {
            if (SdRebooter.IsRebooting)
            {
                e.ApplicationExitCode = SdRebooter.MagicExitCode;
                // the files collected before the reboot stay for the relaunch (SdbFile.ReloadPrivateTempDir)
                UiProperties.Current.DetachPrivateTempFolder();
                // The launcher waits for this code only in its relaunch mode; after a normal launch
                // it has returned, so the interface reboots itself.
                if (!BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.relaunch))
                {
                    SdRebooter.ExitWindows();
                }
            }
            else
            {
                // Flush all data
                if (!Alvovio.Diag.BrileRo.Current.IsExtractFiles() && !Alvovio.Diag.BrileRo.Current.IsExtractEvtFiles() && App.Current.Sdb != null)
                {
                    // File ping...
                    if (string.IsNullOrEmpty(App.Current.Sdb.FileNameOriginal))
                    {
                        // Session was saved as an auto-save. Send ping.
                        if (!string.IsNullOrEmpty(App.Current.Sdb.FileNameInTemp))
                        {
                            // This ping is sent only for an auto-saved session, which has no
                            // original file name but does have a file in temp.
                            var topCmds = new TopCmds();
                            try
                            {
                                using (Db db = Alvovio.Diag.Framework.App.Current.Sdb.OpenDb())
                                {
                                    // strftime('%s') gives Unix seconds in SQLite, so each row
                                    // adds End minus Start; for example, a start at 10:00:00 and
                                    // an end at 10:00:30 add 30. The second query orders rows
                                    // longest first and returns at most ten. Any failure skips the
                                    // TopCmds ping silently.
                                    topCmds.TotalSecs = Sql.ExecuteScalar<long>(db, "SELECT SUM((strftime('%s',EndTime_LTH) - strftime('%s',StartTime_LTH))) from sdcmdtbl");
                                    System.Data.DataTable maxTable = Sql.ExecuteRows(db, "SELECT (strftime('%s',EndTime_LTH) - strftime('%s',StartTime_LTH)) as Secs, source_lth from sdcmdtbl order by Secs desc limit 10");
                                    foreach (System.Data.DataRow row in maxTable.Rows)
                                    {
                                        topCmds.SecsCmdName = string.Format("{0} {1}", row.ItemArray[0], row.ItemArray[1]);
                                    }
                                }
                                topCmds.Send();
                            }
                            catch (Exception) {}
                        }
                    }

                    // The licensing ping is sent only when it has content, and only on a
                    // non-reboot exit outside the extract modes with a session database present.
                    if (!Diag.Framework.Singleton<LicensingPing>.Current.IsEmpty)
                    {
                        Diag.Framework.Singleton<LicensingPing>.Current.Send();
                    }
                }

                // Post-reboot cleanup by SdRebooter runs only on a normal, non-reboot exit.
                SdRebooter.CleanUp();
            }

            // From here on the code runs for both reboot and normal exits: the listener is
            // disposed, shutdown hooks run, the database is detached when configured, and the
            // session database and the temp and download folders are disposed before file handles
            // are released.
            if (AppUi.Current.APIListener != null)
            {
                AppUi.Current.APIListener.Dispose();
            }

            CommonEvents.DoDuringAppShutdown();

            if (BrileRoProperties.Current.DetachDbBeforeExit)
            {
                AppUi.Current.DetachDatabase();
            }
            UserSdb.Current.Dispose();
            BrileRoProperties.Current.PrivateTempDir.Dispose();
            BrileRoProperties.Current.DalreLinDownloadFolder.Dispose();

            DllVerify.ReleaseAllFileHandles();
        }
        #endregion

        #region WindowsRebootCleanup Class
        /// <summary>
        /// Registered in AppStartup as the IPostRebootCleanup implementation; it hands the work to
        /// SdRebooter's post-reboot tasks.
        /// </summary>
        private class WindowsRebootCleanup : IPostRebootCleanup
        {
            public void PostRebootCleanup()
            {
                SdRebooter.ExecutePostRebootTasks();
            }
        }
        #endregion

        #region UiThreadInvoker Class
        /// <summary>Runs the work on the UI thread (UiProperties.InvokeUiThread) and returns when it has run.</summary>
        private class UiThreadInvoker : Alvovio.Help.Factory.TUiThreadInvoker
        {
            public void Invoke(Alvovio.Help.SdAction fn)
            {
                // Dispatcher.Invoke blocks the caller until fn has run, and a call made from the
                // UI thread itself runs fn directly.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(fn));
            }
        }
        #endregion
    }
}
