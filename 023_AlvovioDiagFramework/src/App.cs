/*
 * Holds the process-wide state of the diagnostic tool. One instance, reached through the static
 * Current that a subclass sets, exposes command-line options, temp paths, the session database and
 * progress objects, mostly by forwarding to other singletons. The host calls InitApp to supply UI
 * callbacks, then OnAppWindowRendered with the host control that DisplayElement needs. Until both
 * have happened, displayed elements are dropped. Command-line modes read a saved .sdbz report
 * through ExtractSdbFromSdbz and hand it to CmdLineFileExtractor, while SilentSave and Save
 * package the session database and the collected-files archive into a report named by
 * GetSaveFilename.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;

using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using SdOs = Alvovio.Diag.Framework.SdOs;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Framework
{
    public abstract class App
    {
        public abstract string LangDbFileName { get; }
        public abstract string Title { get; }
        public abstract string VersionMajor { get; }
        public abstract AppType Type { get; }
        /// <summary>
        /// Null until a caller assigns ArchivePath; while it is null, the getter falls back to
        /// Files.7z in the private temp directory.
        /// </summary>
        private string _ArchivePath = null;
        public delegate void AppWindowRenderedEventHandler();
        public event AppWindowRenderedEventHandler AppWindowRendered;

        public delegate bool BoolFn();
        public delegate bool BoolOutBoolFn(out bool bOut);
        /// <summary>
        /// Hooks set by other components to tell whether those scans ran; a null hook counts as not
        /// run. GetSaveFilename reads them to add suffixes to the report name.
        /// </summary>
        public static BoolFn HasLpaRun;
        public static BoolFn HasSpeRun;
        public static BoolOutBoolFn HasThreatScanRun;

        /// <summary>
        /// Assigned by the concrete subclass, as MinimalApp does in its constructor. IsSilentMode,
        /// SilentSave, ExtractSdbFromSdbz and other members read through it, so it must be set
        /// before they run.
        /// </summary>
        public static App Current { get; protected set; }

        public BrileRoProperties.ClrType Clr { get { return BrileRoProperties.Current.Clr; } }
        public Var VarList { get; private set; }
        public SdOs.OsArchitecture Architecture { get { return BrileRoProperties.Current.Architecture; } }
        public string ExecutionDir { get { return BrileRoProperties.Current.ExecutionDir; } }
        public string PrivateTempDir { get { return BrileRoProperties.Current.PrivateTempDir.Path; } }

        /// <summary>
        /// Opens whatever ArchivePath currently resolves to, so a path assigned there is honoured
        /// and the temp-directory default is used otherwise.
        /// </summary>
        public IArchive OpenFiles7z() { return SdFactory.CreateArgs<IArchive>(TranslationContext.SupportTool, ArchivePath); }

        public string ArchivePath
        {
            get
            {
                return _ArchivePath ?? Path.Combine(PrivateTempDir, "Files.7z");
            }
            set
            {
                _ArchivePath = value;
            }
            
        }
        public bool IsBrokenDotNet { get { return BrileRoProperties.Current.IsBrokenDotNet; } set { BrileRoProperties.Current.IsBrokenDotNet = value; } }
        // set when the main window closes; plug-in loading stops on it
        public bool IsClosing { get { return UiProperties.Current.IsClosing; } set { UiProperties.Current.IsClosing = value; } }
        public abstract void InitAppInBackground();
        public string MachineId { get { return PingSingleton.Current.MachineId; } }
        public string SessionId { get { return PingSingleton.Current.SessionId; } }
        public string Version { get { return PingSingleton.Current.Version; } }
        public virtual string Product { get { return "SupportTool"; } }
        public Alvovio.Help.CmdLine CmdLine { get { return BrileRoProperties.Current.CmdLine; } }
        public string LogCmds { get { return SdFactory.Return<IUiProperties>().LogCmds; } }

        public object UiHostElement { get;set; }
        public bool IsArchivePresent { get; set; }
        public Progress ProgressOverall { get { return BrileRoProgress.Current.ProgressOverall; } }
        public Progress ProgressSubItem { get { return BrileRoProgress.Current.ProgressSubItem; } }

        /// <summary>
        /// Debug testing requires a method to quickly determine if we are
        /// in debug mode or not
        /// </summary>
        public bool IsDebugMode { get; set; }

        public bool IsSilentMode { get { return Current.CmdLine.IsCmdLineOption(CmdLineOption.Silent); } }

        /// <summary>
        /// Write-only. The value is passed to the display callback from InitApp together with the
        /// host control from OnAppWindowRendered; if either is still missing, the value is silently
        /// dropped.
        /// </summary>
        public object DisplayElement
        {
            set
            {
                if (_DisplayUi != null && UiHostElement != null)
                {
                    _DisplayUi(UiHostElement, value);
                }
            }
        }

        /// <summary>
        /// Starts with debug mode off, an empty variable list and no archive marked as present.
        /// </summary>
        public App()
        {
            IsDebugMode = false;
            VarList = new Var();
            IsArchivePresent = false;
        }

        /// <summary>
        /// Executed when the App is fully renerend. Pass the UI element that can 
        /// later be used to show messagebox-es in the UI thread
        /// </summary>
        /// <param name="uiHostElement">Control in the UI element to be later used to show message boxes,
        /// menus, etc</param>
        public void OnAppWindowRendered(object uiHostElement)
        {
            // Stored before the event is raised so that handlers can already rely on
            // DisplayElement reaching the UI.
            UiHostElement = uiHostElement;

            //raise event
            if (AppWindowRendered != null)
                AppWindowRendered();
        }

        /// <summary>
        /// Case-insensitive check against a fixed list of ten two-letter language codes; for
        /// example, "DE" passes and "nl" does not.
        /// </summary>
        private bool IsValidIso(string iso)
        {
            switch (iso.ToLowerInvariant())
            {
                case "en": return true;
                case "it": return true;
                case "ja": return true;
                case "zh": return true;
                case "es": return true;
                case "fr": return true;
                case "de": return true;
                case "pt": return true;
                case "ru": return true;
                case "sv": return true;
            }
            return false;
        }

        public delegate void DisplayUiElement(Object uiHostElement, Object displayElement);
        DisplayUiElement _DisplayUi = null;
        public delegate void InitMenuFunction();
        InitMenuFunction _InitMenuFunction = null;

        /// <summary>
        /// Stores the display and menu callbacks first, then calls the AfterInitApp hook, so
        /// subclass setup already finds them in place.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void InitApp(DisplayUiElement displayUiElement, InitMenuFunction initMenuFunction, String[] args)
        {
            _DisplayUi = displayUiElement;
            _InitMenuFunction = initMenuFunction;

            AfterInitApp();
        }

        /// <summary>
        /// Reads the "temp" variable from the user environment first, then from the machine
        /// environment, and only if both are unset falls back to Path.GetTempPath.
        /// </summary>
        public static string UserTempPath
        {
            get
            {
                return Environment.GetEnvironmentVariable("temp", EnvironmentVariableTarget.User) ??
                                Environment.GetEnvironmentVariable("temp", EnvironmentVariableTarget.Machine) ??
                                Path.GetTempPath();
            }
        }

        /// <summary>
        /// Returns true only when both the plain HTTP probe and the HTTPS probe report status 407;
        /// if either gets through or fails for another reason, the result is false.
        /// </summary>
        public bool CheckIfProxyAuthenticationRequired()
        {
            return (ChkProxyAuthForHttp(false) && ChkProxyAuthForHttp(true));
        }

        /// <summary>
        /// Sends an empty POST through the system default proxy with a one-second timeout and no
        /// redirects. A 407 proxy-authentication error is recognised only from the exception
        /// message text; a normal response or any other failure yields false.
        /// </summary>
        private bool ChkProxyAuthForHttp(bool isHttps)
        {
            bool proxyAuthRequired = false;
            string protocol = isHttps ? "https://" : "http://";
            var httpWReq = (HttpWebRequest)WebRequest.Create(protocol+"proxycheck.example/probe");
            httpWReq.Timeout = 1000;

            httpWReq.Method = "POST";
            httpWReq.ContentType = "application/x-www-form-urlencoded";
            httpWReq.ContentLength = 0;
            httpWReq.KeepAlive = true;
            httpWReq.ServicePoint.Expect100Continue = false;
            httpWReq.AllowAutoRedirect = false;
            httpWReq.Proxy = WebRequest.DefaultWebProxy;
            try
            {
                // We are using GetResponse() instead of BeginGetResponse() because of 2 bugs 
                // (Proxy Authentication if u have Proxy and one related to logs) in BeginGetResponse() API for this method 
                // This code will work till problem is not iradicated 
                HttpWebResponse httpWResp = (HttpWebResponse)httpWReq.GetResponse();
            }
            catch (System.Exception e)
            {
                if (e.Message.Contains("407"))
                {
                    proxyAuthRequired = true;
                }
            }
            return proxyAuthRequired;
        }

        /// <summary>
        /// Empty hook run at the end of InitApp; subclasses override it to continue start-up.
        /// </summary>
        public virtual void AfterInitApp()
        {

        }

        /// <summary>
        /// Runs the menu callback supplied to InitApp; does nothing when InitApp has not been
        /// called or was given null.
        /// </summary>
        public void InitMenu()
        {
            if (_InitMenuFunction != null)
            {
                _InitMenuFunction();
            }
        }

        public DbLang OpenDbLang(TranslationContext context = TranslationContext.SupportTool)
        {
            return UiSdb.Current.OpenDbLang(context);
        }

        // Use this method when you are iterating something huge and don't want to lock the sdb on every call to Tables.Lang.
        [Obsolete("Use OpenDbLang(TranslationContext) if possible.")]
        public DbLang OpenDbLang(ObjectName source, TranslationContext context = TranslationContext.SupportTool)
        {
            // User-interface strings come from the session database. Every other context opens the
            // file named by LangDbFileName in the execution directory, sharing one 1000-entry
            // cache across all such instances.
            if (context == TranslationContext.UserInterface)
            {
                return Sdb.OpenDbLang(source);
            }

            return new DbLang(Path.Combine(ExecutionDir, LangDbFileName), source, true, _langdb_cache);
        }

        /// <summary>
        /// Joins the intro and the full exception text. Writes it to the session database log only
        /// when that database has a temp file, and shows it in a message box only in debug mode;
        /// otherwise the user sees nothing.
        /// </summary>
        public void ExceptionMessage(ObjectName source, Exception ex, string intro)
        {
            string message = intro + Environment.NewLine + ex.ToString();
            if (!string.IsNullOrEmpty(Sdb.FileNameInTemp))
            {
                using (Db db = Sdb.OpenDb())
                {
                    DbLog.Entry(db, DbLog.EntryType.Error, source, message);
                }
            }
            if (IsDebugMode)
            {
                SdMessageBox.Show(message);
            }
        }

        /// <summary>
        /// Saves the report without asking. The destination defaults to the root of the system
        /// drive, and a non-empty Destination option replaces it. Nothing is saved when
        /// GetSaveFilename returns an empty name, which happens when there is no session database.
        /// </summary>
        public void SilentSave()
        {
            string archive_path = Path.GetPathRoot(Environment.SystemDirectory);

            if (Current.CmdLine.IsCmdLineOption(CmdLineOption.Destination))
            {
                string path = Current.CmdLine.GetCmdOption<string>(CmdLineOption.Destination);
                if (!string.IsNullOrEmpty(path))
                {
                    archive_path = path;
                }
            }

            string save_filename = GetSaveFilename();
            if (string.IsNullOrEmpty(save_filename))
            {
                return;
            }
            // Trailing quotes are stripped, so a destination such as D:\out\" combines as D:\out\.
            archive_path = archive_path.TrimEnd(new char[] { '"' });
            // Path.Combine throws when the destination holds characters that are invalid in a
            // path; the catch below either repairs the destination or replaces it.
            try
            {
                save_filename = Path.Combine(archive_path, save_filename);
            }
            catch
            {
                // Specified Path contains invalid Characters and Remooved invalid Characters from Specified Path and use the corrected path.
                string invalidChars = new string(Path.GetInvalidPathChars());
                // Character class built from every invalid path character, escaped so that none of
                // them acts as a regex operator.
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[" + System.Text.RegularExpressions.Regex.Escape(invalidChars) + "]");
                System.Text.RegularExpressions.Match m = r.Match(archive_path);

                // If the first invalid character is anything other than a quote, the path is not
                // repaired: the error is logged and the system-drive root is used instead.
                if (m.Success && m.Value != "\"")
                {
                    using (Db db = Sdb.OpenDb())
                    {
                        DbLog.Entry(db, DbLog.EntryType.Error, new ObjectName(), "Invalid Characters in specified Path [SilentSave()]:- " + archive_path);
                    }
                    archive_path = Path.GetPathRoot(Environment.SystemDirectory);
                }
                else
                {
                    // The first invalid character is a quote, so the path is cut there; for
                    // example, D:\out"x becomes D:\out. If another invalid character still
                    // remains, the same root fallback applies.
                    archive_path = archive_path.Remove(m.Index);
                    m = r.Match(archive_path);
                    if (m.Success)
                    {
                        using (Db db = Sdb.OpenDb())
                        {
                            DbLog.Entry(db, DbLog.EntryType.Error, new ObjectName(), "Invalid Characters in specified Path [SilentSave()]:- " + archive_path);
                        }
                        archive_path = Path.GetPathRoot(Environment.SystemDirectory);
                    }
                }
            }
            save_filename = Path.Combine(archive_path, save_filename);
            // Packages the session database and the collected-files archive into the report,
            // passing no progress callback.
            DbFileSave.Save(Current.Sdb.FileNameInTemp, ArchivePath, save_filename, null);
        }

        /// <summary>
        /// Command-line export of files from a saved report. The first command-data item is the
        /// .sdbz, and CmdLineFileExtractor turns the remaining items into filters. Output goes to
        /// files-&lt;report name&gt; in the current directory unless Destination is given; for
        /// example, report.sdbz gives files-report.
        /// </summary>
        public void ExtractFiles()
        {
            if (Current.CmdLine.IsCmdLineOption(CmdLineOption.ExtractFiles))
            {
                try
                {
                    string output = Path.Combine(Directory.GetCurrentDirectory(),
                        "files-" + Path.GetFileNameWithoutExtension(CmdLine.CommandData[0]));
                    if (this.CmdLine.IsCmdLineOption(CmdLineOption.Destination))
                    {
                        output = this.CmdLine.GetCmdOption<string>(CmdLineOption.Destination);
                    }
                    string arg = this.CmdLine.CommandData[0];
                    string archive = null;
                    // Returns the extracted database path and, through archive, the
                    // collected-files archive that file specs are read from.
                    string sdb_path = ExtractSdbFromSdbz(arg, out archive);

                    using (var db = new Db(sdb_path, new ObjectName(), true, true))
                    {
                        new CmdLineFileExtractor(db, output, archive).ExtractFiles();
                    }
                }
                catch (Exception e)
                {
                    // Errors reach the user only outside silent mode; in both cases the export
                    // stops.
                    if (!this.CmdLine.IsCmdLineOption(CmdLineOption.Silent))
                    {
                        e.ReportToUser("Exception while extracting files:", true);
                    }
                }
            }
            else
            {
                if (!this.CmdLine.IsCmdLineOption(CmdLineOption.Silent))
                {
                    SdMessageBox.Show("No file specified for export");
                }
            }
        }

        /// <summary>
        /// Returns True if the tool is launched by self extraction file
        /// </summary>
        /// <returns></returns>
        public bool IsLaunchedBySelfExtractor()
        {
            // After the tool has rebooted the machine, the process is never treated as
            // self-extracted, whatever its directory.
            if (SdRebooter.HasRebooted)
            {
                return false;
            }
            // The execution directory must end in stsfx followed by four hex digits, for example
            // ...\stsfx1a2f. It is lowercased first, so uppercase hex digits also match.
            return System.Text.RegularExpressions.Regex.IsMatch(Current.ExecutionDir.ToLowerInvariant(), "stsfx[0-9a-f]{4}$");
        }

        /// <summary>
        /// Unpacks a .sdbz report into the private temp directory and returns the path of its
        /// database. The last entry ending in .sddb is used. files_7z receives the extracted
        /// files.7z, or the report itself when that entry cannot be extracted. Null is returned
        /// when the database cannot be extracted. If listing fails or anything throws, the input
        /// path comes back unchanged with files_7z null, so callers open it as a plain database.
        /// </summary>
        public string ExtractSdbFromSdbz(string sdbzfile, out string files_7z)
        {
            files_7z = null;

            try
            {
                St7z st = new St7z(sdbzfile);

                List<IZipFileInfo> _7z_files;
                if (st.ListPackedFiles(out _7z_files))
                {
                    string sddb = null;
                    for (int i = _7z_files.Count - 1; i >= 0; i--)
                    {
                        IZipFileInfo fi = _7z_files[i];
                        if (fi.filename.ToLowerInvariant().EndsWith(".sddb"))
                        {
                            sddb = fi.filename;
                            break;
                        }
                    }

                    string temp_db = Path.Combine(Current.PrivateTempDir, "db.sddb");
                    if (st.ExtractFile(sddb, temp_db))
                    {
                        files_7z = Path.Combine(Current.PrivateTempDir, "files.7z");
                        if (!st.ExtractFile("files.7z", files_7z))
                        {
                            files_7z = sdbzfile;
                        }
                        return temp_db;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                e.ReportToAlvovio();
            }
            files_7z = null;
            return sdbzfile;
        }

        /// <summary>
        /// Returns true if the non-production telemetry option is given on the
        /// command line or exists as an environment variable (user, machine or process).
        /// </summary>
        /// <returns></returns>
        private bool ChkIfSetNonProdTelemetry()
        {

            // The command line is checked first; environment variables are read only when the
            // option is absent there.
            if (ChkCmdLine())
                return true;

            if (ChkEnvVariable())
                return true;

            return false;
        }

        private bool ChkCmdLine()
        {
            if (CmdLine.IsCmdLineOption(CmdLineOption.NonProdTelemetry))
                return true;
            
            return false;
        }

        private bool ChkEnvVariable()
        {
            if (ChkEnvVariable(EnvironmentVariableTarget.User))
                return true;

            if (ChkEnvVariable(EnvironmentVariableTarget.Machine))
                return true;

            if (ChkEnvVariable(EnvironmentVariableTarget.Process))
                return true;

            return false;
        }

        /// <summary>
        /// Compares only variable names, case-insensitively, with the option's enum name; the value
        /// is ignored. Any error while reading the environment counts as not set for that target.
        /// </summary>
        private bool ChkEnvVariable(EnvironmentVariableTarget target)
        {
            try
            {
                // Loop through all the envirnment variables
                // such as USER_VAR, MACHINE_VAR, PROCESS_VAR
                foreach (System.Collections.DictionaryEntry var in Environment.GetEnvironmentVariables(target))
                {
                    if (var.Key.ToString().Equals(CmdLineOption.NonProdTelemetry.ToString(), StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch(Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Builds the report name from the session database's temp file name. Example: abc.sddb
        /// becomes abc, StartupFilename.AddPOScore adjusts it, and with LPA and SPE run and no
        /// threat scan, _LPA_SPE and then .sdbz are appended. A threat-scan suffix (_TSF for a full
        /// scan, _TS otherwise) replaces the LPA and SPE suffixes. Returns an empty string without
        /// a session database.
        /// </summary>
        public string GetSaveFilename()
        {
            if (Sdb == null || string.IsNullOrEmpty(Sdb.FileNameInTemp))
            {
                return string.Empty;
            }

            string result = Path.GetFileNameWithoutExtension(Sdb.FileNameInTemp);

            result = StartupFilename.AddPOScore(result);

            bool threat_scan_full = false;

            if (HasThreatScanRun != null && HasThreatScanRun(out threat_scan_full))
            {
                result += threat_scan_full ? "_TSF" : "_TS";
            }
            else
            {
                if (HasLpaRun != null && HasLpaRun())
                {
                    result += "_LPA";
                }

                if (HasSpeRun != null && HasSpeRun())
                {
                    result += "_SPE";
                }
            }

            return result + ".sdbz";
        }

        /// <summary>
        /// Same flow as ExtractFiles, but the report path is the value of the ExtractEvents option,
        /// the default output folder is eventlogs-&lt;report name&gt;, and each event log in the
        /// report becomes one file.
        /// </summary>
        public void ExtractEvtLogs() 
        {
            if (Current.CmdLine.IsCmdLineOption(CmdLineOption.ExtractEvents))
            {
                try
                {
                    string output = Path.Combine(Directory.GetCurrentDirectory(), "eventlogs-" + Path.GetFileNameWithoutExtension(this.CmdLine.GetCmdOption<string>(CmdLineOption.ExtractEvents)));
                    if (this.CmdLine.IsCmdLineOption(CmdLineOption.Destination)) {
                        output = this.CmdLine.GetCmdOption<string>(CmdLineOption.Destination);
                    }
                    string arg = this.CmdLine.GetCmdOption<string>(CmdLineOption.ExtractEvents);
                    string archive = null;
                    string sdb_path = ExtractSdbFromSdbz(arg, out archive);

                    using (var db = new Db(sdb_path, new ObjectName(), true, true))
                    {
                        new CmdLineFileExtractor(db, output, archive).ExtractEventLogs();
                    }
                }
                catch (Exception e)
                {
                    if (!this.CmdLine.IsCmdLineOption(CmdLineOption.Silent))
                    {
                        e.ReportToUser("Exception while extracting eventlogs :", true);
                    }
                }
            }
            else
            {
                if (!this.CmdLine.IsCmdLineOption(CmdLineOption.Silent))
                {
                    SdMessageBox.Show("No file specified for export");
                }
            }
        }

        public string Iso { get { return SdFactory.Return<IUiProperties>().Iso; } }
        public DbFile Sdb { get { return UserSdb.Current.Sdb; } }

        public string TitleWithMajorVersion
        {
            get
            {
                return string.Format("{0} v{1}", Title, VersionMajor);
            }
        }
        /// <summary>
        /// Shared by every DbLang that the ObjectName overload of OpenDbLang creates, so cached
        /// strings are reused across instances.
        /// </summary>
        private CacheTable<string, string> _langdb_cache = new CacheTable<string, string>(1000);

        public Dictionary<string, IProductPlugin> ProductPlugins { get { return PelnoFenucts.Current.Plugins; } }

        /// <summary>
        /// Saves the session database sdb as the report file (.sdbz) with the customer's details
        /// written into it and the session's collected files (ArchivePath) beside it. fn is told the
        /// bytes written; when it returns false the save stops and no file is written.
        /// </summary>
        public void Save(string sdb, string file, CustomerInfo info, ProgressCallbackFn fn)
        {
            // Without customer info, the database is packaged as it is.
            if (info != null)
                using (Db db = new Db(sdb, new ObjectName(this), false))
                    info.Write(db);
            DbFileSave.Save(sdb, ArchivePath, file, fn);
        }
    }
}
