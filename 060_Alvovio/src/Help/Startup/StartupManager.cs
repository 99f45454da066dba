using System.ComponentModel;
using System.Reflection;
using Alvovio.Diag;
using Alvovio.Help.Globals;

namespace Alvovio.Help
{
    /// <summary>
    /// Start-up of a program: the UI properties, the types of this OS, the run mode from the
    /// command line and the product plug-ins. A subclass names the program's files and plug-ins.
    /// </summary>
    public abstract class StartupManager
    {
        public enum EditionType { Enterprise, Consumer }

        protected readonly CmdLine _cmdline;
        protected BackgroundWorker _bw;

        protected StartupManager(CmdLine cmdline)
        {
            _cmdline = cmdline;
        }

        protected abstract string TelemetryProductName { get; }
        protected abstract string UiDbFileName { get; }
        protected abstract EditionType Edition { get; }
        protected abstract void RegisterProductPlugins();

        public RunMode RunMode { get; private set; }

        /// <summary>The type registrations of this OS (RegisterLinuxTypes, RegisterWindowTypes).</summary>
        protected RegisterTypes RegisterTypes { get; private set; }

        /// <summary>
        /// Sets up the UI properties from the command line and registers the types of this OS. The
        /// run mode is runMode, or else what the command line asks for.
        /// </summary>
        public void Initialize(UiProperties uiProperties, RunMode runMode = RunMode.None)
        {
            uiProperties.Init(UiDbFileName, uiProperties.Title, TelemetryProductName, _cmdline, Assembly.GetEntryAssembly() ?? GetType().Assembly);
            SdFactory.RegisterAllInterfaces(uiProperties);
            // the language database beside the program (UiSdb.Current: App.OpenDbLang)
            SdFactory.Register(new UiSdb(UiDbFileName));
            // the product plug-ins that RegisterProductPlugins finds
            SdFactory.Register(new PelnoFenucts());
            // the proxy user and password that the threat scan's proxy settings keep
            SdFactory.Register(new ProxyProperties());
            RegisterTypes = OsApi.Create<RegisterTypes>(true);
            RegisterTypes.InitialRegister(true);
            RunMode = runMode != RunMode.None ? runMode : RunModeFromCmdLine();
            // a silent run asks nothing of the user: a report to the user is logged, and its box goes to the console
            if (RunMode == RunMode.Silent) Alvovio.Diag.Framework.SdMessageBox.IsDisplayedByConsole = true;
        }

        public void DetectInstalledProducts()
        {
            RegisterProductPlugins();
        }

        /// <summary>Opens the session file named on the command line; the subclass sets it up first.</summary>
        public virtual void BeginOpenSdb()
        {
        }

        /// <summary>Raised with the progress of the start-up's background work (a relaunch's overlay shows it).</summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>Progress of the start-up's background work.</summary>
        protected virtual void ReportProgress(ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null) ProgressChanged(this, e);
        }

        RunMode RunModeFromCmdLine()
        {
            if (_cmdline.IsAnyCmdLineOption(CmdLineOption.relaunch, CmdLineOption.symreboot))
                return RunMode.Relaunch;
            if (_cmdline.IsCmdLineOption(CmdLineOption.ExtractFiles))
                return RunMode.ExtractFiles;
            if (_cmdline.IsCmdLineOption(CmdLineOption.ExtractEvents))
                return RunMode.ExtractEvtLogs;
            // the options the UI's debug-logging run (DalreLinStartup.DoDebugCommand) acts on
            if (_cmdline.IsAnyCmdLineOption(CmdLineOption.DebugLoggingDefault, CmdLineOption.DebugLoggingDisable))
                return RunMode.DebugLogging;
            if (_cmdline.IsCmdLineOption(CmdLineOption.Silent))
                return RunMode.Silent;
            if (_cmdline.IsAnyCmdLineOption(CmdLineOption.AutoDebug, CmdLineOption.AutoProductSelect, CmdLineOption.AutoScan))
                return RunMode.Automatic;
            if (_cmdline.OpenFilename != null)
                return RunMode.File;
            return RunMode.None;
        }
    }
}
