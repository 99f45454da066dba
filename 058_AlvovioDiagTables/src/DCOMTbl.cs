/*
 * Declares the DCOMTbl schema used by the DCOM row class. It holds the table name, the
 * AuthLevelType enum for the authentication level, a Fields enum with one member per column and
 * its FieldEnum options, and static accessors that each return a new Field for one column. Most
 * columns are plain TEXT; the authentication level is stored twice, once as an ORDINAL and once as
 * TEXT.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class DCOMTbl : Table
    {
        #region Class Members
        private const string _tableName = "DCOMTbl";

        public static string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Values are set explicitly from 0 to 6 and follow the Windows DCOM authentication-level
        /// numbering, so an ordinal stored in AuthenticationLevelI keeps its meaning even if the
        /// members are reordered here.
        /// </summary>
        public enum AuthLevelType
        {
            Default          = 0,
            None             = 1,
            Connect          = 2,
            Call             = 3,
            Packet           = 4,
            PacketIntegrity  = 5,
            PacketPrivacy    = 6,
        }

        public enum Fields
        {
            [FieldEnum(FieldType.TEXT)]
            AppID_LTH,
            /// <summary>
            /// Ordinal counterpart of AuthenticationLevel_LTHD; DCOM.AuthenticationLevel lists this
            /// column first in its FieldProperty attribute, followed by the text column.
            /// </summary>
            [FieldEnum(FieldType.ORDINAL)]
            AuthenticationLevelI,
            [FieldEnum(FieldType.TEXT)]
            AuthenticationLevel_LTHD,
            [FieldEnum(FieldType.TEXT)]
            Caption_LTH,
            [FieldEnum(FieldType.TEXT)]
            CustomSurrogate_LTH,
            [FieldEnum(FieldType.TEXT)]
            Description_LTH,
            [FieldEnum(FieldType.TEXT)]
            EnableAtStorageActivation_LTH,
            [FieldEnum(FieldType.TEXT)]
            LocalService_LTH,
            [FieldEnum(FieldType.TEXT)]
            RemoteServerName_LTH,
            [FieldEnum(FieldType.TEXT)]
            RunAsUser_LTH,
            [FieldEnum(FieldType.TEXT)]
            ServiceParameters_LTH,
            [FieldEnum(FieldType.TEXT)]
            SettingID_LTH,
            [FieldEnum(FieldType.TEXT)]
            UseSurrogate_LTH,
            /// <summary>
            /// The two permission columns are the only ones with extra FieldEnum options,
            /// FieldIndex.NONE and 30; every other text column here gives the type alone.
            /// </summary>
            [FieldEnum(FieldType.TEXT, FieldIndex.NONE, 30)]
            LaunchPermission_LTH,
            [FieldEnum(FieldType.TEXT, FieldIndex.NONE, 30)]
            AccessPermission_LTH
        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Each accessor constructs a fresh Field from the table name and the enum member, so
        /// callers get a new instance on every read.
        /// </summary>
        public static Field AppID_LTH { get { return new Field(_tableName, Fields.AppID_LTH); } }
        public static Field AuthenticationLevelI { get { return new Field(_tableName, Fields.AuthenticationLevelI); } }
        public static Field AuthenticationLevel_LTHD { get { return new Field(_tableName, Fields.AuthenticationLevel_LTHD); } }
        public static Field Caption_LTH { get { return new Field(_tableName, Fields.Caption_LTH); } }
        public static Field CustomSurrogate_LTH { get { return new Field(_tableName, Fields.CustomSurrogate_LTH); } }
        public static Field Description_LTH { get { return new Field(_tableName, Fields.Description_LTH); } }
        public static Field EnableAtStorageActivation_LTH { get { return new Field(_tableName, Fields.EnableAtStorageActivation_LTH); } }
        public static Field LocalService_LTH { get { return new Field(_tableName, Fields.LocalService_LTH); } }
        public static Field RemoteServerName_LTH { get { return new Field(_tableName, Fields.RemoteServerName_LTH); } }
        public static Field RunAsUser_LTH { get { return new Field(_tableName, Fields.RunAsUser_LTH); } }
        public static Field ServiceParameters_LTH { get { return new Field(_tableName, Fields.ServiceParameters_LTH); } }
        public static Field SettingID_LTH { get { return new Field(_tableName, Fields.SettingID_LTH); } }
        public static Field UseSurrogate_LTH { get { return new Field(_tableName, Fields.UseSurrogate_LTH); } }
        public static Field LaunchPermission_LTH { get { return new Field(_tableName, Fields.LaunchPermission_LTH); } }
        public static Field AccessPermission_LTH { get { return new Field(_tableName, Fields.AccessPermission_LTH); } }

        #endregion
    }
}
