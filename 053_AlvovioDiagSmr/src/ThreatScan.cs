/*
 * Runs a load-point threat analysis and stores what it finds in the scan database. When the user
 * is an administrator and the load-point pass is still pending, Scan starts the SMR engine in the
 * background. Meanwhile a parallel action collects items the engine does not return: hosts and
 * autorun.inf files, suspect temp files, the boot log, services, processes, registry values,
 * chosen folders and custom paths. After WaitForSmr, CollectFileHashes merges the engine's
 * programs with the collected file IDs, hashes and signature-checks them on a four-thread pool,
 * and fills SmrProgramMap and SmrNonFileProgramMap; reputation lookup, load-point tests and saving
 * then follow in that order. CreateSmr must run before Smr is used, the _initialized flag decides
 * whether it rebuilds the engine, and the static CompleteReport later rebuilds Items from saved
 * SmrLpFile rows to redo reputation and tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.DC.OS.Files.Win;
using Alvovio.Help.Globals;
using Alvovio.Help.Factory;

using FinalResult = Alvovio.Diag.Smr.FinalResultType;
using ObjectName = Alvovio.Diag.Framework.ObjectName;
using LtString = Alvovio.Diag.Framework.LtString;
using Process = Alvovio.Diag.Tables.Process;
using Service = Alvovio.Diag.Tables.Service;
using FileInfo = Alvovio.Diag.Os.FileInfo;
using SMR = Alvovio.Diag.Framework.Win.SMR.Smr;
using SMRDictKey = System.Collections.Generic.KeyValuePair<Alvovio.Diag.Framework.Win.SMR.ProgramType, string>;

namespace Alvovio.Diag.Smr
{
    /// <summary>
    /// Singleton scan built on SmrScanBase; Scan is the entry point, and the other instance members
    /// are steps it calls directly or from inside the parallel collection action.
    /// </summary>
    public class ThreatScan : SmrScanBase
    {
        #region Smr WPP logger
        /// <summary>
        /// Process-wide SMR trace logger, non-null only between a BeginSmrWpp that found the
        /// EnableSmrWpp command-line option and the next EndSmrWpp; that null check keeps a second
        /// BeginSmrWpp from starting another logger.
        /// </summary>
        private static SmrWppLogger _smrlogger = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Filled lazily by the Current getter on first access and then reused for every later
        /// scan, so the maps and flags below carry over from one scan to the next.
        /// </summary>
        private static ThreatScan _Instance;             // singleton instance
        /// <summary>
        /// True once the private CreateSmr has built an engine; while it is set, the public
        /// CreateSmr returns false without rebuilding. OnCancel clears it when the load-point pass
        /// is unfinished, and CreateRestoreSmr clears it right after building so the next real scan
        /// rebuilds from current settings.
        /// </summary>
        private bool _initialized;
        #endregion

        #region SmrProgramMap
        /// <summary>
        /// Maps a collected file UID to the SMR program that named that file; CollectFileHashes
        /// writes it through the indexer, so a UID seen again in a later scan replaces the older
        /// program.
        /// </summary>
        private Dictionary<long, SmrProgram> _SmrProgramMap = new Dictionary<long, SmrProgram>();
        public Dictionary<long, SmrProgram> SmrProgramMap { get { return _SmrProgramMap; } }
        #endregion

        #region SmrProgramMap for programs that don't have a file associated with them such as drivers
        /// <summary>
        /// Holds SMR programs that have no file target, or whose target file could not be
        /// collected, keyed by program type plus target string; CollectFileHashes adds only
        /// programs whose Target is non-null.
        /// </summary>
        private Dictionary<SMRDictKey, SmrProgram> _SmrNonFileProgramMap = new Dictionary<SMRDictKey, SmrProgram>();
        public Dictionary<SMRDictKey, SmrProgram> SmrNonFileProgramMap { get { return _SmrNonFileProgramMap; } }
        #endregion

        #region File ID list
        /// <summary>
        /// Per-file record that flows from collection through hashing into LpaData, reputation
        /// lookup and the load-point tests. UID and Type come from the constructor and the other
        /// fields are filled at later stages, so a field may still be null or default when an item
        /// is read early.
        /// </summary>
        public class Item
        {
            /// <summary>
            /// A value of 0 is treated as no file record: ToThreatScanItem skips the file lookup
            /// for it and CompleteReport gives it a score of 0.
            /// </summary>
            public long UID;                                            // Database UID (NULL if not in database)
            public string NativePath;                                   // Native native path (copied from FulLPath or UID)
            public string MD5;                                          // Original value for MD5 hash (if available)
            public string SHA256;                                       // Original value for SHA256 hash (if available)
            /// <summary>
            /// Starts as the stored value from FileInfo and is overwritten by the pool job once
            /// CollectSigAndHash finishes.
            /// </summary>
            public SigStatusType sigStatus;                             // Original value for signature status (if available)
            public ProgramType Type;                                    // Type of respective SmrProgram (if not ProgramType.File)
            public SmrFileRep ReputationQuery;                          // SAV response (null if SAV does not query on this)
            /// <summary>
            /// Set in the SMR overload of CollectFileHash from the engine's answer; CompleteReport
            /// uses a non-null value to decide which saved rows get updated.
            /// </summary>
            public SmrReputation ReputationResponse;					// SAV response (null if SAV does not query on this)
            public SmrProgram Program;                                  // SmrProgram for which the current FileInfo was collected from
            /// <summary>
            /// The three load-point fields are set only in ToThreatScanItem from a saved SmrLpFile
            /// row and are written back through SmrLpFile.Update in CompleteReport.
            /// </summary>
            public int LPScore;                                         // Load Point Score
            public SmrLpFileTbl.StatusType LPStatus;                    // Load Point Status
            public SmrLpFileTbl.StatusSourceType LPStatusSource;        // Source of Load Point status(if updated)
            
            public Item(long uid, ProgramType type)
            {
                UID = uid;
                Type = type;
            }
        };
        /// <summary>
        /// Plain list of Items that may hold the same UID several times, for example a file found
        /// both as a service and in a scanned folder; CollectFileHashes removes the repeats.
        /// </summary>
        class FileIdList : List<Item> { }
        #endregion

        /// <summary>
        /// Lazy getter: the first call creates the instance and every later call returns the same
        /// one.
        /// </summary>
        public static ThreatScan Current
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ThreatScan();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// SendStartPing also sends this value as the consent type, except in the rootkit
        /// preparation pass.
        /// </summary>
        protected override string ScanType { get { return "ThreatScan"; } }

        /// <summary>
        /// Create the SMR component for this scan.
        /// </summary>
        public override bool CreateSmr(string machineId)
        {
            // Returns true only when a freshly built engine reports that a reboot is needed. When
            // an engine was already built the call returns false, so RunSmr treats it as no reboot
            // and carries on with the existing engine.
            if (_initialized)
            {
                return false;
            }
            return CreateSmr(ThreatScanSettings.Current, machineId);
        }

        /// <summary>
        /// Disposes any previous engine first, then builds the configuration from the given
        /// settings and machine ID, creates the engine and marks the scan initialized; the engine's
        /// RebootRequired flag is the result.
        /// </summary>
        private bool CreateSmr(ThreatScanSettings settings, string machineId)
        {
            DisposeSmr();
            SmrConfiguration = settings.ToSmrConfiguration(machineId);
            Smr = new SMR(SmrConfiguration);
            _initialized = true;

            return Smr.RebootRequired;
        }

        /// <summary>
        /// Builds an engine from a no-reboot clone of the current settings, but only when none
        /// exists. It then resets the flag, so the next public CreateSmr call disposes this engine
        /// and builds one from the real settings.
        /// </summary>
        public void CreateRestoreSmr()
        {
            if (!_initialized)
            {
                CreateSmr(ThreatScanSettings.Current.CloneNoReboot(), App.Current.MachineId);
                _initialized = false;
            }
        }

        /// <summary>
        /// Leaves the engine marked as built when the load-point pass has already completed;
        /// otherwise the next CreateSmr call starts a new engine.
        /// </summary>
        protected override void OnCancel()
        {
            if (!ThreatScanSettings.Current.ScanLPCompleted)
            {
                _initialized = false;
            }
        }

        /// <summary>
        /// Collect items that the SMR API doesn't return (e.g. hosts file, autorun, etc.)
        /// </summary>
        void CollectNonSmrDependentItems(Db db, FileIdList fileids, LpaData lpa)
        {
            // This method is the action Scan hands to RunParallelWithSmr. Hosts, autorun,
            // temp-file and boot-log collection run only while the load-point pass is pending; the
            // steps from CollectServices onward run every time.
            bool doLPItems = !ThreatScanSettings.Current.ScanLPCompleted;
            bool scanSystem = ThreatScanSettings.Current.ScanSystemFiles == ThreatScanSettings.State.Selected;

            if (doLPItems)
            {
                // allow system items to be collected if LP items not completed since critical items may be collected
                IncrementOverallProgress();

                CollectHostsAndAutoruns(db);

                if (scanSystem)
                {
                    CollectSuspectTempFiles(db);
                }

                // The Windows boot log is collected only in a pass that uses rootkit results, and
                // a failure there is rethrown and ends this whole action.
                if (ThreatScanSettings.Current.UseRootkitResults)
                {
                    IncrementOverallProgress();
                    CollectNtbtLog(db);
                }
            }

            // The collectors below add file IDs to fileids and registry findings to lpa; Scan
            // reads both only after WaitForSmr returns.
            CollectServices(db, fileids);
            IncrementOverallProgress();
            CollectProcesses(db, fileids);
            IncrementOverallProgress();
            CollectRegValues(db, lpa);
            IncrementOverallProgress();
            CollectAdditionalFiles(db, fileids);
            IncrementOverallProgress();
			CollectRegImgFileExecOpts();
        }

        /// <summary>
        /// Reports the exception and, in interactive mode, asks whether to continue. If the custom
        /// dialog itself fails, a plain Yes/No box is the fallback, and any answer other than Yes
        /// cancels. A cancellation skips the setting changes below; otherwise rootkit and
        /// user-profile scanning are switched off, SMR is marked unavailable, and the scan goes on
        /// without the engine.
        /// </summary>
        void HandleSmrFailure(string message, Exception ex, bool wppLogs)
        {
            ex.ReportToAlvovio();
            if (!App.Current.IsSilentMode)
            {
                try
                {
                    DisplayMesgToUser(message, wppLogs);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch
                {
                    string mes = "SmrUnavailable_LT".Translate();
                    string title = UiNames.ThisApp.Translate();
                    if (SdMessageBox.Show(mes, title, MessageBoxButtons.YesNo) != DialogResult.Yes)
                    {
                        throw new OperationCanceledException();
                    }
                }
            }

            ThreatScanSettings.Current.ScanForRootkits = false;
            ThreatScanSettings.Current.ScanUserProfiles = false;
            ThreatScanSettings.Current.WasSmrAvailable = false;
        }

        /// <summary>
        /// Shows the message on the UI thread; the two flags are set inside the callback and read
        /// after InvokeUiThread returns. Any choice other than continue or send-logs, including an
        /// empty result, cancels the scan by throwing OperationCanceledException.
        /// </summary>
        void DisplayMesgToUser(string text, bool wppLogs)
        {
            bool cancel = false;
            bool sendWpp = false;
            SdFactory.Return<IUiProperties>().InvokeUiThread(() =>
            {
                TCustomMessageBox msgbox = SdFactory.Create<TCustomMessageBox>();
                // The send-logs button appears only when wppLogs is true. The confirmation shown
                // after sending passes false, so the second dialog offers only continue and
                // cancel, and the recursion ends there.
                string[] buttons = wppLogs ? new string[] { "ContinueScan_LT", "Cancel_LT", "SendWpp_LT" }
                                           : new string[] { "ContinueScan_LT", "Cancel_LT" };
                string choice = msgbox.Show(text, UiNames.ThisApp, buttons);
                if(choice == "SendWpp_LT")
                {
                    sendWpp = true;
                }
                else if (choice != "ContinueScan_LT")
                {
                    cancel = true;
                }
            });

            if (cancel)
            {
                throw new OperationCanceledException();
            }
            else if (sendWpp)
            {
                // Uploads the trace logs, then shows a confirmation through this same method;
                // cancelling that confirmation still cancels the scan.
                SmrFtpWpp wpp = new SmrFtpWpp().Create(this);
                wpp.Ftp();
                DisplayMesgToUser("SmrUnavailableWppSent_LT", false);
            }
        }

        /// <summary>
        /// Scan for system settings that can be used to configure the system to
        /// start certain programs without the user's awareness (e.g. Services, autorun.inf)
        /// </summary>
        protected override void Scan()
        {
            // Runs in this order: start ping, open the database, optional reputation-server test
            // and SMR start, parallel collection, wait for SMR, hashing, reputation, tests, save,
            // status ping. A cancellation is logged and rethrown, which skips SendSmrStatus. Any
            // other exception is logged and reported, and SendSmrStatus still runs. A reboot
            // request returns early and also skips it.
            SendStartPing();

            // Nested using statements unwind in reverse order, so the database is disposed before
            // the ErrorSuppressor.
            using (new ErrorSuppressor())
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    bool doLPItems = !ThreatScanSettings.Current.ScanLPCompleted;
                    bool scanSystem = ThreatScanSettings.Current.ScanSystemFiles == ThreatScanSettings.State.Selected;
                    // Worked example: with the load-point pass pending and system files selected
                    // the count is 6 + 2 + 2 = 10; with the pass completed and system files not
                    // selected it is 6.
                    int numSteps = 6 + (doLPItems ? 2 : 0) + (scanSystem ? 2 : 0);
                    Log(db, "Starting scan");

                    ResetOverallProgress(ProgressModeType.Determinate, "ScanningYourComputerDots_LT", numSteps);
                    SetOverallProgressItemCountStr("\u00A0");  // hide counter

                    LpaData lpa = new LpaData();
                    // Both lists are captured by the parallel action below and read here only
                    // after WaitForSmr.
                    FileIdList fileids = new FileIdList();

                    // Only administrators start the engine. A non-administrator in an interactive
                    // run gets a continue-or-cancel message and the scan goes on without SMR; an
                    // administrator whose load-point pass has already completed gets neither.
                    if (doLPItems && OsProperties.Current.IsUserAnAdmin())
                    {
                        //SMR call fails for Vista or XP prior to SP3 if we do not do the DB reporting update status in advance
                        if (ThreatScanSettings.Current.UseRootkitResults || !ThreatScanSettings.Current.ScanForRootkits)
                        {
                            // Skipped when DisableRepDbCheck is set, and by the outer condition in
                            // the rootkit preparation pass, where rootkit scanning is on but its
                            // results are not used yet. A failure here ends the scan through the
                            // general handler below.
                            if (!ThreatScanSettings.Current.DisableRepDbCheck)
                            {
                                TestRepDb(db);
                            }
                        }

                        //Run the SMR simulation
                        RunSmr(db);
                        // RunSmr sets RebootRequired when creating the engine asks for a reboot.
                        // The engine is then disposed and the method returns before any collection
                        // or status ping; leaving the using blocks closes the database.
                        if (RebootRequired)
                        {
                            Current.DisposeSmr();
                            return;
                        }
                    }
                    else if (!OsProperties.Current.IsUserAnAdmin() && !BrileRoProperties.Current.IsSilent)
                    {
                        string msg = LtString.Format("SmrUnavailableNonAdmin_LT", UiNames.ThisApp, UiNames.ThisApp);
                        DisplayMesgToUser(msg, false);
                    }

                    CheckForCancel();

                    // Create custom parallel driver since it can't call itself and we don't want to wait for it to exit after signaling other parallel to exit
                    SmrProgramList smrProgs = null;
                    try
                    {
                        // start scanning data that SMR doesn't return
                        SdAction parallel = () =>
                        {
                            CollectNonSmrDependentItems(db, fileids, lpa);
                        };

                        // The finally below makes WaitForSmr run whether the parallel action ends
                        // normally or throws. An exception from the action still propagates after
                        // the wait, unless the wait throws a cancellation first.
                        RunParallelWithSmr(parallel);
                    }
                    finally
                    {
                        try
                        {
                            // wait for SMR call to finish and add threat file items to list, this may throw an exception which will be handled below
                            smrProgs = WaitForSmr();
                        }
                        catch (OperationCanceledException)
                        {
                            // The engine is disposed before the cancellation leaves this method.
                            Current.DisposeSmr();
                            throw;
                        }
                        catch (Exception ex)  // parallel driver will not catch this exception, handle it now
                        {
                            ex.ReportTo(ReportException.To.Log, db);
                            HandleSmrFailure("SmrUnavailable_LT", ex, false);
                        }
                    }

                    //IMPORTANT!!! At this point, we can only use the DB object on the main thread.

                    CheckForCancel();

                    // gets files from LP selected files (services, processes, regvals)
                    // and adds them to existing file list
                    fileids.RemoveAll(file => LpaData.TestedFiles.Contains(file.UID));

                    // Must come after WaitForSmr, because it merges the engine's program list with
                    // fileids and fills both program maps.
                    CollectFileHashes(db, fileids, smrProgs, lpa);
                    IncrementOverallProgress();

                    // TestRepDb sets IsRepDbAvailable. When the lookup below fails the flag is
                    // cleared, so the status saved later becomes CompletedOffline.
                    if (IsRepDbAvailable)
                    {
                        Log(db, "Testing file reputation");
                        try
                        {
                            // Queries reputation for lpa.Files through the configured proxy; a
                            // failure other than cancellation is only logged, and the scan goes on
                            // to the tests.
                            new SmrLpRep().Collect(ThreatScanSettings.Current.Proxy.GetProxyConfig(), lpa.Files);
                            CheckForCancel();
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            Log(db, "Error getting file reputation: " + ex.Message);
                            IsRepDbAvailable = false;
                        }
                    }
                    else
                    {
                        Log(db, "Skipping reputation check - no connection to server");
                    }

                    IncrementOverallProgress();

                    Log(db, "Running LP tests on file items");
                    // The load-point tests run on lpa.Files whether or not reputation data was
                    // fetched.
                    lpa.AddTests(new SmrLpTest().Test(lpa.Files));

                    CheckForCancel();
                    IncrementOverallProgress();

                    Log(db, "Saving SMR report");
                    lpa.Save(db, _Bw);

                    IncrementOverallProgress();
                    new LpaRegistry().CollectRegistrySideEffects(db);
                    // Publishes the engine's program list on the instance; it is null when the SMR
                    // wait failed.
                    SmrProgramList = smrProgs;
                    // The definition and load-point status rows are written only when an engine
                    // object exists.
                    if (Smr != null)
                    {
                        new SpeStatus().Save(db, true, Smr.DefStatus, Smr.GetDefinitions(""));
                        // Worked case: a reachable reputation server gives Completed and Online;
                        // otherwise the values are CompletedOffline and Offline.
                        LpaStatus.StatusType lpaStatus = IsRepDbAvailable ? LpaStatus.StatusType.Completed : LpaStatus.StatusType.CompletedOffline;
                        RepOnlineStatus onlineStatus = lpaStatus == LpaStatus.StatusType.Completed ? RepOnlineStatus.Online : RepOnlineStatus.Offline;
                        new LpaStatus().Save(db, lpaStatus, onlineStatus);
                        GetSmrVersion.CollectSmrDllVersion();
                    }
                }
                catch (OperationCanceledException)
                {
                    Log(db, "Scan canceled");
                    throw;
                }
                catch (Exception ex)
                {
                    // Other failures are logged with the stack trace and reported but not
                    // rethrown, so the caller sees a normal return and the status ping below is
                    // still sent.
                    Log(db, "Scan failed with exception: " + ex.Message + ex.StackTrace);
                    ex.ReportToAlvovio("Threat Analysis Scan failed with exception:", "ThreatScan");
                }
            }

            SendSmrStatus();
        }

        protected override FinalResult OkResult { get { return FinalResult.OnDemandScanWithLocalAnalysisCompleted; } }

        /// <summary>
        /// Each of the two steps has its own handler, so a hosts failure does not stop the autorun
        /// collection; cancellation always propagates.
        /// </summary>
        void CollectHostsAndAutoruns(Db db)
        {
            Log(db, "Collecting hosts and autorun.inf files");

            try
            {
                // Only the constructor is called and the instance is discarded; the error message
                // below ties this step to the hosts file.
                new CollectFiles();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch(Exception ex)
            {
                Log(db, "Error Collecting contents of System32\\drivers\\etc\\hosts " + ex.Message);  
            }


            CheckForCancel();

            // get autorun.inf files from all drives
            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Detail, "Threat scan: function CollectAutoRuns()").Write(db);
            try
            {
                CollectAutoRuns(db);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log(db, "Error Collecting contents of %drive%:\\autorun.inf for all drives: " + ex.Message);
            }


            CheckForCancel();
        }

        /// <summary>
        /// Registers one file collection, named and grouped SmrSuspectTempFiles and shown under the
        /// untested temp files view, and runs it at once with DirectCmd. Errors other than
        /// cancellation are logged and the scan goes on.
        /// </summary>
        void CollectSuspectTempFiles(Db db)
        {
            try
            {
                ScFiles col = new ScFiles()
                {
                    Name = "SmrSuspectTempFiles",
                    BackgroundWorker = this._Bw,
                };
                col.Groups.Add("SmrSuspectTempFiles");
                ViewBinaryFileList view = new ViewBinaryFileList();
                view.Path = "ThreatAnalysis_LT\\Files_LT\\UntestedTempFiles_LT";
                view.Groups.Add("SmrSuspectTempFiles");
                col.Views.Add(view);

                // Script and document extensions. jsexts adds js for the Downloads folder, while
                // the temp folders get js through a pattern of their own.
                var exts = new Set<string> { "ps1", "doc", "docx", "xls", "xlsx", "ppt", "pptx", "pdf" };
                var jsexts = new Set<string>(exts);
                jsexts.Add("js");
                var items = new List<ScFile>();

                // Reads TEMP and TMP at each environment target, up to six values. The set drops
                // duplicates, and null or empty values are skipped in the loop below. Example: if
                // every target yields the same folder, only one pair of items is added.
                var tempvars = new Set<string>();
                foreach (string name in new string[] { "temp", "tmp" })
                {
                    foreach (EnvironmentVariableTarget v in Enum.GetValues(typeof(EnvironmentVariableTarget)))
                    {
                        tempvars.Add(Environment.GetEnvironmentVariable(name, v));
                    }
                }
                foreach (var x in tempvars)
                {
                    if (!String.IsNullOrEmpty(x))
                    {
                        // Each temp folder gets two items: every file with a listed extension, and
                        // all .js files except those under Temporary Internet Files. The trailing
                        // backslash is trimmed first, so "C:\Temp\" becomes "C:\Temp\**\*" rather
                        // than "C:\Temp\\**\*".
                        items.Add(new ScFile()
                        {
                            Path = x.TrimEnd('\\') + @"\**\*",
                            ExpandBy = ExpandBy.None,
                            FileExtensions = exts,
                            SystemView = SystemView.Scanned64,
                        });
                        items.Add(new ScFile()
                        {
                            Path = x.TrimEnd('\\') + @"\**\*.js",
                            ExpandBy = ExpandBy.None,
                            SystemView = SystemView.Scanned64,
                            ExcludeSubdir = "Temporary Internet Files",
                        });
                    }
                }
                // These two fixed paths keep their environment variables and use Subdirs and Files
                // expansion, while the temp paths above are already resolved values with no
                // expansion.
                items.Add(new ScFile()
                {
                    Path= @"%UserProfile%\Downloads\**\*",
                    ExpandBy = ExpandBy.Subdirs | ExpandBy.Files,
                    FileExtensions = jsexts,
                    SystemView = SystemView.Scanned64,
                });
                items.Add(new ScFile()
                {
                    Path = @"%localappdata%\Microsoft\Windows\Temporary Internet Files\**\*",
                    ExpandBy = ExpandBy.Subdirs | ExpandBy.Files,
                    FileExtensions = exts,
                    SystemView = SystemView.Scanned64,
                });
                foreach (var item in items) 
                {
                    col.Items.Add(item);
                }
                col.DirectCmd(new ObjectName(), "SmrSuspectTempFiles");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log(db, "Error Collecting Suspect Temp Files: " + ex.Message);
            }

            CheckForCancel();
        }

        /// <summary>
        /// Collects the whole Image File Execution Options tree twice, once through the 64-bit
        /// registry view and once through the default scanned view, each under its own report path,
        /// and runs the collection directly. There is no error handler here, so a failure ends the
        /// parallel action.
        /// </summary>
        void CollectRegImgFileExecOpts()
        {
			//Add "Image File Execution Options" to the SMR report
            string  FORCING_KEY = @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Image File Execution Options";
            ScRegKeys col = new ScRegKeys()
            {
                Name = "SmrRegImgFileExecOpts",
                BackgroundWorker = this._Bw,

            };
            ViewRegKey view = new ViewRegKey();
            view.Path = "ThreatAnalysis_LT\\Registry_LT\\ImageFileExecutionOptions32_LT";

            ScRegKey regKey = new ScRegKey()
            {
                SystemView = SystemView.Scanned64,
                Collect = ScRegKey.CollectType.Tree,
                ExpandBy = ExpandBy.None,
                Key = FORCING_KEY,
            };
            regKey.Views.Add (view);
            
            ViewRegKey view2 = new ViewRegKey();
            view2.Path = "ThreatAnalysis_LT\\Registry_LT\\ImageFileExecutionOptions_LT";

            ScRegKey regKey2 = new ScRegKey()
            {
                SystemView = SystemView.Scanned,
                Collect = ScRegKey.CollectType.Tree,
                ExpandBy = ExpandBy.None,
                Key = FORCING_KEY,
            };
            regKey2.Views.Add(view2);

            col.Keys.Add(regKey);
            col.Keys.Add(regKey2);

            col.DirectCmd(new ObjectName(), "SmrRegImgFileExecOpts");
            CheckForCancel();

        }

        /// <summary>
        /// Collects Windows\ntbtlog.txt as a binary text file and keeps its record UID in the
        /// settings as BootLogUID. Any failure, cancellation included, is shown to the user and
        /// rethrown, which ends the parallel collection action.
        /// </summary>
        void CollectNtbtLog(Db db)
        {
            try
            {
                WinFolder wf = WinFolder.Lookup(db);
                TextFileCollector collector = new TextFileCollector(Path.Combine(wf.Windows, "ntbtlog.txt"), SystemView.Scanned, FormatType.Binary);
                ThreatScanSettings.Current.BootLogUID = collector.Collect(db);
            }
            catch(Exception ex)
            {
                ex.ReportToUser();
                throw;
            }
        }

        /// <summary>
        /// Send a Regular Scan Ping with all scan settings
        /// </summary>
        void SendStartPing()
        {
            // Builds the name/value extras sent with the start ping. ScanLoadPoints and
            // ScanRootkit are Selected while the load-point pass is pending and Unselected after
            // it; the system and program file settings are left out when Disabled.
            var extradata = new List<KeyValuePair<string, object>>();

            ThreatScanSettings settings = ThreatScanSettings.Current;
            var startType = settings.ScanLPCompleted ? ThreatScanSettings.State.Unselected : ThreatScanSettings.State.Selected;
            extradata.Add(new KeyValuePair<string, object>("ScanLoadPoints", startType));

            if (settings.ScanSystemFiles != ThreatScanSettings.State.Disabled)
            {
                extradata.Add(new KeyValuePair<string, object>("ScanSystemFiles", settings.ScanSystemFiles));
            }
            if (settings.ScanProgramFiles != ThreatScanSettings.State.Disabled)
            {
                extradata.Add(new KeyValuePair<string, object>("ScanProgramFiles", settings.ScanProgramFiles));
            }
                  
            if (settings.ScanForRootkits)
            {
                startType = settings.ScanLPCompleted ? ThreatScanSettings.State.Unselected : ThreatScanSettings.State.Selected;
                extradata.Add(new KeyValuePair<string, object>("ScanRootkit", startType));
            }
            if (settings.ScanCustomFiles)
            {
                // Totals count all custom entries, while the other two counts include only entries
                // not yet scanned. Example: three files with one scanned, plus two unscanned
                // directories, give CustomFiles 2, TotalCustomFiles 3, CustomDirs 2 and
                // TotalCustomDirs 2.
                int tfiles = 0;
                int tdirs = 0;
                int files = 0;
                int dirs = 0;
                foreach (var item in settings.CustomFiles)
                {
                    if (item.Type == ThreatScanSettings.CustomItem.ItemType.Directory)
                    {
                        tdirs++;
                        if(!item.Scanned)
                            dirs++;
                    }
                    else
                    {
                        tfiles++;
                        if(!item.Scanned)
                            files++;
                    }
                }
                extradata.Add(new KeyValuePair<string, object>("CustomFiles", files));
                extradata.Add(new KeyValuePair<string, object>("CustomDirs", dirs));
                extradata.Add(new KeyValuePair<string, object>("TotalCustomFiles", tfiles));
                extradata.Add(new KeyValuePair<string, object>("TotalCustomDirs", tdirs));
            }

            if (settings.ScanUserProfiles)
            {
                startType = settings.ScanLPCompleted ? ThreatScanSettings.State.Unselected : ThreatScanSettings.State.Selected;
                // Sends the number of selected user tokens, or "All" when the list is empty; for
                // example, two tokens give "2".
                string users = settings.UserTokens.Count.ToString();
                if (users == "0")
                    users = "All";
                extradata.Add(new KeyValuePair<string, object>("ScanUserProfiles",users));
            }

            // The rootkit preparation pass, which scans for rootkits without using their results
            // yet, sends RootkitScanPrep instead of ScanType.
            string consentType = ScanType;
            if (settings.ScanForRootkits && !settings.UseRootkitResults)
            {
                consentType = "RootkitScanPrep"; // use default so RK scan picks up consents from older RMproducts
                               
            }
            new PingStart(consentType, NewScanGuid(), extradata.ToArray());            
        }

        /// <summary>
        /// Collect the autorun.inf file for all system drives
        /// which will then be displayed in the last UI screen of Threat Analysis
        /// </summary>
        void CollectAutoRuns(Db db)
        {
            // All drive lookups and autorun writes share one transaction, which the finally closes
            // even on cancellation. Only drives with a recognized format are visited, and progress
            // is reset to the drive count.
            Sql.TransactionBegin(db);
            try
            {
                FileInfoCollector fileCollector = new FileInfoCollector(db)
                {
                    ProgressController = this._Progress,
                    DisplayProgress = true,
                };

                SqlWhere where = new SqlWhere();
                where.And(FsDriveTbl.FormatI, SqlWhere.Operator.NotEquals, (int)FsDriveTbl.FormatType.Unrecognized);
                List<FsDrive> SystemDrives = FsDrive.LookupList(db, where) as List<FsDrive>;
                ResetProgress(ProgressModeType.Determinate, "CollectingDriveAuotrun_LT", SystemDrives.Count);
                CheckForCancel();

                AutoRuns autoRuns = new AutoRuns();
                foreach (FsDrive drive in SystemDrives)
                {
                    // Every visited drive gets an entry: Info when the collected record reports
                    // the file present, NotPresent otherwise.
                    AutoRun autoRun = new AutoRun();
                    autoRun.Drive = drive.Name;
                    autoRun.DriveType = drive.DriveTypeStr;
                    string autoRunPath = Path.Combine(drive.Name, "autorun.inf");

                    TextFileCollector col = new TextFileCollector(autoRunPath, SystemView.Scanned, FormatType.Binary);
                    col.Groups = new List<string> { "LpaAutorun" };
                    autoRun.FileId = col.Collect(db, fileCollector);
                    IFileInfo file = FileInfo.Lookup(db, autoRun.FileId);
                    if (file.IsPresent())
                    {
                        autoRun.Status      = SdRptTbl.StatusType.Info;
                        autoRun.Message     = "autorun.inf is present";
                    }
                    else
                    {
                	    autoRun.Status      = SdRptTbl.StatusType.NotPresent;
                        autoRun.Message     = "autorun.inf is not present";
                    }

                    autoRuns.AutoRunList.Add(autoRun);
                    CheckForCancel();
                }

                // Written once after the loop, so a cancellation during the loop writes nothing.
                autoRuns.Write(db);
            }
            finally
            {
                Sql.TransactionEnd(db);
            }
        }

        /// <summary>
        /// Writes a Detail entry prefixed "Threat scan: ". Every error except cancellation is
        /// swallowed, so a failing log never stops a scan step.
        /// </summary>
        void Log(Db db, string message)
        {
            try
            {
                new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Detail, "Threat scan: " + message).Write(db);
            }
            catch(OperationCanceledException)
            {
                throw;
            }
            catch { }
        }

        /// <summary>
        /// Sets IsRepDbAvailable through UpdateIsRepDbAvailable2 and logs the outcome. A failure is
        /// wrapped in SmrScanException with a resource key, which ends Scan through its general
        /// handler; cancellation passes through unchanged.
        /// </summary>
        void TestRepDb(Db db)
        {
            ResetProgress(ProgressModeType.Indeterminate, "TestingRepConnection_LT", 1);
            try
            {
                UpdateIsRepDbAvailable2(null);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SmrScanException("ErrorWhileTestingRepDbStatus_LT", ex);
            }

            if (IsRepDbAvailable)
            {
                Log(db, "Reputation database is available");
            }
            else
            {
                Log(db, "Reputation database is unavailable");
            }
            
            CheckForCancel();
        }

        /// <summary>
        /// Begin an SMR scan simulation.
        /// </summary>
        bool RunSmr(Db db)
        {
            // Returns false without doing anything when settings are missing or the load-point
            // pass is done. Scan ignores the return value and checks RebootRequired instead.
            if (ThreatScanSettings.Current==null ||
                ThreatScanSettings.Current.ScanLPCompleted)
            {
                return false;
            }

            Log(db, "Creating SMR instance");
            ResetProgress(ProgressModeType.Indeterminate, "CheckingUpdatedDefs_LT", 1);
            
            SmrConfiguration smrConfig;

            try
            {
                // This configuration is built only for the log line below; CreateSmr builds its
                // own from the same settings.
                smrConfig = ThreatScanSettings.Current.ToSmrConfiguration(App.Current.MachineId);
                Log(db, "Rootkit detection mode: " + smrConfig.RootkitDetectionMode);

                // A reboot request stops here: the flag is set for Scan, and the engine is neither
                // updated nor started.
                if (CreateSmr(App.Current.MachineId))
                {
                    RebootRequired = true;
                    Log(db, "Reboot required for rootkit scan");
                    return false;
                }

                Smr.CheckForUpdates();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The EnableSmrWpp database variable, which defaults to true, decides whether the
                // failure dialog offers to send trace logs. After HandleSmrFailure returns, the
                // scan continues without the engine.
                bool wpp = DbVar.Get(db, "EnableSmrWpp", true);
                HandleSmrFailure("SmrUnavailableSendWpp_LT", ex, wpp);
                return false;
            }

            CheckForCancel();
            // Progress switches to an indeterminate 300-unit bar while the engine searches in the
            // background.
            ResetProgress(ProgressModeType.Indeterminate, "ScanningCommonLoadPoints_LT", 300);

            Log(db, "Finding suspicious programs");
            try
            {
                FindSuspiciousProgramsInBackground();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Log, db);
                // Failing to start the search is fatal: the wrapped SmrScanException reaches
                // Scan's general handler and ends the scan.
                throw new SmrScanException("SmrScanFailed_LT", ex);
            }
            
            CheckForCancel();

            return true;
        }

        void CollectServices(Db db, FileIdList fileids)
        {
            // Collects all services into the database first, then turns each stored service's file
            // into an Item; kernel drivers become Rootkit items and everything else becomes a
            // Service item.
            Log(db, "Collecting services");
            new ScServicesAll(_Bw).DirectCmd(new ObjectName());
            CheckForCancel();

            foreach (Service svc in Service.LookupList(db))
            {
                ProgramType type = (svc.ServiceTypeBasic == ServiceTbl.ServiceTypeBasic.KernelDriver) ? 
                    ProgramType.Rootkit : ProgramType.Service; 
                fileids.Add(new Item(svc.FileId, type));
            }

            CheckForCancel();
        }

        void CollectProcesses(Db db, FileIdList fileids)
        {
            // Processes and their loaded modules are collected into the database, then both are
            // added as Process items.
            Log(db, "Collecting processes");
            new ScProcessAll() { BackgroundWorker = this._Bw }.DirectCmd(new ObjectName());
            CheckForCancel();

            foreach (Process proc in Process.LookupList(db))
            {
                fileids.Add(new Item(proc.FileId, ProgramType.Process));
            }
            CheckForCancel();

            // these are actually DLLs but the procexp API does not distinguish them from EXEs
            foreach (ProcessModule mod in ProcessModule.LookupList(db))
            {
                fileids.Add(new Item(mod.FileId, ProgramType.Process));
            }
            CheckForCancel();
        }

        void CollectRegValues(Db db, LpaData lpa)
        {
            // Service ImagePath values are read only when system files are selected: from the
            // default view and, on 64-bit Windows, also from the 64-bit view. LpaRegistry.Collect
            // then receives the SMR message list together with lpa.
            Log(db, "Collecting registry values");
            ResetProgress(ProgressModeType.Indeterminate, "CollectingRegValues_LT", 10000);

            RegistryCollector collector = new RegistryCollector(db)
            {
                ProgressController = this._Progress,
                DisplayProgress = RegistryCollector.ProgressType.SilentNoBars,
            };

            // Collect Service->ImagePath; this tells us which executable is associated
            // with each service. SMR doesn't return this information, so we hack it here manually.
            if (ThreatScanSettings.Current.ScanSystemFiles == ThreatScanSettings.State.Selected)
            {
                CollectServiceRegValues(db, collector, lpa, SystemView.Scanned);
                CheckForCancel();

                if (App.Current.Architecture == SdOs.OsArchitecture.x64)
                {
                    CollectServiceRegValues(db, collector, lpa, SystemView.Scanned64);
                    CheckForCancel();
                }
            }

            new LpaRegistry().Collect(_SmrMessageList, lpa);

            CheckForCancel();
        }

        /// <summary>
        /// Gathers the ImagePath value under each service subkey, then pairs each value with its
        /// parent key and adds it to lpa as a service. If gathering fails, the error is logged and
        /// the method returns; a bad single entry is logged and skipped.
        /// </summary>
        void CollectServiceRegValues(Db db, RegistryCollector collector, LpaData lpa, SystemView view)
        {
            List<long> ImagePathList;
            try
            {
                collector.CollectValueForSubkeys(@"HKLM\System\CurrentControlSet\Services", "ImagePath", view, out ImagePathList);
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Log, db);
                CheckForCancel();
                return;
            }
            
            foreach (long uid in ImagePathList)
            {
                try
                {
                    StRegValue ent = StRegValue.Lookup(db, uid);
                    if (ent != null && ent.Value != null)
                    {
                        // The name passed to AddService is the Name of the key that holds the
                        // ImagePath value, paired with the value's text.
                        StRegKey key = StRegKey.Lookup(db, ent.ParentUID);
                        if (key != null)
                        {
                            lpa.AddService(key.Name, ent.Value);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Log(db, "Error parsing service from registry value ID " + uid + ": " + ex.Message);
                }

                CheckForCancel();
            }
        }

        void CollectAdditionalFiles(Db db, FileIdList fileids)
        {
            // When the WinFolder record is missing, all Windows, system and program folders are
            // skipped, but custom items are still collected.
            ResetProgress(ProgressModeType.Indeterminate, "CollectingDirectoryFiles_LT", 1000);

            WinFolder wf;
            if (WinFolder.TryLookup(db, out wf))
            {
                if (ThreatScanSettings.Current.ScanSystemFiles == ThreatScanSettings.State.Selected)
                {
                    // The Windows, System, drivers and spool folders are read one level deep. The
                    // desktop, startup, temp and program-file folders below pass recurse as true
                    // and are read as whole trees.
                    CollectDir(db, wf.Windows, fileids);
                    CollectDir(db, wf.System, fileids);
                    // The null-or-empty check comes before Path.Combine, which throws on null and,
                    // given an empty first part, returns the relative path "drivers".
                    if (!String.IsNullOrEmpty(wf.System))
                    {
                        CollectDir(db, Path.Combine(wf.System, "drivers"), fileids);
                        CollectDir(db, Path.Combine(wf.System, @"spool\PRINTERS"), fileids);
                    }
                    if (App.Current.Architecture == SdOs.OsArchitecture.x64)
                    {
                        CollectDir(db, wf.SystemX86, fileids);
                        if (!String.IsNullOrEmpty(wf.SystemX86))
                        {
                            CollectDir(db, Path.Combine(wf.SystemX86, "drivers"), fileids);
                        }
                    }
                    CollectDir(db, wf.Desktop, fileids, true);
                    CollectDir(db, wf.DesktopCommon, fileids, true);
                    CollectDir(db, wf.Startup, fileids, true);
                    CollectDir(db, wf.StartupCommon, fileids, true);
                    // Recycle bins are read on the system drive only.
                    CollectRecycler(db, wf.SystemDrive, fileids);
                    CollectDir(db, OsProperties.Current.UserTempPath, fileids, true);
                }

                if (ThreatScanSettings.Current.ScanProgramFiles == ThreatScanSettings.State.Selected)
                {
                    CollectDir(db, wf.ProgramFiles, fileids, true);
                    if (App.Current.Architecture == SdOs.OsArchitecture.x64)
                    {
                        CollectDir(db, wf.ProgramFilesX86, fileids, true);
                    }
                }

            }

            if (ThreatScanSettings.Current.ScanCustomFiles)
            {
                CollectCustomItems(db, fileids);
            }
        }

        void CollectCustomItems(Db db, FileIdList fileids)
        {
            // Adds each not-yet-scanned custom path to one executable-only collection, runs it
            // under a unique name, and turns every found UID into a ColItem. A path containing "%"
            // gets two extra entries, expanded by environment variables and by Windows folders, so
            // "%windir%\x.exe" is tried three ways and may yield the same UID more than once.
            Log(db, "Finding custom-specified files");
            if (ThreatScanSettings.Current.CustomFiles == null)
            {
                return;
            }

            ScFiles col = new ScFiles
            {
                BackgroundWorker = this._Bw,
                CollectExecutableOnly = true
            };

            foreach (ThreatScanSettings.CustomItem item in ThreatScanSettings.Current.CustomFiles)
            {
                if (!item.Scanned)
                {
                    try
                    {
                        string s = item.WildcardedPath;
                        col.Items.Add(new ScFile()
                        {
                            ExpandBy = ExpandBy.Subdirs | ExpandBy.Files,
                            SystemView = SystemView.Scanned,
                            Path = item.WildcardedPath,
                        });

                        if (item.WildcardedPath.Contains("%"))
                        {
                            col.Items.Add(new ScFile()
                            {
                                ExpandBy = ExpandBy.Environment,
                                SystemView = SystemView.Scanned,
                                Path = item.WildcardedPath,
                            });
                            col.Items.Add(new ScFile()
                            {
                                ExpandBy = ExpandBy.WinFolders,
                                SystemView = SystemView.Scanned,
                                Path = item.WildcardedPath,
                            });
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Log(db, "Error collecting custom item " + item.NativePath + ": " + ex.Message);
                    }
                }
            }

            // prepare to collect files from drag&drop/pasted
            try
            {
                // The collection name is "ThreatScan." plus the next SmrSerial number, for example
                // "ThreatScan.5". Errors other than cancellation are ignored, and the per-item
                // results are still read.
                col.DirectCmd(new ObjectName(), string.Concat("ThreatScan.", SerialNum()));
            }
            catch(OperationCanceledException)
            {
                throw;
            }
            catch { } 

            foreach (ScFile file in col.Items)
            {
                // An entry that matched nothing is only logged.
                if (file.ItemUIDs.Count == 0)
                {
                    Log(db, "Found no files for custom path: " + file.Path);
                }
                else
                {
                    foreach (long uid in file.ItemUIDs)
                    {
                        fileids.Add(new Item(uid, ProgramType.ColItem));
                    }
                }
            }
        }

        internal static int SerialNum()
        {
            // Reads SmrSerial (0 when missing or unreadable), adds one, stores the result and
            // returns it, with each step on its own connection. Example: a stored 4 returns 5 and
            // stores 5. A failed write is ignored, so the next call may hand out the same number.
            int num = 0;
            try
            {
                using (var db = App.Current.Sdb.OpenDb())
                {
                    num = DbVar.Get(db, "SmrSerial", 0);
                }
            }
            catch { num = 0; }
            num++;
            try
            {
                using (var db = App.Current.Sdb.OpenDb())
                {
                    DbVar.Set(db, "SmrSerial", num);
                }
            }
            catch { }
            return num;
        }

        void CollectRecycler(Db db, string drivepath, FileIdList fileids)
        {
            // An empty drive path does nothing. Otherwise a trailing backslash is added, so "C:"
            // becomes "C:\", and the folders found under RECYCLED, Recycler and $Recycle.Bin on
            // that drive are each read one level deep.
            if (string.IsNullOrEmpty(drivepath))
                return;
            if (!drivepath.EndsWith(@"\"))
                drivepath += @"\";
            List<string> dirs;
            dirs = new ChkRecycler().CollectDirs(Path.Combine(drivepath, @"RECYCLED"));
            dirs.AddRange(new ChkRecycler().CollectDirs(Path.Combine(drivepath, @"Recycler")));
            dirs.AddRange(new ChkRecycler().CollectDirs(Path.Combine(drivepath, @"$Recycle.Bin")));
            foreach (string path in dirs)
            {
                CollectDir(db, path, fileids);
            }
        }

        void CollectDir(Db db, string native_path, FileIdList fileids, bool recurse = false)
        {
            // Empty paths are skipped without logging. Each folder runs in its own transaction,
            // closed in the finally, and errors other than cancellation are logged so one
            // unreadable folder does not stop the rest. Only executables are collected.
            if (!String.IsNullOrEmpty(native_path))
            {
                Log(db, "Finding files in directory: " + native_path);

                FileInfoCollector collector = new FileInfoCollector(db)
                {
                    ProgressController = this._Progress,
                    DisplayProgress = true,
                    CollectOnlyExecutables = true,
                    BackgroundWorker = _Bw
                };

                Sql.TransactionBegin(db);
                try
                {
                    try
                    {
                        ScanDirectory(db, collector, native_path, fileids, recurse);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Log(db, "Error scanning directory " + native_path + ": " + ex.Message);
                    }
                }
                finally
                {
                    Sql.TransactionEnd(db);
                }
            }
        }

        void ScanDirectory(Db db, FileInfoCollector collector, string native_path,
            FileIdList fileids, bool recurse)
        {
            // Recursive mode collects the whole tree, otherwise only files directly in the folder;
            // every returned UID becomes a ColItem.
            List<long> result = new List<long>();
            if (recurse)
            {
                collector.CollectDirectoryTree(native_path, SystemView.Scanned, result);
            }
            else
            {
                collector.CollectAllFilesInDirectory(native_path, SystemView.Scanned, result);
            }

            CheckForCancel();

            foreach (long uid in result)
            {
                fileids.Add(new Item(uid, ProgramType.ColItem));
            }

            CheckForCancel();
        }

        void CollectFileHashes(Db db, FileIdList files, SmrProgramList programs, LpaData lpa)
        {
            // SMR programs with a collected file go to dict, and the rest go to lpa and
            // SmrNonFileProgramMap. A collected item whose UID matches an SMR file, or an earlier
            // item, is dropped, so SMR data takes precedence over directly collected files.
            Log(db, "Finding files indicated by SMR engine");
            FileInfoCollector collector = new FileInfoCollector(db)
            {
                BackgroundWorker = this._Bw,
                DisplayProgress = true,
                ProgressController = this._Progress,
            };
            
            List<SmrProgram> programs_without_files = new List<SmrProgram>();
            Dictionary<long, SmrProgram> dict = CreateProgramMap(db, programs, collector, programs_without_files);
            lpa.AddPrograms(programs_without_files);

            // Example: fileids [5 Service, 7 Process, 5 Process] with dict holding 7 leaves
            // uniqueFiles as [5 Service].
            FileIdList uniqueFiles = new FileIdList();
            Set<long> uniqueFilesSet = new Set<long>();
            foreach (KeyValuePair<long, SmrProgram> pair in dict)
            {
                uniqueFilesSet.Add(pair.Key);
                SmrProgramMap[pair.Key] = pair.Value;
            }

            foreach (Item item in files)
            {
                if (!uniqueFilesSet.Contains(item.UID))
                {
                    uniqueFilesSet.Add(item.UID);
                    uniqueFiles.Add(item);
                }
            }

            foreach (SmrProgram prog in programs_without_files)
            {
                if (prog.Target != null)
                {
                    SmrNonFileProgramMap[new SMRDictKey(prog.Type, prog.Target)] = prog;
                }
            }

            CheckForCancel();

            int total = dict.Count + uniqueFiles.Count;
            ResetProgress(ProgressModeType.Determinate, "CollectingDirectoryFileHashes_LT",
                total);
            Log(db, "Collecting file signatures and hashes");
            // Hashing of the collected files runs on four worker threads, and everything below
            // runs inside one transaction closed in the finally.
            SymThreadPool pool = new SymThreadPool(4);
            Sql.TransactionBegin(db);
            try
            {
                foreach (Item item in uniqueFiles)
                {
                    CollectFileHash(db, item, collector, lpa, pool);
                    CheckForCancel();
                }

                // Waits in 500 ms slices so cancellation is checked while the jobs run.
                while (!pool.Wait(500))
                {
                    CheckForCancel();
                }
                
                // The database updates for the hashed files happen here on the calling thread,
                // after the wait loop ends, using the values the jobs stored in each Item.
                foreach (Item item in uniqueFiles)
                {
                    collector.UpdateCollectFile(item.UID, item.MD5, item.SHA256, item.sigStatus);
                    CheckForCancel();
                }

                // SMR programs are handled one by one on this thread, with their hashes taken from
                // the engine instead of the pool.
                foreach (KeyValuePair<long, SmrProgram> pair in dict)
                {
                    CollectFileHash(db, pair.Key, pair.Value, collector, lpa, uniqueFiles);
                    CheckForCancel();
                }
            }
            catch (OperationCanceledException)
            {
                // The pool is cancelled and waited on with no time limit before the cancellation
                // is rethrown.
                pool.Cancel();
                pool.Wait(Timeout.Infinite);
                throw;
            }
            finally
            {
                Sql.TransactionEnd(db);
            }
        }

        void CollectFileHash(Db db, Item file, FileInfoCollector collector, LpaData lpa,
            SymThreadPool pool)
        {
            // Copies the stored path, hashes and signature status into the item. Only files marked
            // as existing get a hash job and are added to lpa; the others keep their stored values
            // and are left out of lpa. Errors are logged per file.
            try
            {
                IFileInfo info = FileInfo.Lookup(db, file.UID);
                if (info != null)
                {
                    file.NativePath = info.NativePath;
                    file.MD5 = info.MD5;
                    file.SHA256 = info.SHA256;
                    file.sigStatus = info.SigStatus;

                    if (info.Exists)
                    {
                        try
                        {
                            pool.Begin(p =>
                            {
                                // The job writes into the same Item object that is handed to
                                // lpa.AddFile just below, so those fields change after AddFile
                                // returns.
                                collector.CollectSigAndHash(info, true, false);
                                file.sigStatus = info.SigStatus;
                                file.MD5 = info.MD5;
                                file.SHA256 = info.SHA256;
                                IncrementProgress(info.NativePath);
                            });
                            lpa.AddFile(file);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            Log(db, "Error collecting hashes for file " + info.NativePath + ": " + ex.Message);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log(db, "Error collecting hashes for file with UID " + file.UID + ": " + ex.Message);
            }
        }

        void CollectFileHash(Db db, long file_uid, SmrProgram program, FileInfoCollector collector,
            LpaData lpa, FileIdList list)
        {
            // Only programs that expose a file target are handled; others are skipped silently.
            // Programs added by SMR are marked NotChecked, the rest are verified on disk, and a
            // verification exception becomes VerifyFailed.
            try
            {
                SmrFileTarget sft = program.AsFileTarget();
                if (sft != null)
                {
                    IncrementProgress(program.Target);
                    SigStatusType status = SigStatusType.Unknown;
                    try
                    {
                        if (program.Reason == SmrReason.AddedBySmr)
                        {
                            status = SigStatusType.NotChecked;
                        }
                        else
                        {
                            status = VerifySig.CheckFile(program.Target);
                        }
                    }
                    catch
                    {
                        status = SigStatusType.VerifyFailed;
                    }

                    // Hashes come from the engine and are empty when it cannot supply them; the
                    // database record is updated before the Item goes to lpa.
                    string md5 = ConvertHash(db, HashAlgorithm.MD5, sft);
                    string sha = ConvertHash(db, HashAlgorithm.SHA256, sft);
                    collector.UpdateCollectFile(file_uid, md5, sha, status);
                    Item item = new Item(file_uid, program.Type)
                    {
                        NativePath = program.Target,
                        MD5 = md5,
                        SHA256 = sha,
                        sigStatus = status,
                        Program = program                      
                    };
                    try
                    {
                        SmrFileTarget smrFileTarget = program.AsFileTarget();
                        if (smrFileTarget != null)
                        {
                            // A failure while reading reputation leaves ReputationResponse null.
                            item.ReputationResponse = smrFileTarget.GetReputationInformation();
                        }
                    }
                    catch { }

                    //file_uids must be added in order for the CheckReputation to include shared rep checks.
                    lpa.AddFile(item);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log(db, "Error collecting hashes for file " + program.Target + ": " + ex.Message);
            }
        }

        Dictionary<long, SmrProgram> CreateProgramMap(Db db, SmrProgramList programs,
            FileInfoCollector collector, List<SmrProgram> programs_without_files)
        {
            // Returns an empty map when programs is null. Inside one transaction each program is
            // checked: TmpPath entries and DLL .lnk entries are dropped entirely, programs whose
            // file target or file record cannot be obtained go to programs_without_files, and the
            // rest map file UID to program, with a later program replacing an earlier one on the
            // same UID.
            Dictionary<long, SmrProgram> dict = new Dictionary<long, SmrProgram>();
            if (programs != null)
            {                
                Sql.TransactionBegin(db);
                try
                {
                    foreach (SmrProgram program in programs)
                    {
                        CheckForCancel();
                        IncrementProgress(program.Target);
                        try
                        {
                            if (IsOkay(program))
                            {
                                SmrFileTarget sft = null;
                                try
                                {
                                    sft = program.AsFileTarget();
                                }
                                catch { }

                                if (sft!=null)
                                {
                                    string name = Path.GetFileName(program.Target);
                                    // A UID of 0 means no file record was created for the target.
                                    long uid = collector.CollectFileInfo(program.Target, out _);
                                    if (uid != 0)
                                    {
                                        dict[uid] = program;
                                    }
                                    else
                                    {
                                        programs_without_files.Add(program);
                                    }
                                }
                                else
                                {
                                    programs_without_files.Add(program);
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            Sql.TransactionEnd(db);
                            throw;
                        }
                        catch (Exception ex)
                        {
                            Log(db, "Error enumerating SMR file " + program.Target + ": " + ex.Message);
                        }
                    }
                }
                finally
                {
                    Sql.TransactionEnd(db);
                }
            }
            return dict;
        }

        bool IsOkay(SmrProgram program)
        {
            // A program rejected here appears in neither the map nor the no-file list. Example: a
            // DLL whose target is "x.lnk" is rejected, while a File program with that same target
            // is kept.
            if (program.Type == ProgramType.TmpPath)
                return false;
            if (program.Type == ProgramType.DLL && program.Target.EndsWith(".lnk"))
                return false;
            return true;
        }

        static string ConvertHash(Db db, HashAlgorithm hashAlgo, SmrFileTarget file)
        {
            // Hex-encodes the engine's hash: for bytes 0x0A and 0xFF, BitConverter gives "0A-FF",
            // and removing the dashes yields "0AFF". Any failure, including a null array, is
            // logged and returns an empty string.
            try
            {
                byte[] arr = file.GetFileHash(hashAlgo);
                return BitConverter.ToString(arr).Replace("-", "");
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Log, db);
            }

            return String.Empty;
        }
        
        public static void BeginSmrWpp(string op)
        {
            // Starts the trace logger only when none is active and the EnableSmrWpp command-line
            // option is present; a failure while checking or enabling leaves the logger null.
            if (_smrlogger == null)
            {
                try
                {
                    if (App.Current.CmdLine.IsCmdLineOption(CmdLineOption.EnableSmrWpp))
                    {
                        _smrlogger = new SmrWppLogger(op);
                        _smrlogger.Enable();
                    }
                }
                catch 
                {
                    _smrlogger = null;
                }
            }
        }

        public static void EndSmrWpp()
        {
            // Disables and collects the logger if one exists, ignoring errors, and always clears
            // the field so a later BeginSmrWpp can start a new one.
            try
            {
                if (_smrlogger != null)
                {
                    _smrlogger.Disable();
                    _smrlogger.Collect(true);
                }
            }
            catch { }
            _smrlogger = null;
        }

        private static Item ToThreatScanItem(SmrLpFile lpitem, Dictionary<long, IFileInfo> files)
        {
            // Rebuilds an Item from a saved load-point row: path, score and status come from the
            // row, the status source is reset to None, and the signature defaults to Unknown. When
            // the row has a non-zero FileId found in the map, signature and hashes come from that
            // file record; otherwise they stay unset.
            Item item = new Item(lpitem.FileId, ProgramType.ColItem);
            item.NativePath = lpitem.FileName;
            item.Program = null;
            item.LPScore = lpitem.Score;
            item.LPStatus = lpitem.Status;
            item.LPStatusSource = SmrLpFileTbl.StatusSourceType.None;
            item.sigStatus = SigStatusType.Unknown;

            if (lpitem.FileId != 0)
            {
                IFileInfo info = null;
                string nativePath = item.NativePath;
                if (files.TryGetValue(lpitem.FileId, out info))
                {
                    item.NativePath = nativePath;
                    item.sigStatus = info.SigStatus;
                    item.MD5 = info.MD5;
                    item.SHA256 = info.SHA256;
                }
            }

            return item;
        }

        public static bool CompleteReport(BackgroundWorker bw)
        {
            // Finishes a stored report without rescanning. It reads every saved load-point file
            // and its referenced file records, rebuilds Items, fetches reputation through the
            // proxy, then rewrites the test table and reputation rows in one transaction. Returns
            // true on commit; any error in the database phase rolls back and returns false, while
            // a reputation failure is not caught here.
            List<SmrLpFile> files = new List<SmrLpFile>();
            Dictionary<long, IFileInfo> fileid_to_file = new Dictionary<long, IFileInfo>();
            using (Db db = App.Current.Sdb.OpenDb())
            {
                files = new List<SmrLpFile>(SmrLpFile.LookupList(db));
                foreach (IFileInfo file in FileInfo.LookupReferenced(db, SmrLpFileTbl.FileIdFK))
                {
                    fileid_to_file[file.UID] = file;
                }
            }

            List<Item> items = files.ConvertAll((item) => ToThreatScanItem(item, fileid_to_file));
            SmrLpRep lprep = new SmrLpRep();
            lprep.BackgroundWorker = bw;
            lprep.Collect(ThreatScanSettings.Current.Proxy.GetProxyConfig(), items);

            // Set once reputation collection returns without throwing, and saved with the settings
            // below.
            ThreatScanSettings.Current.WasRepDbAvailable = true;

            using (Db db = App.Current.Sdb.OpenDb())
            {
                Sql.TransactionBegin(db);
                try
                {
                    ThreatScanSettings.Write(db);

                    // Save test results in DB
                    Dictionary<long, int> scoreMap = new Dictionary<long, int>();
                    Sql<SmrLpTestTbl> sql = new Sql<SmrLpTestTbl>(db);
                    // All previous test rows are deleted before the new results are written, so
                    // the table holds only this run's tests.
                    sql.Delete();
                    foreach (Tables.SmrLpTest test in new SmrLpTest().Test(items))
                    {
                        test.Write(db);
                        // Scores are summed per file: the first test sets the value and later
                        // non-zero scores are added. Example: scores 0, 3 and 2 for file 9 give 0,
                        // then 3, then 5.
                        if(scoreMap.ContainsKey(test.FileId))
                        {
                            if(test.Score!=0)
                            {
                                scoreMap[test.FileId] += test.Score;
                            }
                        }
                        else
                        {
                            scoreMap[test.FileId] = test.Score;
                        }
                    }


                    foreach (Item item in items)
                    {
                        // Save reputation results in DB
                        if (item.ReputationResponse != null)
                        {
                            // Only items with a reputation response get a reputation row and an
                            // updated load-point row; the others keep their stored row unchanged.
                            SmrReputation rep = item.ReputationResponse;
                            SmrRep srep = new SmrRep(item.UID, SmrFileRep.Reputation(rep.Reputation, rep.FirstSeen),
                                 rep.FirstSeen, SmrFileRep.Prevelance(rep.PrevalenceBand));

                            long uidrep = srep.Write(db);
                            int scoreval = 0; 
                            // Items with UID 0, or with no test result, get a score of 0.
                            if(item.UID == 0 || !scoreMap.TryGetValue(item.UID, out scoreval) )
                            {
                                scoreval = 0;
                            }
                            
                            SmrLpFile.Update(db, item.UID, uidrep, scoreval, item.LPStatus, item.LPStatusSource);
                        }
                    }

                    Sql.TransactionEnd(db);

                    return true;
                }
                catch 
                {
                    Sql.TransactionRollBack(db);
                }
            }
            return false;
        }
    }
}
