/*
 * Runs a WPF tool that checks its DLLs, sets up the diagnostic framework and reboots the machine
 * on exit. If the DLL check fails, it shows an alert and shuts down at once. Otherwise startup
 * uninstalls a service on a background worker, which sets _TurningOffSvc when it finishes. OnExit
 * releases file handles and detaches the user database, waits on that event, and then reboots if
 * RestartOs is still true, logging a failed reboot into the detached database file.
 */
namespace AutofixUi3
{
    using System;
    using System.Threading;
    using System.Windows;

    using SD = Alvovio.Diag;
    using SH = Alvovio.Help;
    using SFM = Alvovio.Diag.Framework.MinimalApp;
    using SFra = Alvovio.Diag.Framework;
    using SU = Alvovio.Diag.Os;
    using SUI = Alvovio.Diag.Ui;
    using SUN3 = Alvovio.Diag.Ui.Net3;

    using SHG = Alvovio.Help.Globals;

    public partial class App : Application
    {
        public static bool RestartOs { get; set; }
        /// <summary>
        /// Gates all exit cleanup; when false, OnExit skips the wait, which would otherwise block
        /// forever because the background worker was never started.
        /// </summary>
        private bool _dlls_valid = true;

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                SH.DllVerify.VerifyAll();
            }
            catch (SH.DllVerifyException ex)
            {
                _dlls_valid = false;
                SUN3.SdMessageBox.Show(ex.GetAlertString());
                Shutdown();
                return;
            }

            // Reboot is the default; the setter is public, so other code can clear it before
            // OnExit runs.
            RestartOs = true;

            StartupFramework(e.Args);

            base.OnStartup(e);

            SFra.SdBackgroundWorker.Do(
                delegate
                {
                    try
                    {
                        new SU.ServiceInstaller.BrileRoSvc().Uninstall(true);
                    }
                    finally
                    {
                        // Set in finally so that an exception from Uninstall still releases
                        // OnExit.
                        _TurningOffSvc.Set();
                    }
                },
                null
            );
        }

        /// <summary>
        /// Starts unsignaled; the worker's finally block is the only place that signals it.
        /// </summary>
        private readonly ManualResetEvent _TurningOffSvc = new ManualResetEvent(false);

        private void StartupFramework(string[] args)
        {

            var c = new SFra.CmdLine(args);
            // Reading Current runs the static initializer, whose constructor registers this
            // instance as the base AppUi3.Current before the startup helper is built.
            AutofixAppUi3.Current.Create();

            SD.SdFactory.Register<SH.IPostRebootCleanup, WindowsRebootCleanup>();
			
			var sh = new SH.StartupBrileRo(c);
			sh.Initialize(new SH.UiProperties("Alvovio Diagnostic Tool", c, SH.Globals.UiDotNet.v35), SH.RunMode.Compact);
            sh.DetectInstalledProducts();

            sh.DoReOpenSdb();

            var mapp = new SFM();
        }

        protected override void OnExit(ExitEventArgs e)    
        {
            if (_dlls_valid)
            {
                SH.DllVerify.ReleaseAllFileHandles();
                // Captured before Detach because ReportRebootError later reopens the database by
                // this name.
                string dbFileName = SH.Globals.UserSdb.Current.Sdb.FileNameInTemp;
                SH.Globals.UserSdb.Current.Sdb.Detach();

                // Blocks exit until the background uninstall has ended (done or failed), so the
                // reboot below never starts while the helper service is still being removed.
                _TurningOffSvc.WaitOne();

                base.OnExit(e);

                if (RestartOs)
                {
                    // The result's text lists the Win32 calls made, and it is appended to the
                    // logged message.
                    var result = SFra.Win.SdRebooter.ExitWindowsWithReturnCode();
                    if (!result.Success)
                    {
                        ReportRebootError(dbFileName, "The attempt to reboot the machine automatically failed. The following Win32 API calls were executed:"
                            + Environment.NewLine + result.ToString());
                    }
                }
            }
            else
            {
                base.OnExit(e);
            }
        }

        private void ReportRebootError(string dbName, string message)
        {
            // Shows a message looked up by key, then writes the detailed error into the database
            // log.
            SUI.LtMessageBox.Show("AutofixRebootError_LT", System.Windows.Forms.MessageBoxButtons.OK);

            using (SFra.Db db = new SFra.Db(dbName, SFra.ObjectName.ParentMethod, false, true))
            {              
                SFra.DbLog.Entry(db, SFra.DbLog.EntryType.Error, new SFra.ObjectName(this), message);
            }
        }

        #region WindowsRebootCleanup

        /// <summary>
        ///     Cleanup after the machine has rebooted.
        /// </summary>
        class WindowsRebootCleanup : SH.IPostRebootCleanup
        {
            public void PostRebootCleanup()
            {
                SFra.Win.SdRebooter.ExecutePostRebootTasks();
            }
        }

        #endregion
        #region AutofixAppUi3

        partial class AutofixAppUi3 : SUN3.AppUi3
        {
            private static readonly AutofixAppUi3 _Instance = new AutofixAppUi3();
            internal AutofixAppUi3()
            {
                SUN3.AppUi3.Current = this;
            }

            internal void Create()
            {
                var sqlWhere = new SFra.SqlWhere();
            }

            /// <summary>
            /// Hides the base Current and always returns the single instance built by the static
            /// field.
            /// </summary>
            public static new AutofixAppUi3 Current { get { return _Instance; } }

            public override void CreateMenuButtons()
            {

            }

            protected override void ShutdownApplication()
            {
                // Shutting down the WPF application leads into OnExit, so the same cleanup and
                // reboot path runs.
                Application.Current.Shutdown();
            }
        }

        #endregion
    }
}
