/*
 * Declares the WinFw1AuthorizedApps table: a name constant, one static Field accessor per column,
 * and a nested Fields enum whose attributes give each column's storage type. Each accessor pairs
 * the table name with its enum member, so a column reference carries both the table and the
 * column.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class WinFw1AuthorizedApps : Table
    {
        /// <summary>
        /// Shared by ToString and every Field accessor below; changing it changes the table name
        /// all of them report.
        /// </summary>
        private const string _tableName = "WinFw1AuthorizedApps";

        #region ---- Public static methods ----
        public static new string ToString() { return WinFw1AuthorizedApps._tableName; }
        public WinFw1AuthorizedApps.Fields Columns { get; private set; }
        #endregion

        #region ---- Fields ----
        /// <summary>
        /// A getter, not a cached value: every read builds a new Field from the table name and the
        /// enum member.
        /// </summary>
        public static Field Profile_LTHD { get { return new Field(_tableName, Fields.Profile_LTHD); } }
        public static Field Name_LTH { get { return new Field(_tableName, Fields.Name_LTH); } }
        public static Field Path_LTH { get { return new Field(_tableName, Fields.Path_LTH); } }
        public static Field FileUID_LTH { get { return new Field(_tableName, Fields.FileUID_LTH); } }
        public static Field IpVersion_LTHD { get { return new Field(_tableName, Fields.IpVersion_LTHD); } }
        public static Field ScopeI_LTHD { get { return new Field(_tableName, Fields.ScopeI_LTHD); } }
        public static Field Scope_LTH { get { return new Field(_tableName, Fields.Scope_LTH); } }
        public static Field RemoteAddresses_LTH { get { return new Field(_tableName, Fields.RemoteAddresses_LTH); } }
        public static Field Enabled_LTHD { get { return new Field(_tableName, Fields.Enabled_LTHD); } }
        #endregion

        #region ---- Field Enum ----
        /// <summary>
        /// Members take implicit values 0 to 8 in declaration order, so inserting or moving one
        /// renumbers those after it.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.SpecifiedByEnum)]
            Profile_LTHD,
            [FieldEnum(FieldType.LongText)]
            Name_LTH,
            [FieldEnum(FieldType.LongText)]
            Path_LTH,
            [FieldEnum(FieldType.NormalString)]
            FileUID_LTH,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            IpVersion_LTHD,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            ScopeI_LTHD,
            [FieldEnum(FieldType.LongText)]
            Scope_LTH,
            [FieldEnum(FieldType.LongText)]
            RemoteAddresses_LTH,
            [FieldEnum(FieldType.Boolean)]
            Enabled_LTHD,
        };
        #endregion
    }
}
