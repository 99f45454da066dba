/*
 * Declares the WinFw2Profiles table: its name, five static Field accessors and a Fields enum whose
 * attributes set each column's type. Type_LTHD alone carries FieldIndex.Normal.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class WinFw2Profiles : Table
    {
        /// <summary>
        /// Read by ToString and every accessor below.
        /// </summary>
        private const string _tableName = "WinFw2Profiles";

        #region ---- Public static methods ----
        public static new string ToString() { return WinFw2Profiles._tableName; }
        public WinFw2Profiles.Fields Columns { get; private set; }
        #endregion

        #region ---- Fields ----
        /// <summary>
        /// A new Field is built on each read from the table name and the enum member.
        /// </summary>
        public static Field Type_LTHD { get { return new Field(_tableName, Fields.Type_LTHD); } }
        public static Field DefaultInboundAction_LTHD { get { return new Field(_tableName, Fields.DefaultInboundAction_LTHD); } }
        public static Field DefaultOutboundAction_LTHD { get { return new Field(_tableName, Fields.DefaultOutboundAction_LTHD); } }
        public static Field ExcludedInterfaces_LTH { get { return new Field(_tableName, Fields.ExcludedInterfaces_LTH); } }
        public static Field Flags_LTH { get { return new Field(_tableName, Fields.Flags_LTH); } }
        #endregion

        #region ---- Field Enum ----
        /// <summary>
        /// Implicit values run from Type_LTHD 0 through Flags_LTH 4.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.SpecifiedByEnum, FieldIndex.Normal)]
            Type_LTHD,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            DefaultInboundAction_LTHD,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            DefaultOutboundAction_LTHD,
            [FieldEnum(FieldType.LongText)]
            ExcludedInterfaces_LTH,
            /// <summary>
            /// Flags_LTH is typed SpecifiedByEnum; only ExcludedInterfaces_LTH is LongText here.
            /// </summary>
            [FieldEnum(FieldType.SpecifiedByEnum)]
            Flags_LTH,
        };
        #endregion
    }
}
