/*
 * Runs a load-point analysis scan: it finds programs that start automatically and records their
 * files, hashes, signatures and side effects. It also collects services, processes, system and
 * user-chosen directories and drive autorun files, then writes grid and text views over the
 * resulting tables. Scan drives everything in a fixed order. Optional steps are switched by the
 * LpSettings flags, with CheckForCancel between steps and _Bw.CancellationPending checks inside
 * several of them. Each step opens its own database connection, several wrap their writes in a
 * transaction, and per-item exceptions are reported so one bad file or key does not stop the rest.
 * Later steps read what earlier ones wrote, such as service rows matched to side-effect rows and
 * the views built over SmrLpFileTbl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Framework.Views;
using Alvovio.Diag.Os;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;

using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.DC.OS.Files.Win;
using Process = Alvovio.Diag.Tables.Process;
using Service = Alvovio.Diag.Tables.Service;

namespace Alvovio.Diag.Smr
{
    /// <summary>
    /// Load-point scan built on SmrScan; the scan type passed to the base constructor also tags the
    /// PingStart sent when Scan begins.
    /// </summary>
    public class SmrScanLP : SmrScan
    {
        /// <summary>
        /// Holds the switches that decide which optional parts of Scan run; Scan reads it on every
        /// run, so replacing it before a scan changes the steps taken.
        /// </summary>
        LpSettings _LpSettings;

        /// <summary>
        /// Setter replaces the whole settings object without a null check; Scan dereferences it, so
        /// a null value makes the scan fail.
        /// </summary>
        public LpSettings Settings
        {
            get { return _LpSettings; }

            set { _LpSettings = value; }
        }

        /// <summary>
        /// Starts with default settings and forces the load-point search on; every other flag keeps
        /// whatever LpSettings sets by default.
        /// </summary>
        public SmrScanLP()
            : base(SmrType.Lpa)
        {
            _LpSettings = new LpSettings();

            _LpSettings.ScanLP.IsSelected = true;
        }

        /// <summary>
        /// Runs the scan steps in order, calling CheckForCancel between them so a cancellation
        /// takes effect at the next step boundary.
        /// </summary>
        protected override void Scan()
        {
            new PingStart(SmrType.Lpa, NewScanGuid());

            ObjectName source = new ObjectName();

            Log(source, SdCmdLogTbl.EntryType.StartNewSection, "Starting LPA Scan.");

            // Cancellation is logged and rethrown so the caller sees it, which skips the final
            // completion log. Any other exception is reported and logged as a failure, then
            // swallowed, so execution still reaches the completion log.
            try
            {
                // Refreshes the repository availability flag at the start; it is refreshed again
                // before the repository steps, and the later status uses that flag.
                UpdateIsRepDbAvailable();

                CheckForCancel();

                // The load-point search writes the SmrLpFile and side-effect rows that the
                // service, reputation and test steps and the views rely on, so it comes first.
                if (_LpSettings.ScanLP.IsSelected)
                {
                    Log(source, SdCmdLogTbl.EntryType.StartNewSection, "LPA scan: function ScanLP()");

                    ScanLP(source);

                    CheckForCancel();
                }

                if (_LpSettings.ScanProgramFiles.IsSelected)
                {
                    Log(source, SdCmdLogTbl.EntryType.StartNewSection, "LPA scan: function ScanProgramFilesDir()");
                    ScanProgramFilesDir();

                    CheckForCancel();
                }

                if (_LpSettings.ScanAdditional.IsSelected)
                {
                    Log(source, SdCmdLogTbl.EntryType.StartNewSection, "LPA scan: function ScanSpecified()");
                    ScanSpecified();

                    CheckForCancel();
                }

                // Drive autorun collection and the registry collection run on every scan
                // regardless of the settings flags.
                Log(source, SdCmdLogTbl.EntryType.StartNewSection, "LPA scan: function CollectAutoRuns()");
                CollectAutoRuns();

                CheckForCancel();

                Log(source, SdCmdLogTbl.EntryType.StartNewSection, "LPA scan: function LpaRegistry().Collect()");
                new LpaRegistry().Collect(_SmrMessageList, null);

                CheckForCancel();

                // Script enabling must come before ScriptEngine.Current.Start, because the engine
                // can only run the scans that are already switched on in the database.
                EnableScripts();

                Log(source, SdCmdLogTbl.EntryType.StartNewSection, "LPA scan: Running EP data collection");

                ScriptEngine.Current.Start(false);

                CheckForCancel();

                // Repository collection and the load-point tests run only when the repository
                // database is reachable right now. When it is not, those tables stay empty and the
                // scan is saved as partial.
                if (UpdateIsRepDbAvailable())
                {
                    CheckForCancel();

                    Log(source, SdCmdLogTbl.EntryType.StartNewSection, "LPA scan: function SmrLpRep().Collect()");
                    new SmrLpRep().Collect(SmrSetting.Proxy.GetProxyConfig());

                    CheckForCancel();

                    Log(source, SdCmdLogTbl.EntryType.StartNewSection, "LPA scan: function SmrLpTest().Test()");
                    new SmrLpTest().Test();

                    CheckForCancel();
                }

                // When IsRepDbAvailable is true, the saved status is Completed with the repository
                // Checked. When it is false, the status is Partial with NotChecked.
                LpaStatus.StatusType status = IsRepDbAvailable ? LpaStatus.StatusType.Completed : LpaStatus.StatusType.Partial;
                RepOnlineStatus repStatus = (status == LpaStatus.StatusType.Completed) ? RepOnlineStatus.Checked : RepOnlineStatus.NotChecked;

                Log(source, SdCmdLogTbl.EntryType.StartNewSection, "LPA scan: function LpaStatus().Save()");
                new LpaStatus().Save(status, repStatus);

                // The views are written after all data steps so they point at tables that are
                // already filled.
                AddLpaViewerViews();

                CheckForCancel();
            }

            catch (System.OperationCanceledException)
            {
                Log(source, SdCmdLogTbl.EntryType.Error, "LPA scan canceled");

                throw;
            }

            catch (Exception ex)
            {
                Log(ex);

                Log(source, SdCmdLogTbl.EntryType.Failure, "LPA was not completed successfully.");
            }

            Log(source, SdCmdLogTbl.EntryType.Error, "LPA scan is complete.");
        }

        /// <summary>
        /// Switches on the load-point diagnostic scans for each listed product that is installed,
        /// but only when product scanning is selected. After that it enables the autorun script,
        /// whatever the product flag says.
        /// </summary>
        private void EnableScripts()
        {
            using (Db db = Help.Globals.UserSdb.Current.OpenDb())
            {
                // The five checks are independent, so several products can have their scans
                // enabled in one run; products that are not installed are skipped silently.
                if (_LpSettings.ScanProduct.IsSelected)
                {
                    //BLPs
                    if (SdProd.IsInstalled(db, SdProd.ProductShortName.SmallSmallWindowsBusinessLP.ToString()))
                    {
                        SdProdScan.EnableProductScans(db, ProdScan.CategoryType.LoadptDiag, SdProd.ProductShortName.SmallSmallWindowsBusinessLP.ToString());
                    }

                    if (SdProd.IsInstalled(db, SdProd.ProductShortName.WindowsSmallBusinessBLP.ToString()))
                    {
                        SdProdScan.EnableProductScans(db, ProdScan.CategoryType.LoadptDiag, SdProd.ProductShortName.WindowsSmallBusinessBLP.ToString());
                    }
                    if (SdProd.IsInstalled(db, SdProd.ProductShortName.BusinessLetterPerfect.ToString()))
                    {
                        SdProdScan.EnableProductScans(db, ProdScan.CategoryType.LoadptDiag, SdProd.ProductShortName.BusinessLetterPerfect.ToString());
                    }
                    if (SdProd.IsInstalled(db, SdProd.ProductShortName.WindowsSmallBusinessEPProLP.ToString()))
                    {
                        SdProdScan.EnableProductScans(db, ProdScan.CategoryType.LoadptDiag, SdProd.ProductShortName.WindowsSmallBusinessEPProLP.ToString());
                    }
                    if (SdProd.IsInstalled(db, SdProd.ProductShortName.WindowsSmallBusinessStarterLP.ToString()))
                    {
                        SdProdScan.EnableProductScans(db, ProdScan.CategoryType.LoadptDiag, SdProd.ProductShortName.WindowsSmallBusinessStarterLP.ToString());
                    }
                }

                //EP 12
                ScriptFile ef12Script = new ScriptFile(
                "EPClient.dll",
                "Alvovio.Diag.Products.Scripts.AutoRunBP.xaml",
                0,
                String.Empty,
                1,
                true);
                // Enables the autorun script under the first product name in the autorun category;
                // this happens even when that product is not installed.
                ef12Script.Enable(db, SdProd.ProductShortName.SmallSmallWindowsBusinessLP.ToString(), ProdScan.CategoryType.AutoRun);
            }
        }

        /// <summary>
        /// Writes one command-log entry in its own short-lived connection, so it can be called from
        /// anywhere in the scan without sharing a transaction.
        /// </summary>
        private void Log(ObjectName objectName, SdCmdLogTbl.EntryType errType, string message)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                new CmdLogEntry(objectName, errType, message).Write(db);
            }
        }

        /// <summary>
        /// Reports an exception through a fresh connection; Scan and the directory helpers use it
        /// to record errors and keep going.
        /// </summary>
        private void Log(Exception ex)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                ex.ReportToAlvovio(db);
            }
        }

        /// <summary>
        /// Finds the load points and then runs the collectors that depend on them. Each collector
        /// is skipped once cancellation is pending, so a cancelled scan stops part-way through this
        /// sequence.
        /// </summary>
        private void ScanLP(ObjectName source)
        {
            // A failure to find load points is reported, not thrown, so the later collectors still
            // run with whatever SmrProgramList holds.
            using (new ErrorSuppressor())
            {
                try
                {
                    SmrProgramList = this.Smr.FindLoadpoints();
                }
                catch (Exception ex)
                {
                    Log(ex);
                }
            }

            if (!_Bw.CancellationPending)
            {
                // Must run before the service key collection, because WriteLPService looks up the
                // side-effect rows written here to link services to files.
                WriteSmrList("FindLP");
            }

            if (!_Bw.CancellationPending)
            {
                CollectServiceRegKey();
            }

            if (!_Bw.CancellationPending)
            {
                CollectServices(source);
            }

            if (!_Bw.CancellationPending)
            {
                CollectProcesses(source);
            }

            if (!_Bw.CancellationPending)
            {
                CollectWinDirs();
            }

            if (!_Bw.CancellationPending)
            {
                new CollectFiles();
            }
        }

        //for LPs
        private void WriteSmrList(string status)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                FileInfoCollector collector = new FileInfoCollector(db);

                Sql.TransactionBegin(db);

                App.Current.ProgressSubItem.Reset(
                    ProgressModeType.NumericProgress,
                    TextIndex.WritingLoadPointFiles_LT,
                    Convert.ToInt32(SmrProgramList.Count));

                foreach (SmrProgram program in SmrProgramList)
                {
                    App.Current.ProgressSubItem.Increment(program.Target, false);

                    // MSConfigStartupCommon entries are passed over entirely and get no file or
                    // side-effect rows.
                    if (program.Type != ProgramType.MSConfigStartupCommon)
                    {
                        try
                        {
                            SmrFileTarget file = program.AsFileTarget();

                            // An empty MD5 means hashing failed (ConvertHash returns an empty
                            // string on error), and such a program is skipped with no file or
                            // side-effect rows.
                            string fileHashMD5 = ConvertHash(HashAlgorithm.MD5, file); ;

                            if (!String.IsNullOrEmpty(fileHashMD5))
                            {
                                string fileName = Path.GetFileName(program.Target);

                                // A file id of 0 means the file info was not collected. Then no
                                // SmrLpFile row or hashes are written, and the side-effect loop
                                // below writes nothing.
                                long fileID = collector.CollectFileInfo(program.Target, SystemView.Native);

                                bool bCollectOk = (fileID != 0);

                                string fileHashSHA256 = null;

                                if (bCollectOk)
                                {
                                    fileHashSHA256 = ConvertHash(HashAlgorithm.SHA256, file);

                                    if (fileID != 0)
                                    {
                                        SigStatusType validSig = VerifySig.CheckFile(program.Target, SystemView.Native);

                                        SmrLpFile row = new SmrLpFile(
                                            fileID,
                                            fileName,
                                            program.Type);

                                        row.Write(db);

                                        // Hashes and signature status are attached to the
                                        // collected file record only after the load-point row is
                                        // written, using the same fileID.
                                        collector.UpdateCollectFile(fileID, fileHashMD5, fileHashSHA256, validSig);
                                    }
                                }

                                // Side effects are keyed by the collected file id, and
                                // WriteLPService later finds them by their registry path text.
                                List<Framework.Win.SMR.SmrSideEffect> sideEffectList = program.GetSideEffects();

                                foreach (Framework.Win.SMR.SmrSideEffect sideEffect in sideEffectList)
                                {
                                    if (fileID != 0)
                                    {
                                        new Tables.SmrSideEffect(
                                            fileID,
                                            sideEffect.Target,
                                            sideEffect.Type.ToString()).Write(db);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.ReportTo(ReportException.To.SymDiag, db);
                        }
                    }
                }

                Sql.TransactionEnd(db);
            }
        }

        //for service registry
        private void CollectServiceRegKey()
        {
            // Collects service ImagePath values from the native registry view and, on 64-bit
            // Windows, from the 32-bit view as well. Both passes share one RegistryCollector and
            // connection.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                var registry = new RegistryCollector(db);

                CollectServiceRegKey(db, registry, SystemView.Native);

                if (App.Current.Architecture == SdOs.OsArchitecture.X64)
                {
                    CollectServiceRegKey(db, registry, SystemView.Bit32);
                }
            }
        }

        /// <summary>
        /// Collects the ImagePath of every service subkey and writes one SmrLpService row per
        /// service name not already recorded.
        /// </summary>
        private void CollectServiceRegKey(Db db, RegistryCollector reg, SystemView view)
        {
            var collector = new FileInfoCollector(db);

            string servicesKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services";

            var stKeyIDListSub = new List<long>();

            //CollectValueForSubkeys: the root key is not collected into database
            long stKeyIDRoot = reg.CollectValueForSubkeys(servicesKey, "ImagePath", view, out stKeyIDListSub);

            // The root key id returned above is resolved to a key object so its subkeys can be
            // walked for progress and ImagePath values.
            StRegKey stRegRoot = StRegKey.Lookup(db, stKeyIDRoot);

            App.Current.ProgressSubItem.Reset(
                ProgressModeType.NumericProgress,
                TextIndex.CollectingServiceRegistryKey_LT,
                Convert.ToInt32(stRegRoot.GetSubkeys(SystemView.Native).Count));

            // The subkey list is fetched once for the progress total and again for the loop, so
            // the two counts come from separate reads.
            foreach (StRegKey stRegKey in stRegRoot.GetSubkeys(SystemView.Native))
            {
                App.Current.ProgressSubItem.Increment(stRegKey.Path.ToString(), false);

                try
                {
                    // A subkey whose ImagePath cannot be read throws here; the error is reported
                    // and the next service is processed.
                    string imagePath = stRegKey.GetValue("ImagePath").Value;

                    WriteLPService(db, stRegKey.Name, imagePath);
                }
                catch (Exception ex)
                {
                    ex.ReportTo(ReportException.To.SymDiag, db);
                }
            }
        }

        /// <summary>
        /// Links a service to a load-point file by finding a side-effect row whose target contains
        /// the service's registry path, then stores the service with that file id.
        /// </summary>
        private void WriteLPService(Db db, string KeyName, string Path)
        {
            try
            {
                // Single quotes are doubled so the name stays inside the SQL string literal, for
                // example O'Svc becomes O''Svc; a null name becomes empty.
                string escapedKeyName = (KeyName ?? String.Empty).Replace("'", "''");

                // Builds a LIKE pattern with % on both sides, so any side-effect target that
                // contains the Services path plus the key name matches it.
                String sqlWhereText = "Target LIKE '%" + @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + escapedKeyName + "%'";

                Tables.SmrSideEffect SmrSideEffectRow = Tables.SmrSideEffect.Lookup(db, new SqlWhere(sqlWhereText));

                // Because the native and 32-bit passes both reach this method on 64-bit systems,
                // this check keeps a single row per key name.
                if (!IfLPServiceExist(db, KeyName))
                {
                    new Tables.SmrLpService(SmrSideEffectRow.SmrFileRowId, KeyName, Path).Write(db);
                }
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.SymDiag, db);
            }
        }

        /// <summary>
        /// Returns true only when a stored service row with this exact key name has a non-empty
        /// KeyName; any exception during the lookup yields false.
        /// </summary>
        internal bool IfLPServiceExist(Db db, string KeyName)
        {
            bool bResult = false;

            try
            {
                SqlWhere SqlWhere = new SqlWhere();

                SqlWhere.And(Tables.SmrLpServiceTbl.KeyName_LTH, SqlWhere.Operator.Equal, KeyName);

                Tables.SmrLpService rowOld = Tables.SmrLpService.Lookup(db, SqlWhere);

                if (!String.IsNullOrEmpty(rowOld.KeyName))
                {
                    bResult = true;
                }
            }
            catch (Exception eTemp)
            {
                eTemp.ToString();

                bResult = false;
            }

            return bResult;
        }

        //for service from LPA GUI
        private void CollectServices(ObjectName source)
        {
            new Alvovio.Diag.Os.ScServicesAll(_Bw).DirectCmd(source);

            using (Db db = App.Current.Sdb.OpenDb())
            {
                var collector = new FileInfoCollector(db);

                Sql.TransactionBegin(db);

                List<Service> serviceList = Service.LookupList(db) as List<Service>;

                App.Current.ProgressSubItem.Reset(
                    ProgressModeType.NumericProgress,
                    TextIndex.CollectingServiceFileHashes_LT,
                    serviceList.Count);

                foreach (Service service in serviceList)
                {
                    // Stops early when cancellation is pending; the transaction is still ended
                    // after the loop.
                    if (_Bw.CancellationPending)
                    {
                        break;
                    }

                    // Kernel services are recorded as drivers; every other service type is
                    // recorded as ServiceOther.
                    ProgramType smrFileType = (service.ServiceTypeBasic == ServiceTbl.ServiceTypeBasic.KernelService) ?
                        ProgramType.ServiceDriver : ProgramType.ServiceOther;

                    CollectFileHashes(collector, db, service.FileId, smrFileType);
                }

                Sql.TransactionEnd(db);
            }
        }

        //for processes
        private void CollectProcesses(ObjectName source)
        {
            new Alvovio.Diag.Os.ScProcessAll().DirectCmd(source);

            using (Db db = App.Current.Sdb.OpenDb())
            {
                var collector = new FileInfoCollector(db);

                Sql.TransactionBegin(db);

                List<Process> list = Process.LookupList(db) as List<Process>;

                App.Current.ProgressSubItem.Reset(
                    ProgressModeType.NumericProgress,
                    TextIndex.CollectingProcessFileHashes_LT,
                    list.Count);

                foreach (Process process in list)
                {
                    CollectFileHashes(collector, db, process.FileId, ProgramType.Process);
                }

                List<ProcessModule> dllList = ProcessModule.LookupList(db) as List<ProcessModule>;

                // Progress restarts for the module pass, so the sub-progress shows two separate
                // counts, processes first and then modules.
                App.Current.ProgressSubItem.Reset(
                    ProgressModeType.NumericProgress,
                    TextIndex.CollectingProcessModuleFileHashes_LT,
                    dllList.Count);

                foreach (ProcessModule module in dllList)
                {
                    CollectFileHashes(collector, db, module.FileId, ProgramType.Process);
                }

                Sql.TransactionEnd(db);
            }
        }

        //for OS files regsitry key LPA GUI
        private void CollectWinDirs()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                WinFolder dirs = WinFolder.Lookup(db);

                // Each CollectWindowDir call catches and logs its own errors, so one unreadable
                // folder does not stop the folders listed after it.
                CollectWindowDir(dirs.Windows, false);
                CollectWindowDir(dirs.System, false);
                CollectWindowDir(Path.Combine(dirs.System, "drivers"), false);
                CollectWindowDir(Path.Combine(dirs.System, "spool\\PRINTERS"), false);
                CollectWindowDir(dirs.Desktop, true);
                CollectWindowDir(dirs.DesktopCommon, true);
                CollectWindowDir(dirs.Startup, true);
                CollectWindowDir(dirs.StartupCommon, true);
                CollectRecycler(dirs.SystemDrive + @"\");

                if (App.Current.Architecture == SdOs.OsArchitecture.X64)
                {
                    CollectWindowDir(dirs.SystemX86, false);
                    CollectWindowDir(Path.Combine(dirs.SystemX86, "drivers"), false);
                }
            }
        }

        //for LPAs Program Files
        private void ScanProgramFilesDir()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                WinFolder dirs = WinFolder.Lookup(db);

                CollectWindowDir(dirs.ProgramFiles, true);

                // The 32-bit Program Files folder is scanned only on 64-bit systems and only if
                // cancellation is not pending after the first folder.
                if (App.Current.Architecture == SdOs.OsArchitecture.X64 && !_Bw.CancellationPending)
                {
                    CollectWindowDir(dirs.ProgramFilesX86, true);
                }
            }
        }

        //for Other File/Folder
        private void ScanSpecified()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                // One collector limited to executables serves every entry in the list and shares
                // this connection.
                FileInfoCollector collector = new FileInfoCollector(db);

                collector.CollectOnlyExecutables = true;
                collector.DisplayProgress = true;

                App.Current.ProgressSubItem.Reset(ProgressModeType.Marquee, TextIndex.CollectingSpecifiedFiles_LT, 100);

                foreach (ScanMore scanMore in _LpSettings.ScanMoreList)
                {
                    if (scanMore.Type == ScanMore.ScanMoreType.File)
                    {
                        CollectFile(collector, db, scanMore.Path);
                    }
                    else if (scanMore.Type == ScanMore.ScanMoreType.Directory)
                    {
                        ScanDirectory(db, collector, scanMore.Path);
                    }
                }
            }
        }

        //for autoruns 
        private void CollectAutoRuns()
        {
            // Checks each drive for an autorun.inf file and records one AutoRun result per drive,
            // writing them together after the loop inside one transaction.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                Sql.TransactionBegin(db);

                FileInfoCollector collector = new FileInfoCollector(db);

                collector.DisplayProgress = true;

                SqlWhere SqlWhere = new SqlWhere();

                SqlWhere.And(FsDriveTbl.FormatI, SqlWhere.Operator.NotEqual, 1);

                //just need to skip floppy disk
                List<FsDrive> list = FsDrive.LookupList(db, SqlWhere) as List<FsDrive>;

                App.Current.ProgressSubItem.Reset(ProgressModeType.NumericProgress, TextIndex.CollectingDriveAuotrun_LT, list.Count);

                var autoRuns = new AutoRuns();

                foreach (FsDrive drive in list)
                {
                    var item = new AutoRun();

                    item.Drive = drive.Name;
                    item.DriveType = drive.DriveTypeStr;

                    //check autorun.inf is available
                    string autoRunFilePath = Path.Combine(drive.Name, "autorun.inf");

                    // The collected text is tagged with the LpaAutorun group, which the text-file
                    // view in AddLpaViewerViews uses to find these files, so the two names must
                    // stay the same.
                    var collect = new TextFileCollector(autoRunFilePath, SystemView.Native, FormatType.Utf16);

                    collect.Groups = new List<string> { "LpaAutorun" };

                    // The collector returns a file id even when the file is absent; presence is
                    // then checked on the looked-up file info.
                    item.FileId = collect.Collect(db, collector);

                    var fileInfo = Alvovio.Diag.Os.FileInfo.Lookup(db, item.FileId);

                    if (fileInfo.IsPresent())
                    {
                        item.Status = SdRptTbl.StatusType.Yes;
                        item.Message = "autorun.inf is present";
                    }
                    else
                    {
                        item.Status = SdRptTbl.StatusType.No;
                        item.Message = "autorun.inf is not present";
                    }
                    autoRuns.AutoRunList.Add(item);
                }

                //write to table
                autoRuns.Write(db);

                Sql.TransactionEnd(db);
            }
        }

        /// <summary>
        /// Writes the viewer definitions for the all-files grid, the processes panel, the autorun
        /// text files and the service and test grids.
        /// </summary>
        private void AddLpaViewerViews()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                AddInsightGrid(db);

                new ScUserControlView(
                    new ObjectName(),
                    "LoadPoint_LT\\Processes_LT",
                    "SharedUi3.dll",
                    "Alvovio.Diag.Ui.Net3.ThreatProcessesPanel").Write(db);

                new ViewTextFileList()
                {
                    Format = Framework.FormatType.Utf16,
                    Groups = new List<string> { "LpaAutorun" },
                    Path = "LoadPoint_LT\\AutorunFiles_LT",
                    Source = new ObjectName()
                }
                .Write(db);

                AddServiceViews(db);
            }
        }

        /// <summary>
        /// Defines the all-files grid over SmrLpFileTbl. Left joins keep every load-point file even
        /// when it has no version record, directory row or owning process.
        /// </summary>
        private void AddInsightGrid(Db db)
        {
            Sql sql = new Sql(db, SmrLpFileTbl.ToString());

            sql.AddFields(
                SmrLpFileTbl.FileIdFK,
                SmrLpFileTbl.Score_LTH,
                SmrLpFileTbl.Status_LTHD,
                SmrLpFileTbl.SourceStatus_LTHD,
                SmrLpFileTbl.Source_LTHD,
                SmrLpFileTbl.FileName_LTH,
                FsFiles.Extension_LTH,
                ProcessTbl.ProcessName_LTH,
                FsFiles.TimeModified_LTH,
                FsFiles.TimeCreated_LTH,
                FsFiles.Size_LTH,
                FsFiles.Attributes_LTH,
                FsFileVersion.FileVersion_LTH,
                FsFileVersion.CompanyName_LTH,
                FsFiles.IsProtected_LTH,
                FsDirectories.Path_LTH,
                FsFiles.MD5_LTH,
                FsFiles.SHA256_LTH
                );

            sql.Join(SqlInst.JoinType.LeftJoin, FsFiles.UID, SmrLpFileTbl.FileIdFK);
            sql.Join(SqlInst.JoinType.LeftJoin, FsFileVersion.FileUIDFK, SmrLpFileTbl.FileIdFK);
            sql.Join(SqlInst.JoinType.LeftJoin, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
            // Joining through the process modules can return one row per process that loads the
            // file, so a file can appear more than once.
            sql.Join(SqlInst.JoinType.LeftJoin, ProcessModuleTbl.FileUidFK, SmrLpFileTbl.FileIdFK);
            sql.Join(SqlInst.JoinType.LeftJoin, ProcessTbl.ProcessID_LTH, ProcessModuleTbl.ProcessIDFK);

            ScGridView gridView = new ScGridView(sql, new ObjectName(), "LoadPoint_LT\\AllFiles_LT", "SdvData.InsightGrid");

            //do not display UID
            gridView.Sql.FieldsNotDisplayed = new List<string> { SmrLpFileTbl.FileIdFK.ToString() };
            gridView.Sql.FieldConverters = new List<string[]>();
            // Attribute flags are shown through a converter that turns them into letters instead
            // of a raw number.
            gridView.Sql.FieldConverters.Add(Sql.DescribeConverter(
                FsFiles.Attributes_LTH,
                typeof(FileAttributesToLettersConverter)));

            gridView.Write(db);
        }

        /// <summary>
        /// Writes four grids: all services, services with no linked file, services with no matching
        /// entry in the service table, and the per-file test results.
        /// </summary>
        private void AddServiceViews(Db db)
        {
            //add the Services view based on the SmrLpServiceTbl
            Sql sql = new Sql(db, Tables.SmrLpServiceTbl.ToString());

            sql.AddFields(SmrLpServiceTbl.KeyName_LTH,
                SmrLpServiceTbl.ImagePath_LTH,
                ServiceTbl.DisplayName_LTH,
                ServiceTbl.ServiceType_LTHD,
                ServiceTbl.Status_LTHD,
                SmrLpFileTbl.FileName_LTH,
                SmrRepTbl.Rep_LTHD,
                FsFiles.MD5_LTH,
                FsFiles.SHA256_LTH);

            sql.Join(SqlInst.JoinType.LeftJoin, SmrLpFileTbl.FileIdFK, SmrLpServiceTbl.LpFileIdFK);
            // Service names are compared in lower case, so the registry key name and the service
            // table name match regardless of case.
            sql.Join(@"left JOIN ServiceTbl ON lower(ServiceTbl.ServiceName_LTH) = lower(SmrLpServiceTbl.KeyName_LTH)");
            sql.Join(SqlInst.JoinType.LeftJoin, SmrRepTbl.FileIdFK, SmrLpServiceTbl.LpFileIdFK);
            sql.Join(SqlInst.JoinType.LeftJoin, FsFiles.UID, SmrLpFileTbl.FileIdFK);

            sql.AddOrderBy(SmrLpServiceTbl.KeyName_LTH, Sql.OrderBy.ASC);

            ScGridView gridView = new ScGridView(sql, new ObjectName(), @"LoadPoint_LT\ControlServices_LT\All_LT", "SdvData.Grid");

            gridView.Write(db);

            //add services that do not have files
            Sql sql2 = new Sql(db, Tables.SmrLpServiceTbl.ToString());

            sql2.AddFields(
                SmrLpServiceTbl.KeyName_LTH,
                SmrLpServiceTbl.ImagePath_LTH);

            SqlWhere SqlWhere = new SqlWhere();

            // Selects services whose file link is null, meaning WriteLPService found no
            // side-effect row to take a file id from.
            SqlWhere.And(SmrLpServiceTbl.LpFileIdFK, SqlWhere.Operator.IsNULL, "");

            sql2.Where = SqlWhere;

            sql2.AddOrderBy(SmrLpServiceTbl.KeyName_LTH, Sql.OrderBy.ASC);

            ScGridView gridView2 = new ScGridView(sql2, new ObjectName(), @"LoadPoint_LT\ControlServices_LT\NotAssociatedFile_LT", "SdvData.Grid");

            gridView2.Write(db);

            //add servicesnot in services database
            Sql sql3 = new Sql(db, Tables.SmrLpServiceTbl.ToString());

            sql3.AddFields(
                SmrLpServiceTbl.KeyName_LTH,
                SmrLpServiceTbl.ImagePath_LTH,
                SmrLpFileTbl.FileName_LTH,
                SmrRepTbl.Rep_LTHD,
                FsFiles.MD5_LTH,
                FsFiles.SHA256_LTH);

            sql3.Join(SqlInst.JoinType.LeftJoin, SmrLpFileTbl.FileIdFK, SmrLpServiceTbl.LpFileIdFK);
            sql3.Join(@"left JOIN ServiceTbl ON lower(ServiceTbl.ServiceName_LTH) = lower(SmrLpServiceTbl.KeyName_LTH)");
            sql3.Join(SqlInst.JoinType.LeftJoin, SmrRepTbl.FileIdFK, SmrLpServiceTbl.LpFileIdFK);
            sql3.Join(SqlInst.JoinType.LeftJoin, FsFiles.UID, SmrLpFileTbl.FileIdFK);

            SqlWhere SqlWhere3 = new SqlWhere();

            // After the left join, a null display name means no row in the service table matched
            // the key name; Distinct keeps one row per key name.
            SqlWhere3.And(ServiceTbl.DisplayName_LTH, SqlWhere.Operator.IsNULL, "");

            sql3.AddFieldKeyword(SmrLpServiceTbl.KeyName_LTH, Sql.Keyword.Distinct);

            sql3.Where = SqlWhere3;

            sql3.AddOrderBy(SmrLpServiceTbl.KeyName_LTH, Sql.OrderBy.ASC);

            ScGridView gridView3 = new ScGridView(sql3, new ObjectName(), @"LoadPoint_LT\ControlServices_LT\NotInServices_LT", "SdvData.Grid");

            gridView3.Write(db);

            //add the LpTests
            Sql sql4 = new Sql(db, SmrLpTestTbl.ToString());

            // Each test column shows its result and score together, for example a result Valid
            // with score 5 becomes "Valid (5)". In SQL concatenation a missing test gives a null
            // cell.
            sql4.AddField("(dir.Path_LTH || '' || file.FileName_LTH) AS FileName_LTH");

            sql4.AddField(@"lp.Score_LTH AS TotalScore_LTH");

            sql4.AddField(@"(a.Value_LTHD || ' (' || a.Score_LTH || ')') AS Signature_LTHD");
            sql4.AddField(@"(b.Result_LTHD || ' (' || b.Score_LTH || ')') AS Reputation_LTHD");
            sql4.AddField(@"(c.Value_LTHD || ' (' || c.Score_LTH || ')') AS FileSize_LTHD");
            sql4.AddField(@"(d.Result_LTHD || ' (' || d.Score_LTH || ')') AS FileIsRecent_LTHD");
            sql4.AddField(@"(e.Result_LTHD || ' (' || e.Score_LTH || ')') AS VersionInfo_LTHD");
            sql4.AddField(@"(f.Result_LTHD || ' (' || f.Score_LTH || ')') AS MultExtensions_LTHD");
            sql4.AddField(@"(g.Result_LTHD || ' (' || g.Score_LTH || ')') AS OsProtected_LTHD");

            sql4.Join(@" file JOIN SmrLpFileTbl lp ON file.UID=lp.FileIdFK");

            // The signature test uses an inner join, so only files that have a signature test row
            // appear; the other tests are left joins and may be missing.
            sql4.Join(@"JOIN SmrLpTestTbl a ON file.UID=a.FileIdFK AND a.Test_LTHD='FileSigValidTest_LT'");

            sql4.Join(@"LEFT JOIN SmrLpTestTbl b ON file.UID=b.FileIdFK AND b.Test_LTHD='FileRepTest_LT'");

            sql4.Join(@"LEFT JOIN SmrLpTestTbl c ON file.UID=c.FileIdFK AND c.Test_LTHD='SmrTestFileSize_LT'");

            sql4.Join(@"LEFT JOIN SmrLpTestTbl d ON file.UID=d.FileIdFK AND d.Test_LTHD='SmrTestRecentDate_LT'");

            sql4.Join(@"LEFT JOIN SmrLpTestTbl e ON file.UID=e.FileIdFK AND e.Test_LTHD='SmrTestFileVersion_LT'");

            sql4.Join(@"LEFT JOIN SmrLpTestTbl f ON file.UID=f.FileIdFK AND f.Test_LTHD='SmrTestMultipleExtensions_LT'");

            sql4.Join(@"LEFT JOIN SmrLpTestTbl g ON file.UID=g.FileIdFK AND g.Test_LTHD='SmrTestOsProtected_LT'");

            sql4.Join(@"JOIN FsDirectories dir ON file.ParentDirectory_LTH=dir.UID");

            sql4.AddOrderBy(@"FileName_LTH");

            ScGridView gridView4 = new ScGridView(sql4, new ObjectName(), @"LoadPoint_LT\AllFiles_LT\LPTests_LT");

            gridView4.Write(db);
        }

        /// <summary>
        /// Turns a file hash into uppercase hex with no separators. BitConverter gives "4A-0F" for
        /// the bytes 0x4A and 0x0F, and removing the dashes leaves "4A0F". An MD5 gives 32
        /// characters and a SHA-256 gives 64.
        /// </summary>
        public static string ConvertHash(HashAlgorithm hashAlgo, SmrFileTarget file)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    byte[] bytes = file.GetFileHash(hashAlgo);

                    return BitConverter.ToString(bytes).Replace("-", "");
                }
                catch (Exception ex)
                {
                    ex.ReportTo(ReportException.To.SymDiag, db);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The Demand requires callers to hold unmanaged-code permission before this method runs.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        private void CollectFileHashes(FileInfoCollector collector, Db db, long fileId, ProgramType smrFileType)
        {
            // An id of 0 means nothing was collected; progress still advances one step labelled as
            // not found, so the count stays right.
            if (fileId != 0)
            {
                IFileInfo file = Alvovio.Diag.Os.FileInfo.Lookup(db, fileId);

                CollectFileHashes(collector, db, file, smrFileType);
            }
            else
            {
                App.Current.ProgressSubItem.Increment("File not found", true);
            }
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        private void CollectFileHashes(FileInfoCollector collector, Db db, IFileInfo file, ProgramType smrFileType)
        {
            // Progress advances for every file, present or not. A signature check, both hashes and
            // a load-point row are written only for files that exist.
            App.Current.ProgressSubItem.Increment(file.NativePath, false);

            if (file.IsPresent())
            {
                collector.CollectFileValidSig(file);

                collector.CollectFileHash(file, HashType.MD5);

                collector.CollectFileHash(file, HashType.SHA256);

                new SmrLpFile(file.UID, file.Name, smrFileType).Write(db);
            }
        }

        /// <summary>
        /// An empty or null path is skipped without error, and any failure while scanning is logged
        /// so the next folder can still be processed.
        /// </summary>
        private void CollectWindowDir(string path, bool collectSubDirs)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    ScanDirectory(path, collectSubDirs);
                }
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        /// <summary>
        /// Scans one folder with its own connection and a collector limited to executables. The
        /// background worker lets collection notice cancellation, and all writes go into one
        /// transaction.
        /// </summary>
        private void ScanDirectory(string path, bool collectSubDirs = false)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                FileInfoCollector collector = new FileInfoCollector(db);

                collector.CollectOnlyExecutables = true;
                collector.DisplayProgress = true;
                collector.BackgroundWorker = _Bw;

                App.Current.ProgressSubItem.Reset(ProgressModeType.Marquee, TextIndex.CollectingDirectoryFiles_LT, 100);

                Sql.TransactionBegin(db);

                ScanDirectory(db, collector, path, collectSubDirs);

                Sql.TransactionEnd(db);
            }
        }

        private void ScanDirectory(Db db, FileInfoCollector collector, string path, bool collectSubDirs = false)
        {
            long stDir;

            // Without subfolders only the files directly in the folder are collected; otherwise
            // the whole tree is collected. Either way the returned directory id feeds the hash
            // pass.
            if (!collectSubDirs)
            {
                stDir = collector.CollectAllFilesInDirectory(path, SystemView.Native, null);
            }
            else
            {
                stDir = collector.CollectDirectoryTree(path, SystemView.Native, null);
            }

            IDirectoryInfo idirInfo = Alvovio.Diag.Os.DirectoryInfo.Lookup(db, stDir, null);

            CollectDirHashes(db, collector, idirInfo, collectSubDirs);
        }

        /// <summary>
        /// Hashes every file in the directory and, when asked, walks each subdirectory recursively.
        /// Progress is reset for each directory to that directory's file count.
        /// </summary>
        private void CollectDirHashes(Db db, FileInfoCollector collector, IDirectoryInfo dirInfo, bool lookupSubDirs)
        {
            List<IFileInfo> fileInfoList = dirInfo.GetFiles(SystemView.Native) as List<IFileInfo>;

            App.Current.ProgressSubItem.Reset(
                ProgressModeType.NumericProgress,
                TextIndex.CollectingDirectoryFileHashes_LT,
                fileInfoList.Count);

            foreach (IFileInfo fileInfo in fileInfoList)
            {
                CollectFileHashes(collector, db, fileInfo, ProgramType.Folder);
            }

            if (!lookupSubDirs)
            {
                return;
            }

            foreach (IDirectoryInfo subDirInfo in dirInfo.GetSubdirs(SystemView.Native))
            {
                CollectDirHashes(db, collector, subDirInfo, true);
            }
        }

        /// <summary>
        /// Scans the three recycle-folder names that can exist at the root of the system drive.
        /// Each directory returned is scanned without subfolders.
        /// </summary>
        private void CollectRecycler(string systemDrive)
        {
            List<string> dirs = new ChkRecycler().CollectDirs(Path.Combine(systemDrive, "RECYCLED"));

            dirs.AddRange(new ChkRecycler().CollectDirs(Path.Combine(systemDrive, "Recycler")));
            dirs.AddRange(new ChkRecycler().CollectDirs(Path.Combine(systemDrive, "$Recycle.Bin")));

            foreach (string dir in dirs)
            {
                ScanDirectory(dir, false);
            }
        }

        /// <summary>
        /// Collects the file's info and then its hashes; if collection returns 0, only the
        /// not-found progress step is recorded.
        /// </summary>
        private void CollectFile(FileInfoCollector collector, Db db, string filePath)
        {
            long fileId = collector.CollectFileInfo(filePath, SystemView.Native);

            CollectFileHashes(collector, db, fileId, ProgramType.Folder);
        }
    }
}
