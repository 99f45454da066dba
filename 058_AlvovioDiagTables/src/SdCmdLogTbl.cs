using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Schema for the command log. EntryType is stored both as an int (EntryTypeI) and as text
    /// (EntryType_LTH).
    /// </summary>
    public class SdCmdLogTbl : Table
    {
        /// <summary>
        /// These indicate potential issues with executing commands
        /// </summary>
        public enum EntryType : int
        {
            DbError,
            CmdDebug,
            CmdStart,
            CmdDone,
            CmdDup,
            CmdError,
            /// <summary>
            /// Marked obsolete as an error, so any use fails to compile. It still holds its slot so
            /// later values keep their numbers.
            /// </summary>
            [Obsolete("Use CmdExceptionReported or CmdExceptionNotReported to indicate if the exception was reported to Alvovio using the Exception.ToAlvovio() method", true)]
            CmdException,
            CmdInfo,
            CmdSetToNotRun,
            DataNotCollected,
            ScriptFileLoad,
            ScriptFileDone,
            ScriptFileNotLoaded,
            CmdStatusDoNotSave,
            ScriptFileDup, 
            ScanCanceled,
            FixStart,
            FixException,
            FixError,
            FixDone,
            CmdExceptionReported,
            CmdExceptionNotReported,
            /// <summary>
            /// Stored as an int, so new entry types must be added at the end. Otherwise saved rows
            /// would read back as different types.
            /// </summary>
            CmdNotRunByOs,
            // the names the Windows collectors use, each the same as the one it is set to
            Info = CmdInfo, CommandError = CmdError, ERROR = CmdError,
            // Names the threat scans log with, for the stored types above.
            StartNewSection = CmdStart,
            Information = CmdInfo,
            Detail = CmdDebug,
            Error = CmdError,
            Failure = CmdError,
            // the names the Linux collectors log their start and end with
            Started = CmdStart, Begin = CmdStart, Completed = CmdDone, End = CmdDone,
            Status = CmdInfo, // RHC_InternetConnection's progress notes
            // the Selsarex definition-date formatters log a value they could not read with this
            Warn = DataNotCollected, Warning = DataNotCollected, Register = CmdExceptionNotReported,
            // the names the SEPAnalyzer scan logs with: its start and end, its failures, a row it could not load, a timeout noted
            START = CmdStart, END = CmdDone, FatalError = CmdError, UnrecoverableError = CmdError, XiIssue = CmdError,
            // 037's Exchange commands and reports (Exception: logged after ReportToAlvovio)
            Exception = CmdExceptionReported, CommandFailure = CmdError, INFORMATION = CmdInfo,
            // the SSR collectors log a caught exception with this
            Stopped = CmdError,
            // the BackupExec collectors and reports log their failures and caught exceptions with these
            ScriptFormatError = CmdError, ProgramFailure = CmdError, InternalException = CmdExceptionNotReported, InfoException = CmdInfo,
            // the EV collectors' names
            Errors = CmdError, Fatal = CmdError, UNEXPECTED = CmdExceptionNotReported, Warnings = DataNotCollected, Summary = CmdInfo,
            ExpectedOther = DataNotCollected, Output = CmdInfo, Debug = CmdDebug,
            // Syvenor's debug switch
            SD_FAILURE = CmdError,
            // the report page's autofix entries (051 ReportModel, ReportDataAutofix)
            BeginAutoFix = FixStart,
            AutofixAttempt = FixStart,
            EndAutoFix = FixDone,
            AutofixPerformed = FixDone,
            AutofixException = FixException,
            AutofixError = FixError,
            AdminPrivRequired = FixError,
            // the EV configuration and flow-document pages log their failures with these
            AppErrMsg = CmdError, Err = CmdError,
            // 059's debug-actions window logs a failed action with this
            Failed = CmdError,
            // 042's collectors: a progress note, a skipped check, a traced error
            Progress = CmdInfo, Skip = CmdSetToNotRun, TraceError = CmdError,
            // 002's data collection notes a collector's progress with this
            Collector = CmdInfo,
            // 032's file and command collectors: an internal error, a detailed or other note, an exception
            INTERNAL_ERRORMSG = CmdError, DetailedInfo = CmdInfo, Other = CmdInfo, EXCEPTIONMSG = CmdExceptionNotReported,
            // 047's script engine: a script starting, done, not run or not for this OS, a duplicate call, its exceptions
            ScopeScriptStarting = CmdStart, ScopeScriptDone = CmdDone, ScopeScriptNotRun = CmdSetToNotRun, ScopeScriptCanRunFalse = CmdSetToNotRun, ScopeScriptNotSupported = CmdNotRunByOs, ScopeScriptDuplicateCall = CmdDup, ScopeScriptException = CmdExceptionReported, ScopeScriptUnhandledException = CmdExceptionReported, ScopeScriptExceptionNotReportedToAlvovio = CmdExceptionNotReported,
            // 047's script files: one loading, done, a duplicate, one not loaded, a cancelled scan, a reason noted
            ScopeRunningScriptResource = ScriptFileLoad, StartScriptFile = ScriptFileLoad, ScopeRunningScriptResourceFinished = ScriptFileDone, EndScriptFile = ScriptFileDone, ScopeDuplicateScriptResource = ScriptFileDup, WriteError = ScriptFileNotLoaded, ScriptCancelled = ScanCanceled, REASON = CmdInfo,

        };
        private const string _tableName = "SdCmdLogTbl";
        new public static string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public static Field CmdIdFk
        {
            get
            {
                return new Field(_tableName, Fields.CmdIdFk);
            }
        }

        public static Field Time_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Time_LTH);
            }
        }
        public static Field EntryTypeI
        {
            get
            {
                return new Field(_tableName, Fields.EntryTypeI);
            }
        }

        public static Field EntryType_LTH
        {
            get
            {
                return new Field(_tableName, Fields.EntryType_LTH);
            }
        }

        public static Field Entry_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Entry_LTH);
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
        /// Member order sets each column's integer value. Keep it in step with the SdCmdLog
        /// property attributes.
        /// </summary>
        public enum Fields : int
        {
            [FieldEnumAttribute(FieldType.Long, FieldIndex.Indexed)]
            CmdIdFk,
            [FieldEnumAttribute(FieldType.DateString)]
            Time_LTH,
            [FieldEnumAttribute(FieldType.Int)]
            EntryTypeI,
            [FieldEnumAttribute(FieldType.String)]
            EntryType_LTH,
            [FieldEnumAttribute(FieldType.String)]
            Entry_LTH,
            [FieldEnumAttribute(FieldType.String)]
            Source_LTH,
        }
    }
}
