/*
 * Declares the WinFw1Profiles table: its name, static Field accessors for five columns and a
 * Fields enum whose attributes set column types. Type_LTHD is the only column given a FieldIndex
 * argument.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class WinFw1Profiles : Table
    {
        /// <summary>
        /// Used by ToString and every accessor.
        /// </summary>
        private const string _tableName = "WinFw1Profiles";

        #region ---- Public static methods ----
        public static new string ToString() { return WinFw1Profiles._tableName; }
        public WinFw1Profiles.Fields Columns { get; private set; }
        #endregion

        #region ---- Fields ----
        /// <summary>
        /// Every read creates a new Field pairing the table name with the enum member.
        /// </summary>
        public static Field Type_LTHD { get { return new Field(_tableName, Fields.Type_LTHD); } }
        public static Field Flags_LTH { get { return new Field(_tableName, Fields.Flags_LTH); } }
        public static Field RAdminIpVersion_LTHD { get { return new Field(_tableName, Fields.RAdminIpVersion_LTHD); } }
        public static Field RAdminScope_LTHD { get { return new Field(_tableName, Fields.RAdminScope_LTHD); } }
        public static Field RAdminRemoteAddresses_LTH { get { return new Field(_tableName, Fields.RAdminRemoteAddresses_LTH); } }
        #endregion

        #region ---- Field Enum ----
        public enum Fields
        {
            [FieldEnum(FieldType.SpecifiedByEnum, FieldIndex.Normal)]
            Type_LTHD,
            /// <summary>
            /// The attribute, not the suffix, sets the type: Flags_LTH is SpecifiedByEnum, while
            /// RAdminRemoteAddresses_LTH is LongText.
            /// </summary>
            [FieldEnum(FieldType.SpecifiedByEnum)]
            Flags_LTH,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            RAdminIpVersion_LTHD,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            RAdminScope_LTHD,
            [FieldEnum(FieldType.LongText)]
            RAdminRemoteAddresses_LTH,
        };
        #endregion
    }
}
