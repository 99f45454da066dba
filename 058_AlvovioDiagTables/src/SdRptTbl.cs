namespace Alvovio.Diag.Tables
{
    using System;
    using Alvovio.Diag.Database;
    using Alvovio.Diag.Framework;

    /// <summary>
    /// Table schema for report rows; the Fields order and attributes define the columns and
    /// indexes.
    /// </summary>
    public class SdRptTbl : Table
    {
        private const string _tableName = "SdRptTbl";

        // Returns the name of this table
        public new static string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Each member's FieldEnum attribute gives the column type and index; Source is the primary
        /// index.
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
        /// Bit values rise with how good a state is, from Error = 1 to Ok = 8, so numeric
        /// comparison ranks severity, as UpdateStatus depends on; All = -1 sets every bit.
        /// </summary>
        [Flags]
        public enum StatusType
        {
            Error = 0x0001,
            Warning = 0x0002,
            NoData = 0x0004,
            Ok = 0x0008,
            Information = 0x0010,
            HasNotRun = 0x0020,
            DoNotSave = 0x0040,
            DoNotDisplay = 0x0080,
            All = -1,
            // names callers use for the values above
            None = 0, Default = None, Indeterminate = None, NONE = None, NotAssigned = None, NotSet = None,
            SD_NOTSET = None, Unspecified = None, zero = None, Abnormal = Error, AdminNeg = Error,
            Alert = Error, Bad = Error, BadFile = Error, BadStatus = Error, CRITICAL = Error, Critical = Error,
            ERROR = Error, ExpiredRed = Error, FAILURE = Error, Fail = Error, Failed = Error, Failure = Error,
            High = Error, HurtMe = Error, Incorrect_LT = Error, InternalError = Error,
            InternalScriptFailure = Error, Interrupted = Error, Invalid = Error, NoDataError = Error,
            NoLicense = Error, NotLicensed = Error, Problem = Error, Risk = Error, SD_ERROR = Error,
            ScriptError = Error, StError = Error, Unexpected = Error, UpdateFailed_LT = Error, Virus = Error,
            error = Error, kError = Error, misconfigured = Error, AdditionalCheckNeeded = Warning,
            CAUTION = Warning, Change = Warning, Degraded = Warning, ExpiringSoon = Warning, FIX = Warning,
            Fix = Warning, Highlight = Warning, Iffy = Warning, Investigate = Warning,
            InvestigateFile = Warning, LowerStatus = Warning, NotSupported = Warning, Partial = Warning,
            RequiresAttention = Warning, SD_WARNING = Warning, StWarning = Warning, SummaryWarning = Warning,
            Suspect = Warning, Unsupported = Warning, WARNING = Warning, Warn = Warning, WarnUser = Warning,
            Warning_LT = Warning, kWarning = Warning, warning = Warning, Inconclusive = NoData, NA = NoData,
            NODATA = NoData, NOINFORMATION = NoData, NORESULT = NoData, NOT_APPLICABLE = NoData,
            NOT_PRESENT = NoData, NO_RESULTS = NoData, Na = NoData, NoDataFound = NoData, NoData_LT = NoData,
            NoFile = NoData, NoInfo = NoData, NoKb = NoData, NotApplicable = NoData, NotApplicable_LT = NoData,
            NotAvailable = NoData, NotCollected = NoData, NotCompared = NoData, NotInstalled = NoData,
            NotPresent = NoData, SD_NA = NoData, UNAVAILABLE = NoData, UNDEF = NoData, UNKNOWN = NoData,
            Undefined = NoData, Undefined_LT = NoData, Unknown = NoData, unknown = NoData, COMPLETE = Ok,
            COMPLETED = Ok, Complete = Ok, Completed = Ok, Correct_LT = Ok, Done = Ok, ExpiringNotSoon = Ok,
            Fixed = Ok, Good = Ok, GoodStatus = Ok, Healthy = Ok, NORMAL = Ok, NoExpirationDate = Ok,
            NoIssue = Ok, Normal = Ok, OK = Ok, Okay = Ok, PASS = Ok, Pass = Ok, Passed = Ok, SD_OK = Ok,
            StOk = Ok, Success = Ok, WorkingAsExpected = Ok, Yes = Ok, ok = Ok, success = Ok,
            AUDIT = Information, Columnsonly = Information, Context = Information, Data = Information,
            FYI = Information, INFORMATION = Information, INFORMATIONAL = Information, Info = Information,
            Informational = Information, Internal = Information, Milestone = Information,
            MyCmdDontChange = Information, Neutral = Information, No = Information, Noted = Information,
            Ping_Function = Information, Title = Information, info = Information, DISABLE = HasNotRun,
            FILTER = HasNotRun, Ignore = HasNotRun, Ignored = HasNotRun, NotChecked = HasNotRun,
            NotRun = HasNotRun, NotStarted = HasNotRun, NotStartedYet = HasNotRun, NotTested = HasNotRun,
            OMITTED = HasNotRun, Pending = HasNotRun, Removed = HasNotRun, SKIP = HasNotRun, Skip = HasNotRun,
            Skipped = HasNotRun, Unchecked = HasNotRun, Unused = HasNotRun, Hidden = DoNotDisplay, all = All,
        }

        /// <summary>
        /// Returns whichever status has the smaller number: UpdateStatus(Ok, Warning) gives Warning
        /// (2 &lt; 8), and UpdateStatus(Error, Ok) stays Error.
        /// </summary>
        public static StatusType UpdateStatus(StatusType oldStatus, StatusType newStatus)
        {
            return newStatus >= oldStatus ? oldStatus : newStatus;
        }
        #endregion

        /// <summary>
        /// Matches only single values; a combined flag value or any status without an icon gives an
        /// empty string.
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
