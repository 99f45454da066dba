/*
 * Declares the WinFw1Services table: its name, ten static Field accessors and a nested Fields enum
 * whose FieldEnum attributes give each column's type. Each accessor hands back a new Field built
 * from the table name and one enum member, so callers name columns without holding a table
 * instance.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class WinFw1Services : Table
    {
        /// <summary>
        /// Shared by ToString and all accessors; both report whatever this constant holds.
        /// </summary>
        private const string _tableName = "WinFw1Services";

        #region ---- Public static methods ----
        public static new string ToString() { return WinFw1Services._tableName; }
        public WinFw1Services.Fields Columns { get; private set; }
        #endregion

        #region ---- Fields ----
        public static Field Profile_LTHD { get { return new Field(_tableName, Fields.Profile_LTHD); } }
        public static Field Name_LTH { get { return new Field(_tableName, Fields.Name_LTH); } }
        public static Field UID_LTH { get { return new Field(_tableName, Fields.UID_LTH); } }
        public static Field IpVersion_LTHD { get { return new Field(_tableName, Fields.IpVersion_LTHD); } }
        public static Field ScopeI_LTHD { get { return new Field(_tableName, Fields.ScopeI_LTHD); } }
        public static Field Scope_LTH { get { return new Field(_tableName, Fields.Scope_LTH); } }
        public static Field RemoteAddresses_LTH { get { return new Field(_tableName, Fields.RemoteAddresses_LTH); } }
        public static Field Enabled_LTHD { get { return new Field(_tableName, Fields.Enabled_LTHD); } }
        public static Field Customized_LTHD { get { return new Field(_tableName, Fields.Customized_LTHD); } }
        public static Field Type_LTHD { get { return new Field(_tableName, Fields.Type_LTHD); } }
        #endregion

        #region ---- Field Enum ----
        /// <summary>
        /// Implicit values run 0 to 9 in declaration order.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.SpecifiedByEnum)]
            Profile_LTHD,
            [FieldEnum(FieldType.LongText)]
            Name_LTH,
            /// <summary>
            /// UID_LTH is the only column here given FieldIndex.Normal.
            /// </summary>
            [FieldEnum(FieldType.NormalString, FieldIndex.Normal)]
            UID_LTH,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            IpVersion_LTHD,
            /// <summary>
            /// ScopeI_LTHD is typed SpecifiedByEnum and Scope_LTH LongText; the suffix does not
            /// decide the type.
            /// </summary>
            [FieldEnum(FieldType.SpecifiedByEnum)]
            ScopeI_LTHD,
            [FieldEnum(FieldType.LongText)]
            Scope_LTH,
            [FieldEnum(FieldType.LongText)]
            RemoteAddresses_LTH,
            /// <summary>
            /// Enabled_LTHD and Customized_LTHD are the only Boolean columns.
            /// </summary>
            [FieldEnum(FieldType.Boolean)]
            Enabled_LTHD,
            [FieldEnum(FieldType.Boolean)]
            Customized_LTHD,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            Type_LTHD,
        };
        #endregion
    }
}
