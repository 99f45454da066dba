using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// One command run. RowId is filled in by the database, since the column is a RowIdPrimaryKey.
    /// </summary>
    public class SdCmd : TableRow<SdCmd, SdCmdTbl>
    {
        [FieldPropertyAttribute(typeof(SdCmdTbl), SdCmdTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldPropertyAttribute(typeof(SdCmdTbl), SdCmdTbl.Fields.StartTime_LTH)]
        public DateTime StartTime { get; set; }

        [FieldPropertyAttribute(typeof(SdCmdTbl), SdCmdTbl.Fields.EndTime_LTH)]
        public DateTime EndTime { get; set; }
        
        [FieldPropertyAttribute(typeof(SdCmdTbl), SdCmdTbl.Fields.RunStatusI, SdCmdTbl.Fields.RunStatus_LTH)]
        public SdCmdTbl.Status RunStatus { get; set; }

        [FieldPropertyAttribute(typeof(SdCmdTbl), SdCmdTbl.Fields.Source_LTH)]
        public ObjectName Source { get; set; }

        /// <summary>
        /// Write the fields in the table to the DB
        /// </summary>
        /// <param name="db">Database to write to</param>
        public static void Write(Db db, ObjectName source, SdCmdTbl.Status runStatus, string logEntry)
        {
            // Writes a command row and one matching log row. The command must be written first so
            // that RowId exists for the log's CmdIdFk.
            SdCmd cmd = new SdCmd();
            cmd.StartTime = DateTime.Now;
            // A command written this way has no duration: the start and end times are the same.
            cmd.EndTime = cmd.StartTime;
            cmd.RunStatus = runStatus;
            cmd.Source = source;
            cmd.Write(db);

            SdCmdLog item = new SdCmdLog() { CmdIdFk = cmd.RowId, Time = cmd.StartTime, EntryType = Convert(runStatus), Entry = logEntry, Source = source };
            item.Write(db);
        }

        /// <summary>
        /// Was the source script RanOk?
        /// </summary>
        /// <param name="source">The script being checked</param>
        /// <returns>True if the source script ran ok</returns>
        public static bool WasRunOk(Db db, string source)
        {
            // Loads every row and filters in memory, with an ordinal, case-sensitive match on the
            // source name. A row with a null Source would throw here.
            int count = LookupList(db).Where(cmd => cmd.Source.ToString().Equals(source) && cmd.RunStatus == SdCmdTbl.Status.RanOk).Count();
            if (count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any status other than RanOk is logged as CmdError, even statuses that are not in the
        /// error list, such as HasNotRun or Deleted.
        /// </summary>
        private static SdCmdLogTbl.EntryType Convert(SdCmdTbl.Status runStatus)
        {
           if(runStatus != SdCmdTbl.Status.RanOk)
               return SdCmdLogTbl.EntryType.CmdError;
           return SdCmdLogTbl.EntryType.CmdDone;
        }
    }

    /// <summary>
    /// Schema for command runs. Status is stored both as an int and as text.
    /// </summary>
    public class SdCmdTbl : Table
    {
        private const string _tableName = "SdCmdTbl";

        new public static string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public static Field RowId
        {
            get
            {
                return new Field(_tableName, Fields.RowId);
            }
        }
        public static Field StartTime_LTH
        {
            get
            {
                return new Field(_tableName, Fields.StartTime_LTH);
            }
        }
        public static Field EndTime_LTH
        {
            get
            {
                return new Field(_tableName, Fields.EndTime_LTH);
            }
        }

        public static Field RunStatusI
        {
            get
            {
                return new Field(_tableName, Fields.RunStatusI);
            }
        }
        public static Field RunStatus_LTH
        {
            get
            {
                return new Field(_tableName, Fields.RunStatus_LTH);
            }
        }
        public static Field Source_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Source_LTH);
            }
        }


        /// <summary>
        /// The different states for a script
        /// </summary>
        public enum Status : int
        {
            HasNotRun,
            CantRun,
            Running,
            RunningCanceled, 
            RanOk,
            RanError,
            RanErrorNotPresent,
            /// <summary>
            /// Obsolete as an error so it cannot be used. It keeps its slot so the later numeric
            /// values stay the same.
            /// </summary>
            [Obsolete("Use RanErrorExceptionReported or RanErrorExceptionNotReported to indicate if the exception was reported to Alvovio using the Exception.ToAlvovio() method", true)]
            RanErrorException,
            RanErrorTimeout,
            RanErrorNotEnoughInfo,
            DuplicateCmd,
            CantRunNoName,
            RanErrorExceptionReported,
            RanErrorExceptionNotReported,
            Deleted,
            /// <summary>
            /// Stored as an int, so new statuses must be added at the end.
            /// </summary>
            CantRunByOs,
            // the names the Windows collectors use, each the same as the one it is set to
            Prepared = HasNotRun, INIT = HasNotRun, Ready = HasNotRun,
            InProgress = Running,
            // the Selsarex and EPMP collectors' and reports' names: a run that went well, one that
            // failed, one that could not run (no product, another OS)
            Collected = RanOk, Succeeded = RanOk, Exists = RanOk, True = RanOk, INFO = RanOk,
            Skip = CantRun, Skipped = CantRun, False = CantRun,
            Ok = RanOk, Success = RanOk, Pass = RanOk, Completed_OK = RanOk, DataCollected = RanOk,
            EXECUTOR_COMPLETED_SUCCESS = RanOk, CompletedButRepliedSuccess = RanOk,
            Error = RanError, CMDERROR = RanError, CMDFAIL = RanError, EXEC_NATIVECMD_ERROR = RanError,
            CompletedButRepliedTransient = RanError,
            CompletedButRepliedException = RanErrorExceptionReported,
            NS = CantRunByOs, Finished = RanOk, Warning = DuplicateCmd, NotFound = RanErrorNotPresent,
            // names the collectors give a run that went well
            OK = RanOk,
            Done = RanOk,
            NA = RanOk,
            SUCCESS = RanOk, // WppDataCollector and ScWpp
            // the names 038's reports end a run with
            Passed = RanOk, normal = RanOk, warning = Warning, Failed = RanError, FailedAboveTheLine = RanError, SystemFailure = RanError, Retry = RanError, MinFlags = RanError,
            // names the EPClient commands and reports return
            Complete = RanOk, Completed = RanOk, Excluded = RanOk, ContinueScan = RanOk,
            Failure = RanError, ExecutionError = RanError, ErrorScan = RanError,
            Exception = RanErrorExceptionNotReported, NoData = RanErrorNotPresent, NotAvailable = RanErrorNotPresent,
            Unknown = RanErrorNotEnoughInfo, NotSupported = CantRunByOs,
            // the names the DLP collectors and reports use
            ReportSuccess = RanOk, PASSED = RanOk, Info = RanOk, ClearNotRequired = HasNotRun,
            ReportFailure = RanError, ERROR = RanError, Fail = RanError, ErrorExecuting = RanError, WARNING = DuplicateCmd,
            ObjectNotFound = RanErrorNotPresent, CredentialInvalid = RanErrorNotEnoughInfo,
            // 037's Exchange products and reports (ROM: a completed run), 048's server info (NoExecution: not run)
            SKIP = CantRun, Good = RanOk, NoDataError = RanErrorNotPresent, SystemError = RanError, ROM = RanOk, NoExecution = HasNotRun,
            Na = NA,
            // the SSR text conversion: a file converted (Problem), none to convert (Nothing), an exception (Stopped)
            Problem = RanOk, Nothing = RanOk, Stopped = RanError,
            // the BackupExec collectors and reports: not run yet, a run that went well, a component not installed, a bad result, a warning
            Idle = HasNotRun, UnSet = HasNotRun, success = RanOk, COMP_NOT_INSTALLED = CantRun, BadResult = RanError, Warn = Warning,
            PassedWarning = Warning,
            // EPConsole's collector and reports
            InsufficientPrivs = RanErrorNotEnoughInfo, NoError = RanOk, OKOutputCollected = RanOk,
            // the EV collectors' and reports' names: a run that went well, one that failed, one that could not run, one that timed out or was stopped
            Successful = RanOk, STATUS_EXECUTED = RanOk, DbNotFound = RanErrorNotPresent, NotApplicable = CantRun, NoTarget = CantRun, STATUS_NOT_EXECUTED = HasNotRun, AccessDenied = RanError, Corrupt = RanError, FailedOther = RanError, Fatal = RanError, FatalError = RanError, CollectionFailed = RanError, STATUS_INTERNAL_ERROR = RanError, UnexpectedError = RanErrorExceptionNotReported, STATUS_TIMEOUT = RanErrorTimeout, Aborted = RunningCanceled,
            // PELVEZO's formatters, debug actions and reports: a formatter's run, an action not started, running
            // or done, a collector not run yet, a check that cannot run on the product's version, a report that
            // ran and found a problem
            Cmd_Success = RanOk, Cmd_Error = RanError, NotTaken = HasNotRun, InProcess = Running, INITED = HasNotRun, RUNNING = Running, COMPLETE = RanOk, Pending = HasNotRun, Enum_Incomplete_UnsupportedVersion = CantRun, Completed_FoundProblem = RanOk,
            // Syvenor's formatters and collectors: done, a value or log that is not there, a run that failed
            SD_COMPLETED = RanOk, LowerStatus = RanErrorNotPresent, Invalid = RanErrorNotPresent, FailedToRun = RanError,
            UncaughtException = RanErrorExceptionNotReported,
            Incomplete = RanError,
            // the EPClient debug actions' names: not yet run, running
            NotStarted = HasNotRun,
            Started = Running,
            // 042's collectors and delete actions: a run that went well, one that failed, one loading, an inactive delete
            EndOk = RanOk, Okay = RanOk, EndError = RanError, WithIssues = RanError, CompletedButRepliedIncomplete = RanError, CompletedButRepliedError = RanError, ERR_UNKNOWN = RanError, TRACE_SCRIPT_ERROR = RanError, Loading = Running, Inactive = CantRun,
            // 032's file and command collectors: not run yet, an exception, a file with no result
            NotRan = HasNotRun, NOT_RUN = HasNotRun, EXCEPTION = RanErrorExceptionReported, NoResult = RanErrorNotPresent,
            // 047's script engine: a script deleted, stopped, a duplicate call, an unhandled failure, not run or not for this OS, a bad or stopped script file
            ScopeScriptDeleted = Deleted, ScopeScriptTerminated = RunningCanceled, ScopeScriptDuplicateCall = DuplicateCmd, UnhandledFailure = RanErrorExceptionReported, ScopeScriptNotRun = CantRun, ScopeScriptNotSupported = CantRunByOs, StoppedByError = RanError, BadScript = RanError,
            // 047's framework and script-file delete: a test run, a skipped script, a script with no name, a delete completed
            TEST = RanOk, SKIPPED = CantRun, IllegalArgument = CantRunNoName, SuccessCompleted = RanOk,
            // 055's definition collectors: a collection in progress, a folder to delete
            INPROGRESS = Running, Delete = Deleted,
        };

        /// <summary>
        /// An error status is never replaced by a non-error one, so the first failure sticks. For
        /// example, old RanError with new RanOk gives RanError. Old RanOk with new RanErrorTimeout
        /// gives RanErrorTimeout. If both are errors, the newer one wins.
        /// </summary>
        public static Status UpdateStatus(Status oldStatus, Status newStatus)
        {
            if (oldStatus == newStatus)
                return oldStatus;

            if (IsError(newStatus))
                return newStatus;

            if (!IsError(oldStatus))
                return newStatus;

            return oldStatus;
        }

        private static List<Status> _ErrorStatuses;

        /// <summary>
        /// Only statuses added to _ErrorStatuses count as errors. CantRun, RunningCanceled and
        /// DuplicateCmd are not errors.
        /// </summary>
        public static bool IsError(Status status)
        {
            return _ErrorStatuses.Contains(status);
        }

        /// <summary>
        /// The static constructor fills the error list before IsError or UpdateStatus can run.
        /// </summary>
        static SdCmdTbl()
        {
            _ErrorStatuses = new List<Status>();
            _ErrorStatuses.Add(Status.RanError);
            _ErrorStatuses.Add(Status.RanErrorNotPresent);
            _ErrorStatuses.Add(Status.RanErrorTimeout);
            _ErrorStatuses.Add(Status.RanErrorNotEnoughInfo);
            _ErrorStatuses.Add(Status.CantRunNoName);
            _ErrorStatuses.Add(Status.RanErrorExceptionReported);
            _ErrorStatuses.Add(Status.RanErrorExceptionNotReported);
        }

        public enum Fields : int
        {
            [FieldEnumAttribute(FieldType.RowIdPrimaryKey)]
            RowId,
            [FieldEnumAttribute(FieldType.DateString)]
            StartTime_LTH,
            [FieldEnumAttribute(FieldType.DateString)]
            EndTime_LTH,
            [FieldEnumAttribute(FieldType.Int, FieldIndex.Indexed)]
            RunStatusI,
            [FieldEnumAttribute(FieldType.String)]
            RunStatus_LTH,
            [FieldEnumAttribute(FieldType.String, FieldIndex.Indexed)]
            Source_LTH,
        }
    }
}
