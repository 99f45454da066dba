using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.Factory;
using Alvovio.Help.Globals;
using SD = System.Diagnostics;
namespace Alvovio.Help {
	// ======================================
	public class UiProperties : NotifyPropertyChanged, IDisposable, Globals.IUiProperties
	{
		public const string  TitleName   = "Alvovio Help";
		string              _Iso;
        SdSecureStringBase  _UserName; 
        SdSecureStringBase  _Password; 
        CmdLine             _CmdLine;

        public static UiProperties Current { get; protected set; }
		public bool                IsSilent   { get; set; }
		public bool                IsClosing  { get; set; }
		public string              LogCmds    { get; set; }
		public Globals.UiDotNet    UiDotNet   { get; private set; }
		// ---------------------------------------------------------------
		public string Iso {
			get { return _Iso; }
			set {
				_Iso = value;
				// Handlers run synchronously on the thread that set the value, including the
				// SetIso call from the CmdLine setter.
				if (IsoChanged != null)
					IsoChanged (_Iso);
				// the Lang menu's check marks are bound to it
				OnPropertyChanged("Iso");
			}
		}
		// ---------------------------------------------------------------
		public delegate void IsoChangeEventHandler (string iso);
		public event         IsoChangeEventHandler IsoChanged;
		// ===============================================================
		public string DbFileName {
			get;
			set;
		}
		// ===============================================================
        // Added to support proxy authentication
		public SdSecureStringBase UserName {
			get { return _UserName; }
            set { 
                _UserName = value;
                SetTelemetryProxyCredentials();
            }
        }

        // ===============================================================
        // Added to support proxy authentication
        public SdSecureStringBase Password {
			get { return _Password; }
			set {
                _Password = value;
                SetTelemetryProxyCredentials();
            }
        }

        // ===============================================================
        // Added to support proxy authentication
        void SetTelemetryProxyCredentials()
        {
            // Credentials are sent only when both parts are present; clearing either one also
            // clears the proxy credentials.
            if (SdSecureStringBase.IsNullOrEmpty(UserName) || SdSecureStringBase.IsNullOrEmpty(Password)) {
                EnttTelemetry.ProxyCredentials = null;
                return;
            }
            // Both secure strings are turned into plain strings here, because NetworkCredential
            // needs ordinary text.
            NetworkCredential proxyCredentials = new NetworkCredential(UserName.GetStringInsecure(), Password.GetStringInsecure());
            EnttTelemetry.ProxyCredentials = proxyCredentials;
        }

		//===============================================================
		public string Version
        {
			get { return PingSingleton.Current.Version; }
			set { PingSingleton.Current.Version = value; }
		}
		// ---------------------------------------------------------------
		// Autorun / Alvovio Help Title
		public string Title { get; set; }
		// ---------------------------------------------------------------
		// Command line switch for the UI
		public CmdLine CmdLine {
			get { return _CmdLine; }
			set {
				_CmdLine = value;
				// The language is chosen again for every new command line, and SetIso reads the
				// CmdLine property, so the field must be set first.
				SetIso ();

				// set if non-prod telemetry is enabled
				if (ChkIfSetNonProdTelemetry()) { EnttTelemetry.use_debug_server = true; }
			}
		}
		// ---------------------------------------------------------------
		// Command line option from shell (this obj incl. iso is static and hence not suitable to be a proxy)
		public CmdLine InstanceCmdLine { get; set; }
		// ---------------------------------------------------------------
		public enum ClrType { Microsoft, Mono }
		public ClrType Clr {
			get {
				// Mono is detected by whether its runtime type exists, so no version check is
				// involved.
				if (Type.GetType ("Mono.Runtime") != null)
					return ClrType.Mono;
				else
					return ClrType.Microsoft;
			}
		}
		// ---------------------------------------------------------------
		// Reboot detection
		public bool HasRebooted { get; set; }
		// ---------------------------------------------------------------
		// Debug mode
		public bool IsDebugMode { get; set; }
		// ---------------------------------------------------------------
		// Execution / program directory
		public string ExecutionDir { get; private set; }
		// ---------------------------------------------------------------
		// Alvovio Help private temp folder, safer cleaning
		public string PrivateTempDir { get; private set; }
		// ===============================================================
		// Plugins
		public Dictionary<string, IProductPlugin> ProductPlugins {
		    get; 
		    private set;
		}

		// ------------------------------------
		// Product display mode
		public ProductBrand UiProductDisplayMode {
            get
            {
                return _UiProductDisplayMode;
            }
            set 
            {
                // set field
                _UiProductDisplayMode = value;

                // notify bindings
                OnPropertyChanged("UiProductDisplayMode");
            } 
        }

        public bool IsUiProductDisplayed(ProductBrand brand)
        {
            // ProductBrand is used as a flag set, so one display mode can show several brands.
            return (UiProductDisplayMode & brand) != 0;
        }

        /// <summary>
        /// One cache of up to 1000 entries is shared by every DbLang opened from this instance.
        /// </summary>
        private CacheTable<string, string>  _langdb_cache = new CacheTable<string,string>(1000);
        private ProductBrand                _UiProductDisplayMode = ProductBrand.AlvovioEnterprise;
        
		// =========================================
		public UiProperties()
        {
			IsSilent   = false;
			HasRebooted = false;
			IsDebugMode = false;
			UiDotNet = Globals.UiDotNet.None;
			ExecutionDir = Path.GetDirectoryName(Application.ExecutablePath);
            // The folder name includes the process id, so several running copies never share one
            // temp folder; for example pid 4321 gives <temp>\Temp4321.
            PrivateTempDir = BuildTempDirPath(System.Diagnostics.Process.GetCurrentProcess().Id);

            // create private temp folder
			CreatePrivateTempFolder();
		}

        // The UI's own properties: its title, command line and .NET version
        public UiProperties(string title, CmdLine cmdline, Globals.UiDotNet uiDotNet) : this()
        {
            Title = title;
            CmdLine = cmdline;
            UiDotNet = uiDotNet;
            Current = this;
        }

        string BuildTempDirPath(int pid)
        {
            return Path.Combine(OsProperties.Current.UserTempPath, string.Format("{0}{1}", "Temp", pid)); 
        }
        // ---------------------------------------------------------------
        // callback for creating derived instance
        public virtual void Create() { }

		//===============================================================
		// Init Prop after command line option set
		// Whenever the root process shares its command line to everyone else.
		public void Init (string dbFileName, string title, string telemetryProductName, CmdLine cmdline, Assembly assembly)
        {
			Title      = title;
			// Writes to the static Current, not to this instance, so Current must already be set
			// before Init is called.
			Current.InstanceCmdLine = cmdline;
			Current.CmdLine         = cmdline;
			Current.Version = assembly.GetName ().Version.ToString ();
			DbFileName = dbFileName;

			PingSingleton.Current.Product   = telemetryProductName;
			// Each Init starts a new telemetry session id, while the machine id is kept between
			// runs.
			PingSingleton.Current.SessionId = SdGuid.Guid();
			PingSingleton.Current.MachineId = TelemetryMachineId.Get ();
		}
        //===============================================================
        public DbLang OpenDbLang()
        {
            // NOTE: proper source parameter is stealth caller's name
            var db = new DbLang(Path.Combine(Current.ExecutionDir, DbFileName), ObjectName.ParentMethod, useCache: true, cache: _langdb_cache);

            return db;
        }
        // ---------------------------------------------------------------
        [Obsolete("Use OpenDbLang() if possible.")]
        public DbLang OpenDbLang(ObjectName source)
        {
            // NOTE: proper source parameter is <class>::<ctor> or <class>::Create caller's name
            var db = new DbLang(Path.Combine(Current.ExecutionDir, DbFileName), source, useCache: true, cache: _langdb_cache);

            return db;
        }
        // ---------------------------------------------------------------
        // Detects if we're unzipped by SFX or not.
        // If the starting folder names match pattern "stsfxXXXX" where XXXX belongs in [0-9a-fA-F]+
        // i.e. for a 4 digit random tempname
        //
        public bool IsLaunchedBySelfExtractor ()
        {
            // After a reboot the program no longer runs from the extraction folder, so the
            // folder-name check is skipped.
            if (HasRebooted)
                return false;

			// The path must end in exactly four hex digits, e.g. ...\stsfx1a2f.
			return Regex.IsMatch(Current.ExecutionDir.ToLowerInvariant(), @"stsfx[0-9a-f]{4}$");
		}

        //===============================================================
        // For the copy/move temp files 
        public void DetachPrivateTempFolder()
        {
            // Once the folder is detached, Dispose no longer deletes it, so its files outlive this
            // process.
            PrivateTempDir = null;
        }

        // ---------------------------------------------------------------
        void CreatePrivateTempFolder()
        {
            DeletePrivateTempFolder();
            if (string.IsNullOrEmpty(PrivateTempDir))
                throw new Exception("Cannot create private temp folder.");
            Directory.CreateDirectory(PrivateTempDir);
        }

		// ---------------------------------------------------------------
		void DeletePrivateTempFolder()
        {
			// Errors from deletion are swallowed, because a cleanup that leaves files behind must
			// not stop start-up or disposal.
			if (!string.IsNullOrEmpty(PrivateTempDir)) {
				try {
					DeletePrivateTempFolder(PrivateTempDir);
				}
                catch (Exception) { }
			}
		}

        // ---------------------------------------------------------------
        private void DeletePrivateTempFolder(string folder)
        {
            // The prefix check keeps recursion inside the private folder; paths outside it are
            // never touched.
            if (!string.IsNullOrEmpty(folder) && folder.StartsWith(PrivateTempDir, StringComparison.CurrentCultureIgnoreCase)) {
                try {
                    string[] subdirs = Directory.GetDirectories(folder);
                    // Subfolders are emptied first, because Directory.Delete without recursion
                    // only removes empty folders.
                    foreach (var subdir in subdirs)
                        DeletePrivateTempFolder(subdir);
                    {
                        string[] files = Directory.GetFiles(folder);
                        foreach (var file in files) {
                            try {
                                // A locked file is skipped; the Directory.Delete that follows then
                                // fails and is swallowed, so the folder stays.
                                File.Delete(file);
                            }
                            catch (Exception) { }
                        }
                        Directory.Delete(folder);
                    }
                }
                catch (Exception) { }
            }
        }
        //===============================================================
        private bool IsValidTempDir (string dir)
        {
            // Accepts only paths whose last part is "temp" followed by digits, e.g. ...\temp4321,
            // and rejects a bare system temp folder.
            return dir != null && Regex.IsMatch(dir.ToLowerInvariant(), @"temp[0-9]+$");
		}

        //===============================================================
        // For the copy/move temp files 
        internal void MovePrivateTempFiles(int pid)
        {
            // Files from the folder of another process, found by its pid, are taken over into this
            // process's own temp folder.
            string oldDir = BuildTempDirPath(pid);
            string newDir = PrivateTempDir;
            // Check the folder name as it's possible that it's in the C:\WIN\TEMP
            if (!IsValidTempDir(oldDir) || !IsValidTempDir(newDir))
                return;
            
            try {
                string[] files = Directory.GetFiles(oldDir);
                foreach (var file in files) {
			        try {
                        // Each file and folder is moved on its own, so one failure does not stop
                        // the rest.
                        File.Move (file, Path.Combine (newDir, Path.GetFileName (file)));
			        } catch {}
                }
            }
            catch {}

            try {
                string[] dirs = Directory.GetDirectories(oldDir);
                foreach (var dir in dirs) {
			        try {
                        if (dir == "." || dir == "..")
                            continue;
                        Directory.Move (dir, Path.Combine (newDir, Path.GetFileName (dir)));
			        } catch {}
                }
            }
            catch {}

            try {
                // Non-recursive, so the old folder stays if anything could not be moved.
                Directory.Delete (oldDir);
            } catch {}
        }

        // ---------------------------------------------------------------
        void SetIso()
        {
			// The culture language is used first, a valid iso option overrides it, and "en" is the
			// fallback when neither is supported.
			Iso = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
			if (CmdLine.IsCmdLineOption (CmdLineOption.iso)) {
				var val = CmdLine.GetCmdOption<string> (CmdLineOption.iso);
				if (IsValidIso(val)) {
					Iso = val;
				}
			}
			if (!IsValidIso (Iso)) {
				Iso = "en";
			}
		}

        // ---------------------------------------------------------------
        bool IsValidIso(string iso)
        {
			// Throws on null; the value passed in here comes from the culture or from the iso
			// option.
			switch (iso.ToLowerInvariant ()) {
				case "en":
				case "it":
				case "ja":
				case "zh":
				case "es":
				case "fr":
				case "de":
				case "pt":
				case "ru":
					return true;
			}
			return false;

		}
        // ===============================================================
        bool ChkIfSetNonProdTelemetry()
        {
            if (ChkCmdLine()) { return true; }
            if (ChkEnvVariable()) { return true; }

            return false;
        }
        // ---------------------------------------------------------------
        bool ChkCmdLine()
        {
            if (CmdLine.IsCmdLineOption(CmdLineOption.teldebug)) { return true; }
            
            return false;
        }
        // ---------------------------------------------------------------
        bool ChkEnvVariable()
        {
            // Only the variable name matters, not its value; user, machine and process scopes are
            // each checked in that order.
            if (ChkEnvVariable(EnvironmentVariableTarget.User)) { return true; }
            if (ChkEnvVariable(EnvironmentVariableTarget.Machine)) { return true; }
            if (ChkEnvVariable(EnvironmentVariableTarget.Process)) { return true; }

            return false;
        }
        // ---------------------------------------------------------------
        bool ChkEnvVariable(EnvironmentVariableTarget target)
        {
            // Errors while reading a scope are swallowed, so that scope simply counts as not set.
            try
            {
                var  env_variables = Environment.GetEnvironmentVariables(target);
                foreach (DictionaryEntry kvp in env_variables)
                {
                    if (kvp.Key.ToString().Equals(CmdLineOption.teldebug.ToString(), StringComparison.OrdinalIgnoreCase)) { return true; }
                }
            }
            catch (Exception)
            { }

            return false;
        }
        // ===============================================================
        public enum UiDotNetType {
            None = 0, V2 = 2, V3 = 3, Dotnet4, DotNet45, ScanUi, win_forms, Loaded, SDUX, Shell3Pane, WizardCategory, DotNetAgent, MONO_x64, NET_x64, NET_x86,
            // names callers use for the versions above
            Net2Ui = V2, Net3 = V3, Net3Ui = V3, Wpf = V3,
            V2ForSdvUi = V2,
            V3ForSdvUi = V3,
            Dotnet2 = V2,
        }
        // ===============================================================
        public bool InvokeUiThread (Alvovio.Diag.SdAction fn, bool wait = false)
        {
            var invoker = BrileRoFactory.Create<TUiThreadInvoker>();
            if (wait) {
                // Waits until the UI thread has run fn; the finally sets the event even when fn
                // throws, so the wait never blocks forever.
                var done = new ManualResetEvent(false);
                invoker.Invoke(() => {
                    try {
                        fn();
                    }
                    finally {
                        done.Set();
                    }
                });
                // The host's invoker runs fn before it returns (on the UI thread itself too).
                done.WaitOne();
            }else{
                invoker.Invoke(new SdAction(fn));
            }
            return true;
        }
        // ---------------------------------------------------------------
        // No UI here to ask for a file name: null, as for a cancel
        public string GetScheduledRelaunchFilename (bool ask)
        {
            return null;
        }
        // ===============================================================
        ~UiProperties ()
		{
			// Dispose is written to be safe to call twice, because PrivateTempDir is nulled after
			// the first cleanup.
			Dispose();
		}
        // ---------------------------------------------------------------
		public void Dispose ()
        {
            // clean up private temp folder
			if (PrivateTempDir != null) {
				DeletePrivateTempFolder();
				PrivateTempDir = null;
			}
		}
	}
	// ===============================================================
}
