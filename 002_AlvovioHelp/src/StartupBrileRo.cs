/*
 * Sets up the startup database on a background worker in one of three ways: it builds a fresh
 * database and fills it, reopens one after a relaunch, or opens an existing one. The fresh path
 * starts an update check first, creates the database, registers types, runs OS-specific
 * initialization and view creation, loads plugins, and only then waits for the update and applies
 * it. RegisterProductPlugins stores the preloaded plugin set in a field that both load paths use.
 * Each Begin method signals completion through one-time events, and the reopen path fires both
 * events.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.Globals;
using Alvovio.Help.Startup;
using Alvovio.Help.DC;
using Alvovio.Help.Factory;
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using Alvovio.Help.Settings;
using System.Security.Principal;

namespace Alvovio.Help
{
    public class StartupBrileRo : StartupManager
    {
        const string UPDATE_FILE_URL = "https://support.example/content/updates/sdupdate.dat?";

        AppPlugins _AppPlugins;
        /// <summary>
        /// Fired by each Begin method, including the reopen and open paths, so a listener on this
        /// event alone sees each of them finish.
        /// </summary>
        OneTimeEvent _InitialDataCollectionCompleted = new OneTimeEvent();
        OneTimeEvent _ReOpenSdbCompleted = new OneTimeEvent();

        public StartupBrileRo(CmdLine cmdline)
            : base(cmdline)
        {
        }

        protected override string TelemetryProductName
        {
            get { return "supporttool"; }
        }

        protected override string UiDbFileName
        {
            get { return "SdLang.SdDb"; }
        }

        protected override EditionType Edition
        {

            get
            {
                if (ApplicationSettings.IsConsumerMode())
                    return EditionType.Consumer;
                return EditionType.Enterprise;
            }
        }

        protected override void RegisterProductPlugins()
        {
            // The same instance is loaded later by DoPluginDataCollection and DoReOpenSdb, so this
            // must run before them or those calls dereference null.
            _AppPlugins = new AppPlugins(new Progress()).Preload();
            SdFactory.Return<IUiProperties>().UiProductDisplayMode = _AppPlugins.InstalledBrands;
            ApplicationSettings.InstalledBrands = _AppPlugins.InstalledBrands;
        }

        public void BeginInitialDataCollection()
        {
            // The completion callback fires the event, which is why DoInitialDataCollection fires
            // it itself only when no worker is passed.
            _bw = SdBackgroundWorker.Do(new Action<BackgroundWorker>((bw) => DoInitialDataCollection(bw)), () =>
            {
                InitialDataCollectionCompleted.Fire(this, null);
            }, new Action<ProgressChangedEventArgs>(ReportProgress));
        }

        public void DoInitialDataCollection(BackgroundWorker bw = null)
        {
            // The update check starts before the database is created so it can progress during
            // collection; its result is awaited only in ApplyDbUpdate.
            InitialDataPatcher _patcher = BeginDbUpdateCheck();

            // If creation fails, collection and the update are skipped, but completion is still
            // signalled below.
            if (CreateNewSdb())
            {
                DoOsSpecificDataCollection();
                DoPluginDataCollection(bw);

                ApplyDbUpdate(_patcher);
            }

            // Synchronous callers get the event here; with a worker, the callback in
            // BeginInitialDataCollection fires it, so it is not fired twice.
            if (null == bw)
                InitialDataCollectionCompleted.Fire(this, null);
        }

        InitialDataPatcher BeginDbUpdateCheck()
        {
            InitialDataPatcher _patcher = SdFactory.Create<InitialDataPatcher>();
            // NoUpdate is passed as an abort flag rather than skipping the call, so a patcher is
            // returned in every case.
            bool abort = _cmdline.IsCmdLineOption(CmdLineOption.NoUpdate);
            _patcher.BeginUpdateCheck(UPDATE_FILE_URL, abort);
            return _patcher;
        }

        void ApplyDbUpdate(InitialDataPatcher patcher, int timeout_ms = 15000)
        {
            // Waits up to 15 seconds; if the check has not finished, nothing is applied.
            // Exceptions from opening or patching are swallowed, so they do not stop startup.
            if (patcher.WaitForUpdateCheckToFinish(15000))
            {
                try
                {
                    using (Db db = UserSdb.Current.OpenDb())
                    {
                        patcher.ApplyUpdate(db);
                    }
                }
                catch { patcher = null; }
            }
        }

        bool CreateNewSdb()
        {
            // A null result counts as failure, and type registration is then skipped.
            UserSdb.Current.Sdb = SdbFile.Create();
            if (null == UserSdb.Current.Sdb)
                return false;

            RegisterTypes.BackgroundRegister(true);
            return true;
        }

        void DoOsSpecificDataCollection()
        {
            // Any FirstStartup processing that uses the Db deserves to be done here
            IStartupForOs startupForOs;
            if (SdFactory.TryCreate(out startupForOs))
                startupForOs.BackgroundInit();

            // Create views
            string ScriptDllPath = Path.Combine(BrileRoProperties.Current.ExecutionDir, "ScriptEngine.dll");
            // Loads ScriptEngine.dll from the execution directory and instantiates
            // Alvovio.Diag.SdbViews from it as ICreateSdbViews.
            ICreateSdbViews createSdbViews = ObjectFactory.CreateFromFile<ICreateSdbViews>(ScriptDllPath, "Alvovio.Diag.SdbViews");
            createSdbViews.Create();
        }

        void DoPluginDataCollection(BackgroundWorker bw)
        {
            _AppPlugins.Load(bw);
        }

        public OneTimeEvent InitialDataCollectionCompleted
        {
            get { return _InitialDataCollectionCompleted; }
        }

        public void BeginReOpenSdb()
        {
            _bw = SdBackgroundWorker.Do(bw =>
            {
                DoReOpenSdb(bw);
            }, () =>
            {
                // Firing both events lets listeners of either one proceed after a reopen.
                InitialDataCollectionCompleted.Fire(this, null);
                ReOpenSdbCompleted.Fire(this, null);
            }, ReportProgress);
        }

        public void DoReOpenSdb(BackgroundWorker bw = null)
        {
            // The database is opened from relaunch state rather than created; the view creation
            // and update steps of the fresh path are not run.
            UserSdb.Current.Sdb = new SdbFile().OpenFromRelaunch();
            if (null != bw)
            {
                bw.CheckForCancel();
                // Reports 50 percent once the open finishes, and checks for cancellation around
                // type registration.
                bw.ReportProgress(50, false);
            }
            RegisterTypes.BackgroundRegister(true);
            if (null != bw)
                bw.CheckForCancel();

            IStartupForOs startupForOs;
            if (SdFactory.TryCreate(out startupForOs))
                startupForOs.BackgroundInit();

            _AppPlugins.Load(bw);
        }

        public OneTimeEvent ReOpenSdbCompleted
        {
            get { return _ReOpenSdbCompleted; }
        }
        

        #region --- BaseRelease Stuff ---

        /// <summary>
        /// Registers types and signals collection complete before anything is opened, then installs
        /// a new, unopened SdbFile as current before deferring to the base method.
        /// </summary>
        public override void BeginOpenSdb()
        {
            // the types an opened report's files and views are read through (App.OpenFiles7z: IArchive)
            RegisterTypes.BackgroundRegister(true);
            InitialDataCollectionCompleted.Fire(this, null);
            UserSdb.Current.Sdb = new SdbFile();
            base.BeginOpenSdb();
        }

        #endregion
    }
}
