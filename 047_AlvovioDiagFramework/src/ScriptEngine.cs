/*
 * Runs every pending product script file in two passes per scan, using one shared singleton
 * engine. The Reboot pass runs first-phase files plus files below Normal level; the NonReboot pass
 * runs first-phase files plus the remaining files. When started on a thread, the engine's own
 * BackgroundWorker runs the first pass, and its completion handler starts the second. Otherwise
 * both passes run synchronously on the caller's worker. Each pass runs its files one at a time,
 * marks finished product scans HasRun, resets cancelled work and writes the report sequence. The
 * Done event then fires once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.IO;
using System.Xaml;
using System.Xml.Serialization;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Framework
{ 
    public class ScriptEngine
    {
        internal const string ScriptEngineDll = "ScriptEngine.dll";
        private static readonly ScriptEngine _Instance;
        /// <summary>
        /// Holds the file names of the .dll files in the execution directory. It is filled once on
        /// the first Start and used only to correct the casing of resource file names.
        /// </summary>
        private readonly List<string> _Files = new List<string>();

        /// <summary>
        /// Tells which pass is running. Start sets it, the completion handler switches it, and
        /// GetScriptFilesToRun reads it to choose the queries.
        /// </summary>
        private ScanType Type;
        /// <summary>
        /// m_currentbgWorker is the worker whose cancellation flag is checked: the internal worker
        /// when threaded, the caller's worker when synchronous.
        /// </summary>
        private BackgroundWorker m_bgWorker = new BackgroundWorker(), m_currentbgWorker;
        /// <summary>
        /// This one sequence is passed to every SeScriptFile in both passes and is written at the
        /// end of each pass when it holds entries.
        /// </summary>
        private volatile Alvovio.Diag.Reports.ReportSequence report_Seq = new Alvovio.Diag.Reports.ReportSequence();
        private DateTime _StartTime;

        /// <summary>
        /// May be null. ProductScanTime.Find then hands out instances that are not kept, so no
        /// times are collected.
        /// </summary>
        public List<ProductScanTime> ProductScans { get; set; }
        public string ScanGuid { get; private set; }

        public delegate void DoneEventHandler();
        public event DoneEventHandler Done;
        
        public delegate void DiskSpaceErrorHandler(DiskSpace ds);
        public event DiskSpaceErrorHandler DiskError;

        static ScriptEngine()
        {
            _Instance = new ScriptEngine();
        }

        private ScriptEngine()
        {
            // Cancellation support is needed for Cancel to call CancelAsync on this worker.
            m_bgWorker.WorkerSupportsCancellation = true;
            m_bgWorker.DoWork += RunBackgroundThread;
            m_bgWorker.RunWorkerCompleted += m_bgWorker_RunWorkerCompleted;
        }

        public static ScriptEngine Current { get { return _Instance; } }

        public string Start()
        {
            return Start(true);
        }

        public string Run(BackgroundWorker bw)
        {
            return Start(false, bw);
        }

        public string Start(bool inNewThread)
        {
            return Start(inNewThread, null);
        }

        /// <summary>
        /// Each call makes a new ScanGuid and always begins with the Reboot pass. The .dll list is
        /// read only if it is still empty.
        /// </summary>
        private string Start(bool inNewThread, BackgroundWorker bw)
        {
            EventLog.Write(EventLog.EventId.StartScriptEngine);
            ScanGuid = SdGuid.Guid();
            _StartTime = DateTime.Now;
            if (_Files.Count == 0) FillFiles();
            Type = ScanType.Reboot;
            SetOverallStatus(bw);
            // In threaded mode the NonReboot pass and Done are started from
            // m_bgWorker_RunWorkerCompleted. Here the second pass is called even after a cancel;
            // with the cancel still pending, it stops at its first script file. OnDone fires
            // whether the passes finish or throw.
            if(inNewThread)
            {
                m_currentbgWorker = m_bgWorker;
                m_bgWorker.RunWorkerAsync();
            }
            else
            {
                m_currentbgWorker = bw;
                try
                {
                    RunBackgroundThread(bw, null);
                    Type = ScanType.NonReboot;
                    RunBackgroundThread(bw, null);
                    OnDone();
                }
                catch (OperationCanceledException) { OnDone(); }
                catch (Exception) { OnDone(); }
            }
            // In threaded mode this returns right away, before any script file has run. Done
            // signals the end.
            return ScanGuid;
        }

        private void FillFiles()
        {
            // Only the file name is kept, and the extension test ignores case, so ".DLL" also
            // counts.
            foreach(var f in Directory.GetFiles(ScGlobal.ExecutionDir))
            {
                var ext = Path.GetExtension(f);
                if (string.IsNullOrEmpty(ext) || !ext.Equals(".dll", StringComparison.OrdinalIgnoreCase)) continue;
                _Files.Add(Path.GetFileName(f));
            }
        }

        private Alvovio.Help.ProgressController OverallProgress;

        private void SetOverallStatus(BackgroundWorker bw)
        {
            // Counts all ToRun script files, across both passes, to size the overall progress. On
            // a DbException the count stays 0.
            var count = 0;
            try
            {
                using (var db = ScGlobal.Sdb.OpenDb())
                {
                    var sql = new Sql<SdProdScriptFileTbl>(db);
                    sql.Where.And(SdProdScriptFileTbl.StatusI, SqlWhere.Operator.Equals, (int)SdProdScanTbl.StatusType.ToRun);
                    count = sql.RowCount();
                }
            }
            catch(DbException) {}

            ScGlobal.ProgressOverall.Reset(ProgressModeType.Value, string.Empty, count);
            ScGlobal.ProgressOverall.ItemCountStr = "ProgressScriptFiles_LT";
            ScGlobal.ProgressSubItem.Clear();

            // The caller's worker is used for progress only when it has progress reporting turned
            // on.
            if(bw != null && bw.WorkerReportsProgress)
            {
                OverallProgress = new ProgressController(bw, "Overall");
                OverallProgress.Reset(ProgressModeType.Value, "", count);
                OverallProgress.ProgressLTID = "XOfYDataSets_LT";
            }
        }

        public void Cancel()
        {
            // This only requests a stop. The running pass notices it at the next CheckForCancel.
            if(m_currentbgWorker != null) m_currentbgWorker.CancelAsync();
            ScGlobal.ProgressOverall.UpdateOperation(LtStringEx.Translate("Canceling..._LT"));
        }

        void m_bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Once the NonReboot pass completes, the scan is finished.
            if(Type == ScanType.NonReboot)
            {
                OnDone();
                return;
            }
            // The same worker is started again for the second pass, unless the first pass set
            // e.Cancel or a cancel is pending. In those cases Done fires instead.
            if (Type == ScanType.Reboot && !e.Cancelled && !m_bgWorker.CancellationPending)
            {
                Type = ScanType.NonReboot;
                m_bgWorker.RunWorkerAsync();
                return;
            }
            OnDone();
        }

        private void RunBackgroundThread(object sender, DoWorkEventArgs e)
        {
            // The thread is named only if it has no name, so a name the caller's thread already
            // has is kept.
            if (string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name)) System.Threading.Thread.CurrentThread.Name = "Script Engine Thread";

            var worker = sender as BackgroundWorker;
            // Maps each ProdScanRowId to the number of its script files in this pass that have not
            // yet finished. For example, a scan with 3 files, where 2 succeed and 1 throws, ends
            // at 1 and is not marked HasRun.
            var products = new Dictionary<long, int>();
            try
            {
                using (var db = ScGlobal.Sdb.OpenDb())
                {
                    try
                    {
                        DbVar.Set(db, "Sd.DateCreated", DateTime.Now.ToString(), new ObjectName(this));

                        // Get the list of script files to run
                        var script_files = GetScriptFilesToRun(db);

                        // Create a collection of the product ids for the scans we are running up in this whole functional unit
                        foreach (var script_file in script_files)
                        {
                            if (products.ContainsKey(script_file.ProdScanRowId)) products[script_file.ProdScanRowId] = products[script_file.ProdScanRowId] + 1;
                            else products[script_file.ProdScanRowId] = 1;
                        }

                        // Walk the collection of SdProdScriptFile objects
                        foreach (var script_file in script_files)
                        {
                            // Time for a product adds up over all of its files and both passes in
                            // the shared ProductScans list.
                            var product_time = ProductScanTime.Find(this.ProductScans, script_file.ForProduct);
                            product_time.Start();
                            try
                            {
                                RunScriptFile(worker, db, script_file);
                                // The count goes down only when the file succeeds. A file that
                                // throws leaves its product scan unfinished for this pass.
                                products[script_file.ProdScanRowId] = products[script_file.ProdScanRowId] - 1;
                            }
                            catch( OperationCanceledException )
                            {
                                // stop all executions
                                new SdCmdLog(new ObjectName(), SdCmdLogTbl.EntryType.Information, "Scan canceled by user").Write(db);
                                // e is null when run synchronously, so there the cancel shows only
                                // through the break and the log entry.
                                if(e != null) e.Cancel = true;
                                break;
                            }
                            catch
                            {
                                // just continue with next script file
                            }
                            product_time.Stop();
                        }
                    }
                    catch
                    {
                    }

                    {
                        // Determine the product scans this heap of SdProdScriptFile objects blong to
                        // and mark them as completed
                        var prodscan_row_ids = new HashSet<long>();
                        // Only product scans whose every file in this pass ran without an
                        // exception are marked HasRun.
                        foreach (var x in products)
                            if (x.Value <= 0) prodscan_row_ids.Add(x.Key);
                        // This update is outside the inner try. A database error here goes to the
                        // outer catch, which skips the cancel handling and the report write below.
                        UpdateProductScans(db, prodscan_row_ids);

                        UpdateCanceledScans(db);

                        if (report_Seq.SequenceList.Count > 0)
                        {
                            report_Seq.Write(db);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns a pending cancel into an OperationCanceledException. The loop in
        /// RunBackgroundThread catches it and stops the pass.
        /// </summary>
        internal void CheckForCancel()
        {
            if (m_currentbgWorker != null && m_currentbgWorker.CancellationPending) throw new OperationCanceledException();
        }

        private void RunScriptFile(BackgroundWorker worker, Db db, SdProdScriptFile script_file)
        {
            // Changes script_file in place to a full path in the execution directory, using the
            // casing the file has on disk.
            script_file.ResourceFile = Path.Combine(ScGlobal.ExecutionDir, CorrectResourceName(script_file.ResourceFile));
            UpdateProgress(script_file.ResourceName, script_file.Description);
            // Checking before and after each file means a cancel that comes during one file stops
            // the pass before the next one starts.
            CheckForCancel();

            new SeScriptFile(script_file, script_file.GetProductShortName(db), report_Seq).Run(worker, ScanGuid);

            CheckForCancel();
        }

        private string CorrectResourceName(string resourceFile)
        {
            // The match ignores case. For example, "abc.DLL" becomes "Abc.dll" if that name is
            // listed; an unmatched name comes back unchanged.
            var correctFile = _Files.Find(p=>p.Equals(resourceFile, StringComparison.OrdinalIgnoreCase));
            if (!String.IsNullOrEmpty(correctFile)) return correctFile;

            return resourceFile;
        }

        private void UpdateProgress(string script_filename, string dataset_ltid)
        {
            // While a cancel is pending, progress is not advanced.
            if (m_currentbgWorker != null && m_currentbgWorker.CancellationPending) return;
            var localDataSet = dataset_ltid; // need a local copy so we don't blow out the correct script file
            var splits = script_filename.Split('.');
            // The label is the last two dot-separated parts of the name, so "A.B.Main.xaml" gives
            // "Main.xaml". A name with no dot stays as it is.
            var local = splits.Length > 1 ? string.Format("{0}.{1}", splits[splits.Length - 2], splits[splits.Length - 1]) : splits[splits.Length - 1];
            // When the script file has no description, the short file label is used as the dataset
            // label.
            if (string.IsNullOrEmpty(localDataSet)) localDataSet = local;

            ScGlobal.ProgressOverall.IncrementOperation(LtString.Format("ProgressFile_LT", local));
            ScGlobal.ProgressSubItem.Clear();
            if (OverallProgress != null) OverallProgress.IncrementOperation(localDataSet);
        }


        private enum ScanType { Reboot, NonReboot }


        #region Compute Scan Items To Be Run
        /// <summary>
        /// The ScanFirst query runs in every pass, and its files come before that pass's own files.
        /// </summary>
        private ICollection<SdProdScriptFile> GetScriptFilesToRun(Db db)
        {
            var list = new List<SdProdScriptFile>();

            list.AddRange(GetInitialScriptFilesToRun(db));

            if (Type == ScanType.Reboot)
            {
                list.AddRange(GetRebootScriptFilesToRun(db));
            }
            else
            {
                list.AddRange(GetNormalScriptFilesToRun(db));
            }

            return list;
        }

        private ICollection<SdProdScriptFile> GetInitialScriptFilesToRun(Db db)
        {
            var where = new SqlWhere()
                .And(SdProdScriptFileTbl.StatusI, SqlWhere.Operator.Equals, (int)SdProdScanTbl.StatusType.ToRun)
                .And(SdProdScriptFileTbl.Level, SqlWhere.Operator.GreaterThanOrEqual, (int)SdExecute.ExecLevel.Normal)
                .And(SdProdScanTbl.CategoryI, SqlWhere.Operator.Equals, (int)ProdScan.CategoryType.ScanFirst);

            // ScanFirst files at Normal level or higher, in ascending order as LookupList defines
            // it.
            return SdProdScriptFile.LookupList(db, where, SqlInst.OrderBy.Ascending);
        }

        private ICollection<SdProdScriptFile> GetNormalScriptFilesToRun(Db db)
        {
            var where = new SqlWhere()
                .And(SdProdScriptFileTbl.StatusI, SqlWhere.Operator.Equals, (int)SdProdScanTbl.StatusType.ToRun)
                .And(SdProdScriptFileTbl.Level, SqlWhere.Operator.GreaterThanOrEqual, (int)SdExecute.ExecLevel.Normal)
                .And(SdProdScanTbl.CategoryI, SqlWhere.Operator.NotEquals, (int)ProdScan.CategoryType.ScanFirst);

            // Non-ScanFirst files at Normal level or higher, run only in the NonReboot pass, in
            // descending order.
            return SdProdScriptFile.LookupList(db, where, SqlInst.OrderBy.Descending);
        }

        private ICollection<SdProdScriptFile> GetRebootScriptFilesToRun(Db db)
        {
            var where = new SqlWhere()
                .And(SdProdScriptFileTbl.StatusI, SqlWhere.Operator.Equals, (int)SdProdScanTbl.StatusType.ToRun)
                .And(SdProdScriptFileTbl.Level, SqlWhere.Operator.LessThan, (int)SdExecute.ExecLevel.Normal)
                .And(SdProdScanTbl.CategoryI, SqlWhere.Operator.NotEquals, (int)ProdScan.CategoryType.ScanFirst);

            // Non-ScanFirst files below Normal level, run only in the Reboot pass, in descending
            // order.
            return SdProdScriptFile.LookupList(db, where, SqlInst.OrderBy.Descending);
        }

        #endregion

        internal void OnDone()
        {
            if (Done != null) Done();
        }

        private void UpdateProductScans(Db db, ICollection<long> row_ids)
        {
            var sql = new Sql<SdProdScanTbl>(db);
            // Both the display text and the numeric status are set to HasRun for the listed row
            // ids. A database error throws.
            sql.AddField(SdProdScanTbl.Status_LTHD, SdProdScanTbl.StatusType.HasRun.Append());
            sql.AddField(SdProdScanTbl.StatusI, (int)SdProdScanTbl.StatusType.HasRun);
            sql.Where.And(SdProdScanTbl.RowId, SqlWhere.Operator.In, SqlBase.EscapeValues(row_ids));

            sql.Update(DbException.Throw.Always);
        }

        private void UpdateCanceledScans(Db db)
        {
            // Update any scans that we just cancelled
            try
            {
                // Runs only when a cancel is pending. Product scans still marked Started become
                // Canceled.
                if (m_currentbgWorker != null && m_currentbgWorker.CancellationPending)
                {
                    var sqlProdScan = new Sql<SdProdScanTbl>(db);
                    
                    sqlProdScan.AddField(SdProdScanTbl.Status_LTHD, SdProdScanTbl.StatusType.Canceled.Append());
                    sqlProdScan.AddField(SdProdScanTbl.StatusI, (int)SdProdScanTbl.StatusType.Canceled);
                    sqlProdScan.Where.And(SdProdScanTbl.StatusI, SqlWhere.Operator.Equals, (int)SdProdScanTbl.StatusType.Started);

                    sqlProdScan.Update(DbException.Throw.Always);

                    var sqlScriptFile = new Sql<SdProdScriptFileTbl> (db);

                    // Script files left as Started go back to ToRun, so a later scan picks them up
                    // again.
                    sqlScriptFile.AddField(SdProdScriptFileTbl.Status_LTHD, SdProdScanTbl.StatusType.ToRun.Append());
                    sqlScriptFile.AddField(SdProdScriptFileTbl.StatusI, (int)SdProdScanTbl.StatusType.ToRun);
                    sqlScriptFile.Where.And(SdProdScriptFileTbl.StatusI, SqlWhere.Operator.Equals, (int)SdProdScanTbl.StatusType.Started);

                    sqlScriptFile.Update(DbException.Throw.Always);

                }
            }
            catch { }
        }

        internal void OnDiskError(DiskSpace ds)
        {
            if (DiskError != null) DiskError(ds);
        }
    }
}
