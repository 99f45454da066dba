using System;
using System.IO;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag {

    public sealed class BrileRo : App {

        public enum StatusReboot {
            No = 0,
            InProgress
        }

        public StatusReboot Reboot { get; private set; }
        private const string _RebootStr = "Sd.Reboot";
        private static bool _DestCmdLineOverrides = true;
        /// <summary>
        /// Assigned once in the static constructor, which runs before Current can return it.
        /// </summary>
        private static readonly BrileRo _Instance = null;

        internal const string TitleName = "Alvovio Diagnostic Tool";
        internal const string MajorVersion = "2.1";
        private const string UPDATE_FILE_URL = "http://updates.example/products/sdupdate.dat";

        public override string Title {
            get { return TitleName; }
        }

        public override string VersionMajor {
            get { return MajorVersion; }
        }

        public override AppType Type {
            get { return AppType.Tool; }
        }

        public override string LangDbFileName {
            get { return "SdLang.SdDb"; }
        }

        // Note the use of a property and not a field. A field initializer
        // is run lazily - we can't guarantee that Application.Current has
        // been set by the time it's referenced in Instance's constructor.
        // (A caller to BrileRo.Current could execute BrileRo's static ctor
        // before Application.Current is set.)
        // The private Instance field should not be directly accessed - use
        // BrileRo.Current instead.
        public static BrileRo Current {
            get { return _Instance; }
        }

        static BrileRo()
        {
          // The constructor sets App.Current, so this must be the first App created or it throws.
          _Instance = new BrileRo();
        }

        // Utilize safe singleton pattern.
        // http://www.codeproject.com/Articles/370873/Singleton-an-Article-about-Implementation-in-Csharp
        internal BrileRo() {
            if (App.Current != null)  // check not-null, in case initializing both singletons
                throw new InvalidOperationException("Initializing second App singleton!  " +
                                                    "The BrileRo class should not be used in shared/viewer code.");
            // After this, App.Current refers to this instance and the App static accessors use it.
            App.Current = this;       // must be done so App. static accessors work
        }

        public override void AfterInitApp() {
            if (!OsProperties.Current.IsUserAnAdmin()) {
                SdMessageBox.Show(LtStringEx.Translate("NotifyNotAnAdmin_LT"), LtStringEx.Translate(UiNames.ThisApp),
                                  System.Windows.Forms.MessageBoxButtons.OK
                                  );
            }
        }

        public override void InitAppInBackground() {
        }

        /// <summary>
        /// Sets the reboot status and database value if not equal.
        /// </summary>
        public void SetReboot (StatusReboot reboot) {
            // Skips the database write when the status is unchanged.
            if (Reboot != reboot) {
                Reboot = reboot;
                // set the persisted value in the database
                using (Db db = Sdb.OpenDb()) {
                    var dbVar = new DbVar(db);
                    dbVar.Set(_RebootStr, Reboot, new ObjectName(this));
                }
            }
        }

        // check for special command line behavior
        public bool IsExtractFiles () {
            // Requires data after the Extract option, not just the option itself.
            return App.Current.CmdLine.IsCmdLineOption(CmdLineOption.Extract) &&
                   App.Current.CmdLine.CommandData.Length > 0;
        }

        // determines if the furnaces should be used or UI should be displayed.
        public bool IsUiDisplayed () {
            // logic is this method should mirror what is in LaunchAppMain
            // RunPrecheck handles whether we continue or not
            // If we launch silent from command line, things like configure must display.
            if (!App.Current.CmdLine.IsCmdLineOption(CmdLineOption.Config)
                && !App.Current.CmdLine.IsCmdLineOption(CmdLineOption.Scan)
                && !App.Current.CmdLine.IsCmdLineOption(CmdLineOption.UpdateOnly)) {
                return true;
            }

            // Reached only with UpdateOnly set and neither Config nor Scan, so it always starts
            // the background init here.
            if (!App.Current.CmdLine.IsCmdLineOption(CmdLineOption.Config) && !App.Current.CmdLine.IsCmdLineOption(CmdLineOption.Scan))
            {
                // lazy app start in background to keep load screen up
                BrileRo.Current.InitAppInBackground();
            }

            // Always false because of "&& false"; the UpdateOnly check has no effect on the
            // result.
            return App.Current.CmdLine.IsCmdLineOption(CmdLineOption.UpdateOnly) && false;
        }

        public void CollectDataSilent () {
            new RunSilent(true);
        }

        public static string DefaultSaveFolder
        {
            get
            {
                // get from command line
                string dir = null;
                // A valid /dest folder wins until the setter is called once; after that the
                // registry value is used for the rest of the process.
                if (_DestCmdLineOverrides && UseDestCmdLine(out dir))
                {
                    return dir;
                }

                // see if specified in registry
                try
                {
                    using (RegKey key = RegKey.Open(RegHive.CurrentUser, 
                        "Software\\Alvovio\\BrileRo", SystemView.Persistent))
                    {
                        RegValue val;
                        // A stored folder that no longer exists is ignored and falls back to the
                        // current directory.
                        if (key != null && key.TryGetValue("SaveLocation", out val))
                        {
                            dir = val.StringValue;
                            if (!String.IsNullOrEmpty(dir) && Directory.Exists(dir))
                            {
                                return dir;
                            }
                        }
                    }
                }
                catch
                {
                    // ignore errors while reading
                }

                // default to startup folder
                return Directory.GetCurrentDirectory();
            }

            set
            {
                // Clears the command-line override even when the registry write fails.
                _DestCmdLineOverrides = false;
                try
                {
                    using (WritableRegKey key = WritableRegKey.CreateKey(RegHive.CurrentUser, "Software\\Alvovio",
                        SystemView.Persistent))
                    using (WritableRegKey subKey = key.CreateSubkey("BrileRo"))
                    {
                        subKey.SetValue("SaveLocation", value);
                    }
                }
                catch
                {
                    // ignore errors while updating
                }
            }
        }

        private static bool UseDestCmdLine (out string dir)
        {
            dir = null;

            // set by command line "/dest:directory"
            if (!App.Current.CmdLine.IsCmdLineOption(CmdLineOption.Destination)) {
                return false;
            }

            string option = App.Current.CmdLine.GetCmdOption<string>(CmdLineOption.Destination);
            // A missing or nonexistent folder makes the caller fall back to the registry and then
            // the current directory.
            if (String.IsNullOrEmpty(option) || !Directory.Exists(option)) {
                return false;
            }

            dir = option;
            return true;
        }

        public bool IsExtractEvtFiles ()
        {
            return App.Current.CmdLine.IsCmdLineOption(CmdLineOption.ExtractEvt);
        }

    }
}
