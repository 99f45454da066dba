/*
 * Maps registry value records to the RegistryValueTbl table: RegistryValueRow ties each property
 * to one column by a FieldProperty attribute naming the table type and a Fields member, and
 * RegistryValueTbl declares those columns with their storage types in its Fields enum. Static
 * Field properties pair the table name with a Fields member so other code can name a column. UID
 * is the only column with a unique index.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Tables
{
    #region RegistryValueRow
    /// <summary>
    /// Several properties carry names other than their columns: ValueName reads Name_LTH, ValueType
    /// Type_LTH, ValueTypeName TypeName_LTH, ValueData Value_LTH, ValueExists Exists_LTHD,
    /// ValueError Error_LTHD and RawData Data_LTH.
    /// </summary>
    public class RegistryValueRow : TableRow<RegistryValueRow, RegistryValueTbl>
    {
        [FieldProperty(typeof(RegistryValueTbl), RegistryValueTbl.Fields.UID_LTH)]
        public long UID { get; set; }

        /// <summary>
        /// An Integer8 column, the same storage type as the UID column of RegistryKeyTbl.
        /// </summary>
        [FieldProperty(typeof(RegistryValueTbl), RegistryValueTbl.Fields.ParentKey_LTH)]
        public long ParentKey { get; set; }

        [FieldProperty(typeof(RegistryValueTbl), RegistryValueTbl.Fields.Name_LTH)]
        public string ValueName { get; set; }

        [FieldProperty(typeof(RegistryValueTbl), RegistryValueTbl.Fields.Type_LTH)]
        public int ValueType { get; set; }

        [FieldProperty(typeof(RegistryValueTbl), RegistryValueTbl.Fields.TypeName_LTH)]
        public string ValueTypeName { get; set; }

        [FieldProperty(typeof(RegistryValueTbl), RegistryValueTbl.Fields.Value_LTH)]
        public string ValueData { get; set; }

        [FieldProperty(typeof(RegistryValueTbl), RegistryValueTbl.Fields.ExpandedValue_LTH)]
        public string ExpandedValue { get; set; }

        [FieldProperty(typeof(RegistryValueTbl), RegistryValueTbl.Fields.Exists_LTHD)]
        public bool ValueExists { get; set; }

        [FieldProperty(typeof(RegistryValueTbl), RegistryValueTbl.Fields.Error_LTHD)]
        public int ValueError { get; set; }

        /// <summary>
        /// The only Blob column; it sits last in the Fields enum, after the text and flag columns.
        /// </summary>
        [FieldProperty(typeof(RegistryValueTbl), RegistryValueTbl.Fields.Data_LTH)]
        public Blob RawData { get; set; }
    }
    #endregion

    #region RegistryValueTbl
    public class RegistryValueTbl : Table
    {
        private const string _tableName = "RegistryValueTbl";

        /// <summary>
        /// Returns the table name, the same string each Field getter passes to Field.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Declaration order fixes each member's numeric value, so a new column added at the end
        /// leaves the existing values unchanged.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Integer8, FieldIndex.Unique)]
            UID_LTH,
            [FieldEnum(FieldType.Integer8)]
            ParentKey_LTH,
            [FieldEnum(FieldType.Text)]
            Name_LTH,
            [FieldEnum(FieldType.Integer4)]
            Type_LTH,
            [FieldEnum(FieldType.Text)]
            TypeName_LTH,
            [FieldEnum(FieldType.Text)]
            Value_LTH,
            [FieldEnum(FieldType.Text)]
            ExpandedValue_LTH,
            [FieldEnum(FieldType.Bit)]
            Exists_LTHD,
            [FieldEnum(FieldType.Integer4)]
            Error_LTHD,
            [FieldEnum(FieldType.Blob)]
            Data_LTH,
        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// A new Field is built on each access from _tableName and the enum member.
        /// </summary>
        public static Field UID_LTH
        {
            get { return new Field(_tableName, Fields.UID_LTH); }
        }

        public static Field ParentKey_LTH
        {
            get { return new Field(_tableName, Fields.ParentKey_LTH); }
        }

        public static Field Name_LTH
        {
            get { return new Field(_tableName, Fields.Name_LTH); }
        }

        public static Field Type_LTH
        {
            get { return new Field(_tableName, Fields.Type_LTH); }
        }

        public static Field TypeName_LTH
        {
            get { return new Field(_tableName, Fields.TypeName_LTH); }
        }

        public static Field Value_LTH
        {
            get { return new Field(_tableName, Fields.Value_LTH); }
        }

        public static Field ExpandedValue_LTH
        {
            get { return new Field(_tableName, Fields.ExpandedValue_LTH); }
        }

        public static Field Exists_LTHD
        {
            get { return new Field(_tableName, Fields.Exists_LTHD); }
        }

        public static Field Error_LTHD
        {
            get { return new Field(_tableName, Fields.Error_LTHD); }
        }

        public static Field Data_LTH
        {
            get { return new Field(_tableName, Fields.Data_LTH); }
        }
    }
    #endregion
}
