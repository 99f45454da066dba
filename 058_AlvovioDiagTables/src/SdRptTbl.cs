/*
 * Describes the SdRptTbl table. The Fields enum fixes the order of the columns, and its FieldEnum
 * attributes give each column's type and index. Each static Field property builds a column
 * reference used in SqlWhere and Sql queries. StatusType gives each result state a bit value plus
 * many alias names. UpdateStatus merges two states by numeric order, and MapStatusToIcon picks an
 * image for the five main states.
 */
namespace Alvovio.Diag.Tables
{
    using System;
    using Alvovio.Diag.Database;
    using Alvovio.Diag.Framework;

    public class SdRptTbl : Table
    {
        /// <summary>
        /// Shared by ToString and every Field property, so it is the only place the table name is
        /// spelled out.
        /// </summary>
        private const string _tableName = "SdRptTbl";

        // Returns the name of this table
        public new static string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// RowId is 0 and each later member is one more than the last, so inserting a member in the
        /// middle renumbers every column after it. Source is the primary index; ShortNameFK and
        /// ForProductFK are secondary indexes.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.RowId)]
            RowId = 0,
            [FieldEnum(FieldType.String, FieldIndex.Primary)]
            Source,
            [FieldEnum(FieldType.String, FieldIndex.Secondary)]
            ShortNameFK,
            [FieldEnum(FieldType.String, FieldIndex.Secondary)]
            ForProductFK, // foreign key 
            [FieldEnum(FieldType.Int32)]
            StatusI,
            [FieldEnum(FieldType.String)]
            Status_LTHD,
            [FieldEnum(FieldType.String)]
            Title_LTHD,
            [FieldEnum(FieldType.String)]
            TitleForReporting,
            /// <summary>
            /// CategoryI and Category_LTHD store a category as a number and as text, both bound to
            /// SdRpt.Category.
            /// </summary>
            [FieldEnum(FieldType.Int32)]
            CategoryI,
            [FieldEnum(FieldType.String)]
            Category_LTHD,
            [FieldEnum(FieldType.Int64)]
            RptInfoRowId,
            [FieldEnum(FieldType.Int64)]
            RptShGridRowId,
        }

        public SdRptTbl.Fields Columns { get; private set; }

        #region *Field inlines
        /// <summary>
        /// Each getter makes a new Field naming this table and column on every read.
        /// </summary>
        public static Field RowId
        {
            get { return new Field(_tableName, Fields.RowId); }
        }

        public static Field Source
        {
            get { return new Field(_tableName, Fields.Source); }
        }

        public static Field ShortNameFK
        {
            get { return new Field(_tableName, Fields.ShortNameFK); }
        }

        public static Field ForProductFK
        {
            get { return new Field(_tableName, Fields.ForProductFK); }
        }

        public static Field StatusI
        {
            get { return new Field(_tableName, Fields.StatusI); }
        }

        public static Field Status_LTHD
        {
            get { return new Field(_tableName, Fields.Status_LTHD); }
        }

        public static Field Title_LTHD
        {
            get { return new Field(_tableName, Fields.Title_LTHD); }
        }

        public static Field TitleForReporting
        {
            get { return new Field(_tableName, Fields.TitleForReporting); }
        }

        public static Field CategoryI
        {
            get { return new Field(_tableName, Fields.CategoryI); }
        }

        public static Field Category_LTHD
        {
            get { return new Field(_tableName, Fields.Category_LTHD); }
        }

        public static Field RptInfoRowId
        {
            get { return new Field(_tableName, Fields.RptInfoRowId); }
        }

        public static Field RptShGridRowId
        {
            get { return new Field(_tableName, Fields.RptShGridRowId); }
        }

        #endregion

        #region StatusType

        /// <summary>
        /// Every alias shares its value with a base state, so code that tests Pass or Failed sees
        /// Ok or Error.
        /// </summary>
        [Flags]
        public enum StatusType
        {
            // Other names the checks use for the states below (a status shows by any one of its
            // names).
            Fail = Error, Failed = Error, Failure = Error, FAILURE = Error, ERROR = Error, error = Error, SD_ERROR = Error,
            StError = Error, kError = Error, Critical = Error, Bad = Error, BadStatus = Error, BadFile = Error,
            Fatal = Error, Red = Error, InternalError = Error, Internal = Error, InternalScriptFailure = Error, Incorrect_LT = Error,
            UpdateFailed_LT = Error, Abnormal = Error, Virus = Error, ExpiredRed = Error, HurtMe = Error,
            RequiresAttention = Error, Risk = Error, High = Error, Invalid = Error, Unexpected = Error, NoDataError = Error,
            NotLicensed = Error, NoLicense = Error, misconfigured = Error,
            Alert = Warning, Yellow = Warning, Warn = Warning, WARNING = Warning, warning = Warning, SD_WARNING = Warning, kWarning = Warning, StWarning = Warning,
            Warning_LT = Warning, CAUTION = Warning, Iffy = Warning, Investigate = Warning, InvestigateFile = Warning,
            Partial = Warning, Problem = Warning, AdminNeg = Warning, ExpiringSoon = Warning, SummaryWarning = Warning,
            WarnUser = Warning, AdditionalCheckNeeded = Warning, LowerStatus = Warning, Change = Warning, NotSupported = Warning,
            Unsupported = Warning, Highlight = Warning,
            NODATA = NoData, NoData_LT = NoData, NoDataFound = NoData, NOINFORMATION = NoData, NoInfo = NoData, StNoData = NoData,
            Grey = NoData, Unknown = NoData, unknown = NoData, UNKNOWN = NoData, UNAVAILABLE = NoData, NotAvailable = NoData, NotCollected = NoData,
            NO_RESULTS = NoData, NORESULT = NoData, NoFile = NoData, Undefined = NoData, Undefined_LT = NoData, UNDEF = NoData,
            Indeterminate = NoData, Inconclusive = NoData, ScriptError = NoData, NotCompared = NoData, NotChecked = NoData, Unchecked = NoData,
            NotTested = NoData, NotInstalled = NoData, NotPresent = NoData, NOT_PRESENT = NoData, NotAssigned = NoData,
            MessageGood = Ok, Pass = Ok, PASS = Ok, Passed = Ok, OK = Ok, ok = Ok, Okay = Ok, SD_OK = Ok, StOk = Ok, Good = Ok, GoodStatus = Ok,
            Healthy = Ok, NORMAL = Ok, Normal = Ok, Success = Ok, success = Ok, Correct_LT = Ok, WorkingAsExpected = Ok,
            NoIssue = Ok, Yes = Ok, ExpiringNotSoon = Ok, NoExpirationDate = Ok,
            Info = Information, info = Information, INFORMATION = Information, Informational = Information,
            FYI = Information, Noted = Information, Neutral = Information,
            Discovery = Information, Verbose = Information, Context = Information, AUDIT = Information, Milestone = Information, MyCmdDontChange = Information,
            Ping_Function = Information, No = Information,
            NotSet = HasNotRun, SD_NOTSET = HasNotRun, NotRun = HasNotRun, NotStarted = HasNotRun, NotStartedYet = HasNotRun,
            Pending = HasNotRun,
            OMITTED = DoNotDisplay, Hidden = DoNotDisplay,
            Na = NA, NotApplicable = NA, NotApplicable_LT = NA, NOT_APPLICABLE = NA,
            Completed = COMPLETED, Complete = COMPLETED, COMPLETE = COMPLETED, Done = COMPLETED,
            Skip = SKIP, Skipped = SKIP, Ignore = SKIP,
            FIX = Fix,
            all = All,
            Nothing = None, NONE = None, zero = None, Default = None, Title = None, Columnsonly = None, Unused = None, NoKb = None,
            /// <summary>
            /// Each base state is a single bit. UpdateStatus compares these as plain integers, so
            /// Error (1) outranks Warning (2), NoData (4), Ok (8), Information (16) and every
            /// higher value.
            /// </summary>
            Error = 0x0001,
            Warning = 0x0002,
            NoData = 0x0004,
            Ok = 0x0008,
            Information = 0x0010,
            HasNotRun = 0x0020,
            DoNotSave = 0x0040,
            DoNotDisplay = 0x0080,
            /// <summary>
            /// All has every bit set but is the lowest signed value, so UpdateStatus(Error, All)
            /// returns All.
            /// </summary>
            All = -1,
            /// <summary>
            /// Framework states of a whole report: not applicable (skipped), filtered or disabled
            /// (shown as completed), completed, skipped (logged with its reason).
            /// </summary>
            NA = 0x0100,
            FILTER = 0x0200,
            DISABLE = 0x0400,
            COMPLETED = 0x0800,
            SKIP = 0x1000,
            /// <summary>
            /// A fix is available or was made; informational, like Information.
            /// </summary>
            Fix = 0x2000,
            /// <summary>
            /// Suspect through Interrupted lie between Fix and None, so UpdateStatus keeps any of
            /// them over None and Question but gives way to all the lower states.
            /// </summary>
            Suspect = 0x4000,
            Fixed = 0x8000,
            Removed = 0x10000,
            Ignored = 0x20000,
            Degraded = 0x40000,
            Interrupted = 0x80000,
            /// <summary>
            /// No status yet, or any status (a title for every status); above all others but
            /// Question, so UpdateStatus replaces it.
            /// </summary>
            None = 0x100000,
            /// <summary>
            /// A test that asks rather than reports; a report section leaves such tests out.
            /// </summary>
            Question = 0x200000,
            // PELVEZO's checks: a check that failed to run
            TestFail = Error,
            // the status the reproduce page shows while debug logging is on
            Debug = Information,
        }

        /// <summary>
        /// Returns the smaller of the two signed values, and the old one when they are equal. For
        /// example, old Ok (8) with new NoData (4) gives NoData, and old Error with new Ok stays
        /// Error. Combined values such as Warning|Ok (10) are compared as whole numbers, not bit by
        /// bit.
        /// </summary>
        public static StatusType UpdateStatus(StatusType oldStatus, StatusType newStatus)
        {
            return newStatus >= oldStatus ? oldStatus : newStatus;
        }
        #endregion

        /// <summary>
        /// Matches exact values only. An alias such as Pass maps to Ok48.png, but a combination
        /// such as Error|Warning (3), or any other state such as HasNotRun, gives an empty string.
        /// </summary>
        public static string MapStatusToIcon(StatusType status)
        {
            switch (status)
            {
                case StatusType.Ok:
                    return "Ok48.png";
                case StatusType.Warning:
                    return "Warning48.png";
                case StatusType.NoData:
                    return "Unknown48.png";
                case StatusType.Error:
                    return "Error48.png";
                case StatusType.Information:
                    return "Information48.png";
                default:
                    return string.Empty;
            }
        }
    }
}
