using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class WinFw1OpenPortsTbl : Table
    {
        /// <summary>
        /// The single source of the table name for ToString and all fourteen accessors.
        /// </summary>
        private const string _tableName = "WinFw1OpenPortsTbl";

        #region ---- Public static methods ----
        /// <summary>
        /// Static and marked new, so WinFw1OpenPortsTbl.ToString() returns the table name without
        /// an instance.
        /// </summary>
        public static new string ToString() { return WinFw1OpenPortsTbl._tableName; }
        public WinFw1OpenPortsTbl.Fields Columns { get; private set; }
        #endregion

        #region ---- Fields ----
        /// <summary>
        /// Each accessor returns a fresh Field on every read, built from the table name and the
        /// matching Fields member.
        /// </summary>
        public static Field ProfileI { get { return new Field(_tableName, Fields.ProfileI); } }
        public static Field Profile_LTHD { get { return new Field(_tableName, Fields.Profile_LTHD); } }
        public static Field ServiceId { get { return new Field(_tableName, Fields.ServiceId); } }
        public static Field Name_LTH { get { return new Field(_tableName, Fields.Name_LTH); } }
        public static Field IpVersionI { get { return new Field(_tableName, Fields.IpVersionI); } }
        public static Field IpVersion_LTHD { get { return new Field(_tableName, Fields.IpVersion_LTHD); } }
        public static Field ScopeI { get { return new Field(_tableName, Fields.ScopeI); } }
        public static Field Scope_LTHD { get { return new Field(_tableName, Fields.Scope_LTHD); } }
        public static Field RemoteAddresses_LTH { get { return new Field(_tableName, Fields.RemoteAddresses_LTH); } }
        public static Field ProtocolI { get { return new Field(_tableName, Fields.ProtocolI); } }
        public static Field Protocol_LTHD { get { return new Field(_tableName, Fields.Protocol_LTHD); } }
        public static Field Port { get { return new Field(_tableName, Fields.Port); } }
        public static Field Enabled { get { return new Field(_tableName, Fields.Enabled); } }
        public static Field BuiltIn { get { return new Field(_tableName, Fields.BuiltIn); } }
        #endregion

        #region ---- Field Enum ----
        /// <summary>
        /// Declaration order fixes the implicit values: ProfileI is 0, Port 11, BuiltIn 13;
        /// reordering shifts them.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.SpecifiedByEnum)]
            ProfileI,
            [FieldEnum(FieldType.LongText)]
            Profile_LTHD,
            [FieldEnum(FieldType.NormalString)]
            ServiceId,
            [FieldEnum(FieldType.LongText)]
            Name_LTH,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            IpVersionI,
            [FieldEnum(FieldType.LongText)]
            IpVersion_LTHD,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            ScopeI,
            [FieldEnum(FieldType.LongText)]
            Scope_LTHD,
            [FieldEnum(FieldType.LongText)]
            RemoteAddresses_LTH,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            ProtocolI,
            [FieldEnum(FieldType.LongText)]
            Protocol_LTHD,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            Port,
            /// <summary>
            /// Enabled and BuiltIn are the only Boolean columns in this table.
            /// </summary>
            [FieldEnum(FieldType.Boolean)]
            Enabled,
            [FieldEnum(FieldType.Boolean)]
            BuiltIn,
        };
        #endregion
    }
}
