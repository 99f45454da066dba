/*
 * Declares BEDB_PDDEConfigTbl, a sixteen-column table description, and the row class
 * BEDB_PDDEConfig, which maps one C# property onto each column. The table supplies its name, a
 * Fields enum annotated with FieldType and FieldIndex, and static Field accessors. The row class
 * refers to those enum members through FieldProperty attributes and passes itself and the table
 * type to TableRow. Renaming or removing an enum member therefore breaks both the accessor and the
 * matching row attribute at compile time.
 */
using Alvovio.Diag.Framework;
using System;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Row type for BEDB_PDDEConfigTbl. The generic arguments name this row class first and its
    /// table class second.
    /// </summary>
    public class BEDB_PDDEConfig
        : TableRow<BEDB_PDDEConfig, BEDB_PDDEConfigTbl>
    {
        /// <summary>
        /// Each int property here points at a Numeric column and each string property at a Text
        /// column. A new property keeps that pattern by matching its C# type to the FieldType
        /// declared in the enum.
        /// </summary>
        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_PDDEConfigurationID_LTH)]
        public int PDDEConfigurationID { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_PDDEConfigurationGuid_LTH)]
        public string PDDEConfigurationGuid { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_MediaServerID_LTH)]
        public int MediaServerID { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_OSTServerID_LTH)]
        public int OSTServerID { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_VirtualDiskID_LTH)]
        public int VirtualDiskID { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_StoragePath_LTH)]
        public string StoragePath { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_DatabasePath_LTH)]
        public string DatabasePath { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_LogPath_LTH)]
        public string LogPath { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_LogRetentionDays_LTH)]
        public int LogRetentionDays { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_LogLevel_LTH)]
        public int LogLevel { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_WarningThreshold_LTH)]
        public int WarningThreshold { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_LowThreshold_LTH)]
        public int LowThreshold { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_VeryLowThreshold_LTH)]
        public int VeryLowThreshold { get; set; }

        /// <summary>
        /// NeedsCompaction is held as an int, matching its Numeric column, not as a bool.
        /// </summary>
        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_NeedsCompaction_LTH)]
        public int NeedsCompaction { get; set; }

        /// <summary>
        /// Credentials is an ordinary string property bound to a Text column, declared the same way
        /// as the path and name columns.
        /// </summary>
        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_Credentials_LTH)]
        public string Credentials { get; set; }

        [FieldProperty(typeof(BEDB_PDDEConfigTbl), BEDB_PDDEConfigTbl.Fields.BEDB_PDDEConfig_ServerName_LTH)]
        public string ServerName { get; set; }
    }

    /// <summary>
    /// Table definition for BEDB_PDDEConfigTbl. It holds the name, the column enum, the Columns
    /// property and the Field accessors, but no row values.
    /// </summary>
    public class BEDB_PDDEConfigTbl
        :Table
    {
        #region private const methods
        /// <summary>
        /// Read by ToString and by all sixteen Field accessors.
        /// </summary>
        private const string _tableName = "BEDB_PDDEConfigTbl";
        #endregion

        #region public methods
        /// <summary>
        /// Static and declared new, so the table name can be read from the type without creating an
        /// instance.
        /// </summary>
        public static new String ToString() { return _tableName; }
        #endregion

        #region Public Const methods
        /// <summary>
        /// Sixteen columns numbered 0 to 15 in declaration order. For example,
        /// BEDB_PDDEConfig_LogRetentionDays_LTH is 8 and BEDB_PDDEConfig_ServerName_LTH is 15.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// PDDEConfigurationID is the single Unique column. The next two, the Text Guid and the
            /// Numeric MediaServerID, are both marked Primary, so Primary here spans columns of
            /// different types.
            /// </summary>
            [FieldEnum(FieldType.Numeric, FieldIndex.Unique)]
            BEDB_PDDEConfig_PDDEConfigurationID_LTH = 0,
            [FieldEnum(FieldType.Text, FieldIndex.Primary)]
            BEDB_PDDEConfig_PDDEConfigurationGuid_LTH,
            [FieldEnum(FieldType.Numeric, FieldIndex.Primary)]
            BEDB_PDDEConfig_MediaServerID_LTH,
            [FieldEnum(FieldType.Numeric)]
            BEDB_PDDEConfig_OSTServerID_LTH,
            [FieldEnum(FieldType.Numeric)]
            BEDB_PDDEConfig_VirtualDiskID_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_PDDEConfig_StoragePath_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_PDDEConfig_DatabasePath_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_PDDEConfig_LogPath_LTH,
            [FieldEnum(FieldType.Numeric)]
            BEDB_PDDEConfig_LogRetentionDays_LTH,
            [FieldEnum(FieldType.Numeric)]
            BEDB_PDDEConfig_LogLevel_LTH,
            /// <summary>
            /// The three threshold columns sit together as Numeric values 10, 11 and 12.
            /// </summary>
            [FieldEnum(FieldType.Numeric)]
            BEDB_PDDEConfig_WarningThreshold_LTH,
            [FieldEnum(FieldType.Numeric)]
            BEDB_PDDEConfig_LowThreshold_LTH,
            [FieldEnum(FieldType.Numeric)]
            BEDB_PDDEConfig_VeryLowThreshold_LTH,
            [FieldEnum(FieldType.Numeric)]
            BEDB_PDDEConfig_NeedsCompaction_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_PDDEConfig_Credentials_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_PDDEConfig_ServerName_LTH,
        };
        #endregion

        #region public properties

        /// <summary>
        /// Its type is this table's Fields enum, and only code inside this class can set it.
        /// </summary>
        public Fields Columns
        {
            get;
            private set;
        }

        /// <summary>
        /// Each accessor constructs a fresh Field from _tableName and one enum member on every
        /// read. Callers get a column reference already tagged with its table.
        /// </summary>
        public static Field BEDB_PDDEConfig_PDDEConfigurationID_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_PDDEConfigurationID_LTH); } }

        public static Field BEDB_PDDEConfig_PDDEConfigurationGuid_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_PDDEConfigurationGuid_LTH); } }

        public static Field BEDB_PDDEConfig_MediaServerID_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_MediaServerID_LTH); } }

        public static Field BEDB_PDDEConfig_OSTServerID_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_OSTServerID_LTH); } }

        public static Field BEDB_PDDEConfig_VirtualDiskID_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_VirtualDiskID_LTH); } }

        public static Field BEDB_PDDEConfig_StoragePath_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_StoragePath_LTH); } }

        public static Field BEDB_PDDEConfig_DatabasePath_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_DatabasePath_LTH); } }

        public static Field BEDB_PDDEConfig_LogPath_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_LogPath_LTH); } }

        public static Field BEDB_PDDEConfig_LogRetentionDays_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_LogRetentionDays_LTH); } }

        public static Field BEDB_PDDEConfig_LogLevel_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_LogLevel_LTH); } }

        public static Field BEDB_PDDEConfig_WarningThreshold_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_WarningThreshold_LTH); } }

        public static Field BEDB_PDDEConfig_LowThreshold_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_LowThreshold_LTH); } }

        public static Field BEDB_PDDEConfig_VeryLowThreshold_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_VeryLowThreshold_LTH); } }

        public static Field BEDB_PDDEConfig_NeedsCompaction_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_NeedsCompaction_LTH); } }

        public static Field BEDB_PDDEConfig_Credentials_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_Credentials_LTH); } }

        public static Field BEDB_PDDEConfig_ServerName_LTH { get { return new Field(_tableName, Fields.BEDB_PDDEConfig_ServerName_LTH); } }

        #endregion
    };
}
