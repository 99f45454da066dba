/*
 * Describes one table from two sides: RegistryKeyRow maps each property to one column through a
 * FieldProperty attribute that names the table type and a Fields member, and RegistryKeyTbl lists
 * those columns in its Fields enum with a storage type and, for UID, a unique index. The static
 * Field properties let other code name a column by pairing the table name with its Fields member.
 * Adding a column needs a Fields member with its FieldEnum and a matching static Field property. A
 * row property pointing at that member is needed for rows to carry the column.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Tables
{
    #region RegistryKeyRow
    /// <summary>
    /// Property names need not match column names: KeyName reads Name_LTH, KeyExists reads
    /// Exists_LTHD and ReadError reads Error_LTHD, so the attribute, not the property name, decides
    /// the column.
    /// </summary>
    public class RegistryKeyRow : TableRow<RegistryKeyRow, RegistryKeyTbl>
    {
        /// <summary>
        /// UID is the one column declared with a unique index in the Fields enum below, so no two
        /// rows should share its value.
        /// </summary>
        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.UID_LTH)]
        public long UID { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.ParentKey_LTH)]
        public long ParentKey { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.Wow64ParentKey_LTH)]
        public long Wow64ParentKey { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.Hive_LTH)]
        public long Hive { get; set; }

        /// <summary>
        /// HiveName, Path, KeyName, Wow64Name and SymLink are the row's Text columns, held as
        /// strings.
        /// </summary>
        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.HiveName_LTH)]
        public string HiveName { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.Path_LTH)]
        public string Path { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.Name_LTH)]
        public string KeyName { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.Wow64Name_LTH)]
        public string Wow64Name { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.TimeModified_LTH)]
        public DateTime TimeModified { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.SymLink_LTH)]
        public string SymLink { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.LinkTarget_LTH)]
        public long LinkTarget { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.LinkType_LTH)]
        public int LinkType { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.AllSubkeysCollected_LTHD)]
        public bool AllSubkeysCollected { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.AllValuesCollected_LTHD)]
        public bool AllValuesCollected { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.Exists_LTHD)]
        public bool KeyExists { get; set; }

        [FieldProperty(typeof(RegistryKeyTbl), RegistryKeyTbl.Fields.Error_LTHD)]
        public int ReadError { get; set; }
    }
    #endregion

    #region RegistryKeyTbl
    public class RegistryKeyTbl : Table
    {
        /// <summary>
        /// Shared by ToString and every static Field property, so renaming it changes the name all
        /// of them report.
        /// </summary>
        private const string _tableName = "RegistryKeyTbl";

        /// <summary>
        /// Returns the table name; being static and declared new, it is called on the type, as
        /// RegistryKeyTbl.ToString().
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Members get numeric values by declaration order, starting at zero, so inserting or
        /// reordering members shifts the values of those that follow; each FieldEnum sets the
        /// column's storage type.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Integer8, FieldIndex.Unique)]
            UID_LTH,
            [FieldEnum(FieldType.Integer8)]
            ParentKey_LTH,
            [FieldEnum(FieldType.Integer8)]
            Wow64ParentKey_LTH,
            [FieldEnum(FieldType.Integer4)]
            Hive_LTH,
            [FieldEnum(FieldType.Text)]
            HiveName_LTH,
            [FieldEnum(FieldType.Text)]
            Path_LTH,
            [FieldEnum(FieldType.Text)]
            Name_LTH,
            [FieldEnum(FieldType.Text)]
            Wow64Name_LTH,
            [FieldEnum(FieldType.DateTime)]
            TimeModified_LTH,
            [FieldEnum(FieldType.Text)]
            SymLink_LTH,
            [FieldEnum(FieldType.Integer8)]
            LinkTarget_LTH,
            [FieldEnum(FieldType.Integer4)]
            LinkType_LTH,
            /// <summary>
            /// The three Bit columns map to bool row properties; Error_LTHD is Integer4 and maps to
            /// the int ReadError.
            /// </summary>
            [FieldEnum(FieldType.Bit)]
            AllSubkeysCollected_LTHD,
            [FieldEnum(FieldType.Bit)]
            AllValuesCollected_LTHD,
            [FieldEnum(FieldType.Bit)]
            Exists_LTHD,
            [FieldEnum(FieldType.Integer4)]
            Error_LTHD,
        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Each getter builds a new Field from the table name and enum member on every access, so
        /// no Field instance is shared between callers.
        /// </summary>
        public static Field UID_LTH
        {
            get { return new Field(_tableName, Fields.UID_LTH); }
        }

        public static Field ParentKey_LTH
        {
            get { return new Field(_tableName, Fields.ParentKey_LTH); }
        }

        public static Field Wow64ParentKey_LTH
        {
            get { return new Field(_tableName, Fields.Wow64ParentKey_LTH); }
        }

        public static Field Hive_LTH
        {
            get { return new Field(_tableName, Fields.Hive_LTH); }
        }

        public static Field HiveName_LTH
        {
            get { return new Field(_tableName, Fields.HiveName_LTH); }
        }

        public static Field Path_LTH
        {
            get { return new Field(_tableName, Fields.Path_LTH); }
        }

        public static Field Name_LTH
        {
            get { return new Field(_tableName, Fields.Name_LTH); }
        }

        public static Field Wow64Name_LTH
        {
            get { return new Field(_tableName, Fields.Wow64Name_LTH); }
        }

        public static Field TimeModified_LTH
        {
            get { return new Field(_tableName, Fields.TimeModified_LTH); }
        }

        public static Field SymLink_LTH
        {
            get { return new Field(_tableName, Fields.SymLink_LTH); }
        }

        public static Field LinkTarget_LTH
        {
            get { return new Field(_tableName, Fields.LinkTarget_LTH); }
        }

        public static Field LinkType_LTH
        {
            get { return new Field(_tableName, Fields.LinkType_LTH); }
        }

        public static Field AllSubkeysCollected_LTHD
        {
            get { return new Field(_tableName, Fields.AllSubkeysCollected_LTHD); }
        }

        public static Field AllValuesCollected_LTHD
        {
            get { return new Field(_tableName, Fields.AllValuesCollected_LTHD); }
        }

        public static Field Exists_LTHD
        {
            get { return new Field(_tableName, Fields.Exists_LTHD); }
        }

        public static Field Error_LTHD
        {
            get { return new Field(_tableName, Fields.Error_LTHD); }
        }
    }
    #endregion
}
