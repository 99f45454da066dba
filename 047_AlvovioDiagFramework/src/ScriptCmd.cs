/*
 * Base for runnable script commands, tracking each run as a row in SdCmdTbl with log entries in
 * SdCmdLogTbl. Execute reaches OnExecute, which opens a Db and reads CmdStatus. That first read
 * decides whether the command may run, performs the duplicate check and inserts the starting row
 * whose id lands in RowId. Run, supplied by subclasses, does the work, and Done writes the end
 * time and final status to that row. OnExecuteDeleteFromDb finds the existing row, calls
 * OnDeleteFromDb and marks the row deleted. Progress calls update the global
 * ScGlobal.ProgressSubItem and, when the worker reports progress, a per-script ProgressController.
 */
namespace Alvovio.Diag.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Linq;
    using System.ComponentModel;
    using Help;
    using Help.Globals;
    using Os;
    using Tables;

    public abstract class ScriptCmd : Statement, IScriptCmdStatus, Help.ScriptEngine.IScriptCmd
    {
        internal enum ScriptType { DataCollection, Report, Information };

        private SdCmdTbl.Status     _CmdStatus;
        private bool                _IsDirectCmd;
        private ObjectName          _DirectCmdSource;
        /// <summary>
        /// Static, so one lock serializes the duplicate check and row insert across every ScriptCmd
        /// instance in the process.
        /// </summary>
        private static readonly     object padlock = new Object();
        protected ProgressController ScriptProgress;

        public abstract SdCmdTbl.Status Run();
        private List<SdView>        _ViewList = new List<SdView>();

        public bool             DoNotDelete { get; set; }

        public PlatformId OS { get; set; }

        protected virtual bool AddNameToSource { get { return false; } }

        /// <summary>
        /// True by default; when false, CmdStatus starts a new row without looking for earlier
        /// ones.
        /// </summary>
        protected bool          CheckForDuplicateCmd { get; set; }
        protected virtual LogCmds LogCmds { get { return null; } }
        [XmlIgnore]
        public SdCmdTbl.Status  CmdStatus
        {
            // The first read decides the status and writes to the database; later reads return the
            // cached value. The checks go in order: CanRun, then platform, then duplicate lookup.
            get
            {
                if (_CmdStatus != SdCmdTbl.Status.HasNotRun)
                {
                    return _CmdStatus;
                }

                if (!CanRun)
                {
                    _CmdStatus = SdCmdTbl.Status.ScopeScriptNotRun;
                    new SdCmdLog(GetCmdId(), SdCmdLogTbl.EntryType.ScopeScriptNotRun, string.Empty).Write(Db);
                    return _CmdStatus;
                }

                // OS is a platform bit mask and 0 means any platform; otherwise every bit of the
                // current code platform must be set. For example, OS = A|B on platform A gives
                // (A|B)&A = A, which passes; on platform C it gives 0, which fails.
                if (OS != 0 && (OS & OsProperties.Current.CodePlatform) != OsProperties.Current.CodePlatform)
                {
                    _CmdStatus = SdCmdTbl.Status.ScopeScriptNotSupported;
                    new SdCmdLog(GetCmdId(), SdCmdLogTbl.EntryType.ScopeScriptNotSupported, string.Empty).Write(Db);
                    return _CmdStatus;
                }

                if (!CheckForDuplicateCmd)
                {
                    _CmdStatus = SdCmdTbl.Status.Running;
                    WriteCmdStarting();
                    return _CmdStatus;
                }

                // check if already Running, if not, will create new row, otherwise duplicate status
                // have lock block around this when doing scans in parallel
                //menu allows for things to be invoked in parallel
                try
                {
                    lock(padlock)
                    {

                    // Any row with this command id that is not Terminated or Deleted counts, so a
                    // row left by an earlier completed or failed run also makes this call a
                    // duplicate.
                    Sql<SdCmdTbl> sql = new Sql<SdCmdTbl>(Db);
                    sql.Where.And<string>(SdCmdTbl.Source_LTH, SqlWhere.Operator.Equal, GetCmdId().Name);
                    sql.Where.And<int>(SdCmdTbl.RunStatusI, SqlWhere.Operator.NotEqual, (int)SdCmdTbl.Status.ScopeScriptTerminated);
                    sql.Where.And<int>(SdCmdTbl.RunStatusI, SqlWhere.Operator.NotEqual, (int)SdCmdTbl.Status.ScopeScriptDeleted);
                    bool isScriptCmdRunning = sql.IsRowsReturned();

                    sql.TransactionBegin(DbException.Throw.Yes);
                    if (!isScriptCmdRunning)
                        {
                        _CmdStatus = SdCmdTbl.Status.Running;
                        WriteCmdStarting();
                    }
                    else
                    {
                        _CmdStatus = SdCmdTbl.Status.ScopeScriptDuplicateCall;
                        // The log text names where the call came from: the direct caller's source,
                        // or the script root's source name and this command's source name joined
                        // by a dot.
                        string data = (_IsDirectCmd)
                                            ? "Direct Command from: " + _DirectCmdSource.Name
                                            : GetScriptRoot().Source.Name + "." + Source.Name;
                        new SdCmdLog(GetCmdId(), SdCmdLogTbl.EntryType.ScopeScriptDuplicateCall, data).Write(Db);
                    }
                    sql.TransactionEnd(DbException.Throw.Yes);
                    }
                }
                catch (Exception) {}

                // If the lookup throws, the status set so far is returned; while it is still
                // HasNotRun, OnExecute runs neither branch and the next read repeats the checks.
                return _CmdStatus;
            }
        }
        
        [XmlIgnore]
        public bool IsCanceled
        {
            get
            {
                // Without a worker the command cannot be cancelled.
                if (BackgroundWorker == null)
                    return false;

                return BackgroundWorker.CancellationPending;
            }
        }
        
        [XmlIgnore]
        public long             RowId { get; private set; }
        
        public SdCmdTbl.Status  RunStatus { get; set; }

        public virtual string ProgressOperation { get { return string.Empty; } }

        internal ScriptType ScriptCmdType { get; set; }

        [XmlIgnore]
        public bool HasRun { get {
            // True once a status has been decided, including not-run outcomes such as
            // ScopeScriptNotRun or ScopeScriptDuplicateCall.
            if (_CmdStatus == SdCmdTbl.Status.HasNotRun)
                return false;

            return true;
            }
        }

        [XmlIgnore]
        public Db Db { get; protected set; }

        [XmlIgnore]
        public BackgroundWorker BackgroundWorker { get; set; }

        [XmlIgnore]
        public string DisplayGuid { get; private set; }

        public ScriptCmd()
        {
            DisplayGuid = SdGuid.Guid();
            CheckForDuplicateCmd = true;
            _CmdStatus = SdCmdTbl.Status.HasNotRun;
            _IsDirectCmd = false;
            BackgroundWorker = null;
        }

        public ScriptCmd(BackgroundWorker workerThread) : this()
        {
            BackgroundWorker = workerThread;
        }

        ~ScriptCmd()
        {
            Db.Close(Db);
        }

        /// <summary>
        /// Runs the command right away through OnExecute with its current Name, outside the
        /// Statement.Execute path.
        /// </summary>
        public void DirectCmd(ObjectName directCmdSource, ScriptCmd parent_cmd=null)
        {
            DirectCmd(directCmdSource, Name, parent_cmd);
        }

        public void DirectCmd(ObjectName directCmdSource, string name, ScriptCmd parent_cmd=null)
        {
            // SetDirectCmd comes first so that, when OnExecute reads CmdStatus, the name and the
            // direct caller used in a duplicate log are already in place.
            SetDirectCmd(directCmdSource, name, parent_cmd);
            OnExecute();
        }

        public void SetDirectCmd(ObjectName directCmdSource, ScriptCmd parentCmd = null)
        {
            SetDirectCmd(directCmdSource, Name, parentCmd);
        }

        public void SetDirectCmd(ObjectName directCmdSource, string name, ScriptCmd parentCmd = null)
        {
            _IsDirectCmd = true;
            _DirectCmdSource = directCmdSource;
            // Name feeds GetCmdId when AddNameToSource is true, so it changes which earlier rows
            // count as duplicates.
            Name = name;
            if (parentCmd != null)
            {
                // Sharing the parent's worker makes cancellation and progress follow the parent
                // command.
                this.BackgroundWorker = parentCmd.BackgroundWorker;
                this.Db = parentCmd.Db;
            }
        }

        public void ClearDirectCmd()
        {
            // Unbinds the command from any worker and Db; the cached status stays as it is.
            _IsDirectCmd = false;
            BackgroundWorker = null;
            Db = null;
        }
        
        protected override object OnExecute()
        {
            try
            {
                // The progress controller is set up before CmdStatus is read, so ResetProgress
                // below can use it.
                CreateScriptProgress();
                // Db is assigned here and disposed when the block ends; Run, Done and Log all use
                // it, so their database writes belong inside this block.
                using (Db = ScGlobal.Sdb.OpenDb())
                {
                    SdCmdTbl.Status cmdStatus = CmdStatus;
                    if (cmdStatus == SdCmdTbl.Status.Running)
                    {
                        // Without a ProgressOperation, the text key depends on whether this is a
                        // Collector, with the type name as its argument.
                        LtStringEx running_txt = string.IsNullOrEmpty(ProgressOperation)
                                                    ? new LtStringEx(typeof(Collector).IsAssignableFrom(GetType()) ? "RunningCollector_LT" : "RunningReport_LT", GetType().Name)
                                                    : new LtStringEx(ProgressOperation);
                            
                        ResetProgress(Help.ProgressModeType.Indeterminate, running_txt, 100);
                        try
                        {
                            // Done turns a returned Running into Completed and stores the result,
                            // so a later OnExecute on the same instance finds a settled status and
                            // doesn't call Run again.
                            Done(Run());
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is recorded as Terminated and then rethrown so the
                            // worker sees it; the outer handler rethrows it again.
                            Done(SdCmdTbl.Status.ScopeScriptTerminated);
                            throw;
                        }
                        catch (Exception exc)
                        {
                            // Any transaction left open by Run is reset first so the log entry and
                            // Done's update can go through.
                            Sql.TransactionReset(Db);
                            new SdCmdLog(RowId, GetCmdId(), SdCmdLogTbl.EntryType.ScopeScriptUnhandledException, exc.ToString()).Write(Db);
                            ScanCmdError.SendPing(SdCmdTbl.Status.UnhandledFailure, "", "Exception caught in ScriptCmdBase.OnExecute", Source.Name, exc, ForProduct);
                            Done(SdCmdTbl.Status.UnhandledFailure);
                        }

                    }
                    else if (cmdStatus == SdCmdTbl.Status.ScopeScriptDuplicateCall)
                    {
                        try
                        {
                            // Subclasses can react to a duplicate call here; their failures are
                            // ignored.
                            OnDuplicateCmd(Db);
                        } 
                        catch {}
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception) { }
            // Always returns null; failures other than cancellation end here without reaching the
            // caller.
            return null;
        }
    
        protected override object OnExecuteDeleteFromDb()
        {
            try
            {
                // The delete path opens its Db from UserSdb.Current.Sdb instead of ScGlobal.Sdb
                // and skips the CmdStatus checks.
                using (Db = Help.Globals.UserSdb.Current.Sdb.OpenDb())
                {
                    try
                    {
                        // RowId must point at the existing row before logging and DeleteDone,
                        // which both key on it.
                        SetRowId();
                        ObjectName cmdId = GetCmdId();
                        new SdCmdLog(RowId, cmdId, SdCmdLogTbl.EntryType.ScopeScriptStarting, string.Format("Starting delete for script cmd {0}", cmdId.Name)).Write(Db);

                        DeleteDone(OnDeleteFromDb());
                    }
                    catch (OperationCanceledException)
                    {
                        DeleteDone(SdCmdTbl.Status.ScopeScriptTerminated);
                        throw;
                    }
                    catch (Exception exc)
                    {
                        Sql.TransactionReset(Db);
                        new SdCmdLog(RowId, GetCmdId(), SdCmdLogTbl.EntryType.ScopeScriptUnhandledException, exc.ToString()).Write(Db);
                        ScanCmdError.SendPing(SdCmdTbl.Status.UnhandledFailure, "", "Exception caught in ScriptCmdBase.OnExecuteDeleteFromDb", Source.Name, exc, ForProduct);
                        Done(SdCmdTbl.Status.UnhandledFailure);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception) {}

            return null;
        }

        private void SetRowId()
        {
            Sql<SdCmdTbl> sql = new Sql<SdCmdTbl>(Db);
            sql.Where.And<string>(SdCmdTbl.Source_LTH, SqlWhere.Operator.Equal, GetCmdId().Name);
            sql.Where.And<int>(SdCmdTbl.RunStatusI, SqlWhere.Operator.NotEqual, (int)SdCmdTbl.Status.ScopeScriptDeleted);
            sql.AddField(SdCmdTbl.RowId);
            // Takes the value ExecuteScalar returns from the rows with this command id that aren't
            // already Deleted.
            RowId = sql.ExecuteScalar<long>();
        }

        /// <summary>
        /// Subclasses remove their data here; the returned status only appears in the deletion log
        /// text.
        /// </summary>
        public virtual SdCmdTbl.Status OnDeleteFromDb() { return SdCmdTbl.Status.Completed; }

        protected virtual void OnDuplicateCmd(Db db) {}

        public void Log(CmdLogEntry logEntry)
        {
            // Ties the entry to this run's SdCmdTbl row; RowId stays 0 until a starting row was
            // inserted or looked up.
            logEntry.CmdIdFk = RowId;
            logEntry.Write(Db);
        }

        /// <summary>Logs the entry; with prependError its text begins with "Error: ".</summary>
        public void Log(CmdLogEntry logEntry, bool prependError)
        {
            if (prependError) logEntry.Entry = "Error: " + logEntry.Entry;
            Log(logEntry);
        }

        public void Log(Exception ex, bool reportToAlvovio, string info)
        {
            if (reportToAlvovio) ex.ReportToAlvovio(info);
            SdCmdLogTbl.EntryType type = reportToAlvovio ? SdCmdLogTbl.EntryType.ScopeScriptException
                : SdCmdLogTbl.EntryType.ScopeScriptExceptionNotReportedToAlvovio;
            // Logs under a new ObjectName of this command, not the id that GetCmdId builds.
            Log(new CmdLogEntry(new ObjectName(this), type, ex.ToString()));
        }

        public void AddView(SdView view)
        {
            _ViewList.Add(view);
        }

        private ObjectName GetCmdId()
        {
            // Clones so that appending the name never changes the ObjectName held in Source.
            ObjectName cmdSource = Source.Clone();
            if (AddNameToSource)
            {
                string name = Name;
                // With no Name, the script root's source name is used: for "Set.Check.xaml",
                // splitting on dots gives the second-to-last part, "Check"; other names fall back
                // to the root's FunctionName.
                if (string.IsNullOrEmpty(name))
                {
                    try
                    {
                        name = GetScriptRoot().Source.Name;
                        if (name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] endDirNames = name.Split('.');
                            name = endDirNames[endDirNames.Length - 2];
                        }
                        else
                            name = GetScriptRoot().Source.FunctionName;
                    }
                    catch (Exception)
                    {
                        // don't give up, just don't set this property
                    }
                }
                // If the lookup throws, the name as it stood is appended anyway.
                cmdSource.AppendToFunctionName(name);
            }
            return cmdSource;
        }

        // Write all remaining data to DB.
        protected virtual void Done(SdCmdTbl.Status status)
        {
            // A command that finished while still marked Running counts as Completed.
            if (status == SdCmdTbl.Status.Running)
            {    
                status = SdCmdTbl.Status.Completed;
            }

            // The status is cached before any write, so it stands even if the database update
            // below fails.
            _CmdStatus = status;

            if (LogCmds != null)
                LogCmds.Write();

            try
            {
                // The row update and the done log entry share one transaction; a DbException is
                // swallowed, other exceptions propagate.
                Sql.TransactionBegin(Db);

                Sql<SdCmdTbl> sql = new Sql<SdCmdTbl>(Db);
                sql.AddField(SdCmdTbl.EndTime_LTH, DateTime.Now);
                sql.AddField(SdCmdTbl.RunStatus_LTH, status.Append());
                sql.AddField(SdCmdTbl.RunStatusI, (int)status);
                sql.Where.And<long>(SdCmdTbl.RowId, SqlWhere.Operator.Equal, RowId);
                sql.Update(DbException.Throw.Yes);
                new SdCmdLog(RowId, GetCmdId(), SdCmdLogTbl.EntryType.ScopeScriptDone, "Status: " + status.ToString()).Write(Db);

                Sql.TransactionEnd(Db);
            }
            catch (DbException) { }
        }

        private void WriteCmdStarting()
        {
            ObjectName cmdId = GetCmdId();
            
            Sql<SdCmdTbl> sql = new Sql<SdCmdTbl>(Db);
            sql.AddField(SdCmdTbl.Source_LTH, cmdId.Name);
            // The row starts with the status just decided, which is Running on both paths that
            // call this.
            sql.AddField(SdCmdTbl.RunStatus_LTH, _CmdStatus.Append());
            sql.AddField(SdCmdTbl.RunStatusI, (int)_CmdStatus);
            sql.AddField(SdCmdTbl.StartTime_LTH, DateTime.Now);
            try
            {
                // If the insert fails, RowId keeps its previous value and the starting log entry
                // is still written.
                RowId = sql.Insert(DbException.Throw.Yes);
            }
            catch (Exception) { }

            new SdCmdLog(RowId, cmdId, SdCmdLogTbl.EntryType.ScopeScriptStarting, "Starting script cmd " + cmdId.Name).Write(Db);
        }

        protected void CheckForCancel()
        {
            if(BackgroundWorker!=null)
                BackgroundWorker.CheckForCancel();
        }

        private void DeleteDone(SdCmdTbl.Status status)
        {
            // The passed status only goes into the log text; the row itself is always set to
            // ScopeScriptDeleted.
            if (status == SdCmdTbl.Status.Running)
            {    
                status = SdCmdTbl.Status.Completed;
            }

            _CmdStatus = status;

            if (LogCmds != null)
                LogCmds.Write();

            try
            {
                Sql.TransactionBegin(Db);
                Sql<SdCmdTbl> sql = new Sql<SdCmdTbl>(Db);
                sql.AddField(SdCmdTbl.RunStatus_LTH, SdCmdTbl.Status.ScopeScriptDeleted.Append());
                sql.AddField(SdCmdTbl.RunStatusI, (int)SdCmdTbl.Status.ScopeScriptDeleted);
                sql.Where.And<long>(SdCmdTbl.RowId, SqlWhere.Operator.Equal, RowId);
                sql.Update(DbException.Throw.Yes);
                new SdCmdLog(RowId, GetCmdId(), SdCmdLogTbl.EntryType.ScopeScriptDone, string.Format("Deleted data from database with a status: {0}", status)).Write(Db);


                Sql.TransactionEnd(Db);
            }
            catch (DbException) { }
        }

        private void CreateScriptProgress()
        {
            // A per-script controller exists only when the worker reports progress; the helpers
            // below then update it alongside the global ScGlobal.ProgressSubItem.
            if (BackgroundWorker == null || !BackgroundWorker.WorkerReportsProgress)
            {
                ScriptProgress = null;
                return;
            }

            ScriptProgress = new ProgressController(BackgroundWorker, "Script");
        }

        protected void ResetProgress(Help.ProgressModeType mode, LtStringEx operation, long? range = null, int update_step = 1)
        {
            ScGlobal.ProgressSubItem.Reset(mode, operation, range, update_step);
            if (ScriptProgress != null)
                ScriptProgress.Reset(mode, operation.Text, range ?? 0, update_step);
        }

        protected void IncrementProgress()
        {
            ScGlobal.ProgressSubItem.Increment();
            if (ScriptProgress != null)
                ScriptProgress.Increment();
        }

        protected void IncrementProgress(string message, bool translate=true)
        {
            ScGlobal.ProgressSubItem.Increment(message, translate);
            if (ScriptProgress != null)
                ScriptProgress.Increment(message, translate);
        }
        
        protected void SetProgressOperation(string operation)
        {
            ScGlobal.ProgressSubItem.UpdateOperation(operation);
            if (ScriptProgress != null)
                ScriptProgress.OperationLTID = operation;
        }

        protected void SetProgressMessage(string message, bool translate=true)
        {
            ScGlobal.ProgressSubItem.Update(message, translate);
            if (ScriptProgress != null)
            {
                // translate chooses between a text id and plain text on the script controller.
                if(translate)
                    ScriptProgress.MessageLTID = message;
                else
                    ScriptProgress.Message = message;
            }
        }

        protected void SetProgressCountLTID(string count_ltid)
        {
            ScGlobal.ProgressSubItem.ItemCountStr = (LtStringEx)count_ltid;
            if (ScriptProgress != null)
                ScriptProgress.ProgressLTID = count_ltid;
        }

        protected void SetProgressRange(long range)
        {
            ScGlobal.ProgressSubItem.SetMaxValue(range);
            if (ScriptProgress != null)
                ScriptProgress.Range = range;
        }

        protected void SetProgressValue(long value)
        {
            ScGlobal.ProgressSubItem.SetValue(value);
            if(ScriptProgress != null)
                ScriptProgress.Value = value;
        }
    }
}
