using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Per-file scan results: status, where that status came from, reputation link and score.
    /// </summary>
    public class SmrLpFileTbl : Table
    {
        /// <summary>
        /// The numbers are stored in StatusI and used as query filters, so existing values must not
        /// change.
        /// </summary>
        public enum StatusType
        {
            NotTested = 0,
            WaitingRep = 1,
            Good = 2,
            Investigate = 3,
            Bad = 4,
            Submit = 5,
            // Names the SMR code uses: Remove counts as Bad, None as NotTested; the others are
            // stored states of their own.
            Remove = Bad,
            None = NotTested,
            Unknown = 6,
            Error = 7,
            Suspicious = 8,
            TrustedCustom = 9,
            Undetermined = 10,
            Downgraded = 11,
            Resolved = 12,
            Rep = 13,
            Submitted = 14,
            Quarantine = 15,
            Delete = 16,
            // Names the threat list colours use: Clean is Good and Mal is Bad; Spyware is a state of
            // its own.
            Clean = Good,
            Mal = Bad,
            Spyware = 17,
            // Names the threat list, insight and details dialogs use (Fail and Threat are its two
            // investigate states; the PE test names take the scores CombinedSmrItem gives them).
            Approved = Good,
            Rejected = Bad,
            Threat = Investigate,
            Fail = Submit,
            GOOD = Good,
            BAD = Bad,
            UNKNOWN = Unknown,
            NONE = None,
            Hacktool = Investigate,
            Virus = Submit,
            Risk = Bad,
            VeryBad = Investigate,
            NotGood = Bad,
        };

        public enum Fields
        {
            [FieldEnum(FieldType.LongInt)]
            RowId,
            /// <summary>
            /// Unique index, so one row per file.
            /// </summary>
            [FieldEnum(FieldType.Int, FieldIndex.NoDuplicate)]
            FileIdFK,
            [FieldEnum(FieldType.Int)]
            SmrRepIdFK,
            [FieldEnum(FieldType.LongTextHash)]
            FileName_LTH,                        // Full File Name
            [FieldEnum(FieldType.UInt)]
            FileTypeI,
            [FieldEnum(FieldType.LongTextHash)]
            Source_LTHD,
            [FieldEnum(FieldType.UInt)]
            StatusI,
            [FieldEnum(FieldType.LongTextHash)]
            Status_LTHD,                        // SmrLpFileTbl.StatusType
            [FieldEnum(FieldType.UInt)]
            SourceStatusI,
            [FieldEnum(FieldType.LongTextHash)]
            SourceStatus_LTHD,			// SmrLpFileTbl.StatusSourceType
            [FieldEnum(FieldType.UInt)]
            Score_LTH
        }


        /// <summary>
        /// None is 0, and later members count up from it, so inserting a member shifts the stored
        /// numbers.
        /// </summary>
        public enum StatusSourceType
        {
            None = 0,
            Signature,
            Reputation,
            LpaTests,
            // Names the SMR code uses (LpaStatus counts Av as signatures, Trust as reputation).
            Unknown = None,
            Signed = Signature,
            Av = Signature,
            RepDigiSig = Signature,
            Trust = Reputation,
            Tests = LpaTests,
            LPA = LpaTests,
            APPLOG = 4,
            SMR = 5,
        };

        private const string _tableName = "SmrLpFileTbl";

        public new static string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public static Field RowId { get { return new Field(_tableName, Fields.RowId); } }
        public static Field FileIdFK { get { return new Field(_tableName, Fields.FileIdFK); } }
        public static Field SmrRepIdFK { get { return new Field(_tableName, Fields.SmrRepIdFK); } }
        public static Field FileName_LTH { get { return new Field(_tableName, Fields.FileName_LTH); } }
        public static Field FileTypeI { get { return new Field(_tableName, Fields.FileTypeI); } }
        public static Field Source_LTHD { get { return new Field(_tableName, Fields.Source_LTHD); } }
        public static Field StatusI { get { return new Field(_tableName, Fields.StatusI); } }
        public static Field Status_LTHD { get { return new Field(_tableName, Fields.Status_LTHD); } }
        public static Field SourceStatusI { get { return new Field(_tableName, Fields.SourceStatusI); } }
        public static Field SourceStatus_LTHD { get { return new Field(_tableName, Fields.SourceStatus_LTHD); } }
        public static Field Score_LTH { get { return new Field(_tableName, Fields.Score_LTH); } }
    }
}
