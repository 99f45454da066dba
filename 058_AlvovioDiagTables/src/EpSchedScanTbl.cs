/*
 * Defines the EpSchedScanTbl table schema. The Fields enum lists the columns, and each member's
 * FieldEnum attribute gives its column type and index kind. The static properties each pair the
 * table name with one enum member to make a Field that queries can use. The nested EP_OS enum adds
 * a small set of named values beside the schema.
 */
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Tables
{
    public class EpSchedScanTbl : Table
    {
        /// <summary>
        /// One name shared by ToString and every Field getter, so renaming the table here renames
        /// it everywhere in this class.
        /// </summary>
        private const string _tableName = "EpSchedScanTbl";

        /// <summary>
        /// Called on the type and returns the table name; being static, it hides the inherited
        /// instance ToString instead of overriding it.
        /// </summary>
        public static string ToString()
        {
            return _tableName;
        }
        public Fields Columns { get; private set; }

        /// <summary>
        /// All twelve columns are declared with FieldIndex.None, so none of them is marked as a key
        /// or index.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.VarChar, FieldIndex.None)]
            ScanName_LTH,

            /// <summary>
            /// An Int column that sits beside the VarChar EPClientOS_LTH column declared next.
            /// </summary>
            [FieldEnum(FieldType.Int, FieldIndex.None)]
            EPClientOSint_LTH,

            [FieldEnum(FieldType.VarChar, FieldIndex.None)]
            EPClientOS_LTH,

            [FieldEnum(FieldType.Int, FieldIndex.None)]
            ScanNumber_LTH,

            [FieldEnum(FieldType.VarChar, FieldIndex.None)]
            ScanType_LTH,

            [FieldEnum(FieldType.VarChar, FieldIndex.None)]
            ScanState_LTH,

            [FieldEnum(FieldType.VarChar, FieldIndex.None)]
            ScanFrequency_LTH,

            [FieldEnum(FieldType.VarChar, FieldIndex.None)]
            ScanStatus_LTH,

            [FieldEnum(FieldType.VarChar, FieldIndex.None)]
            ScanningInfo_LTH,

            [FieldEnum(FieldType.VarChar, FieldIndex.None)]
            MissedEvents_LTH,

            [FieldEnum(FieldType.VarChar, FieldIndex.None)]
            ScanFiles_LTH,

            [FieldEnum(FieldType.VarChar, FieldIndex.None)]
            ScanDirs_LTH,
        }

        /// <summary>
        /// Each getter builds a new Field on every access, so callers never share one Field
        /// instance.
        /// </summary>
        public static Field ScanName_LTH 
        {
            get { return new Field(_tableName, Fields.ScanName_LTH); }
        }
        public static Field EPClientOSint_LTH
        {
            get { return new Field(_tableName, Fields.EPClientOSint_LTH); }
        }
        public static Field EPClientOS_LTH
        {
            get { return new Field(_tableName, Fields.EPClientOS_LTH); }
        }
        public static Field ScanNumber_LTH
        {
            get { return new Field(_tableName, Fields.ScanNumber_LTH); }
        }
        public static Field ScanType_LTH
        {
            get { return new Field(_tableName, Fields.ScanType_LTH); }
        }
        public static Field ScanState_LTH
        {
            get { return new Field(_tableName, Fields.ScanState_LTH); }
        }
        public static Field ScanFrequency_LTH
        {
            get { return new Field(_tableName, Fields.ScanFrequency_LTH); }
        }
        public static Field ScanStatus_LTH
        {
            get { return new Field(_tableName, Fields.ScanStatus_LTH); }
        }
        public static Field ScanningInfo_LTH
        {
            get { return new Field(_tableName, Fields.ScanningInfo_LTH); }
        }
        public static Field MissedEvents_LTH
        {
            get { return new Field(_tableName, Fields.MissedEvents_LTH); }
        }
        public static Field ScanFiles_LTH
        {
            get { return new Field(_tableName, Fields.ScanFiles_LTH); }
        }
        public static Field ScanDirs_LTH
        {
            get { return new Field(_tableName, Fields.ScanDirs_LTH); }
        }

        /// <summary>
        /// With no explicit values, Windows is 0 and Linux is 1, so reordering these members
        /// changes their numbers.
        /// </summary>
        public enum EP_OS
        {
            Windows,
            Linux,
        }
    }
}
