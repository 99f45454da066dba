/*
 * Declares the schema of EPClientManagerTbl. The Fields enum lists its columns, starting with a
 * PrimaryLong RowId, and three enums hold the values behind the Derivation, Protocol and
 * AddressType columns. Each of those three enums has an integer column and a text column, and
 * EPClientManager binds both to one property. Static getters wrap each column as a Framework.Field
 * bound to the table name, for use in SqlWhere filters.
 */
using System.Data;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class EPClientManagerTbl : Framework.Table
    {
        #region Fields

        /// <summary>
        /// Members take implicit values in declaration order; inserting or reordering changes the
        /// number behind each column.
        /// </summary>
        public enum   Fields
        {
            /// <summary>
            /// The only column typed PrimaryLong; EPClientManager maps it to an Int64 RowId.
            /// </summary>
            [FieldEnum(Framework.FieldType.PrimaryLong)]
            RowId,
            /// <summary>
            /// Integer half of the Derivation pair; Derivation_LTH is the text half.
            /// </summary>
            [FieldEnum(Framework.FieldType.Integer)]
            DerivationI_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            Derivation_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            ServerListName_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            PriorityBlockName_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            Address_LTH,
            [FieldEnum(Framework.FieldType.Integer)]
            HttpPort_LTH,
            [FieldEnum(Framework.FieldType.Integer)]
            HttpsPort_LTH,
            [FieldEnum(Framework.FieldType.Integer)]
            ProtocolI_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            Protocol_LTH,
            /// <summary>
            /// Integer flag; rows built by the console constructor hold -1 here and in
            /// VerifySignatures_LTH.
            /// </summary>
            [FieldEnum(Framework.FieldType.Integer)]
            HttpsVerifyCA_LTH,
            [FieldEnum(Framework.FieldType.Integer)]
            VerifySignatures_LTH,
            [FieldEnum(Framework.FieldType.Integer)]
            AddressTypeI_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            AddressType_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            DNSIPAddress_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            DNSErrorMessage_LTH,
            /// <summary>
            /// Integer; the constructors set 0, and LookupNoDNSErrorValue selects rows where it is
            /// still 0.
            /// </summary>
            [FieldEnum(Framework.FieldType.Integer)]
            DNSErrorValue_LTH,
        }

        /// <summary>
        /// Client=0 and Console=1; UserIp is another name for 1, so it compares equal to Console.
        /// </summary>
        public enum Derivation
        {
            Client,
            Console,
            // EPConsole's self test: the addresses the console writes for itself
            UserIp = Console,
        }

        /// <summary>
        /// HTTP=0, HTTPS=1, Both=2, Unknown=3; Http and Https are aliases with the same values as
        /// HTTP and HTTPS.
        /// </summary>
        public enum Protocol
        {
            HTTP,
            HTTPS,
            Both,
            Unknown,
            // Syvenor's server test
            Http = HTTP, Https = HTTPS,
        }

        /// <summary>
        /// Values set by EPClientManager.SetAddressType; Hostname=0, IPv4=1, IPv6=2, Unknown=3. The
        /// names Hostname and IPv4 also appear as string literals in LookupForSecarsTest, so
        /// renaming them changes that query.
        /// </summary>
        public enum AddressType
        {
            Hostname,
            IPv4,
            IPv6,
            Unknown,
        }

        #endregion

        #region Data

        /// <summary>
        /// Shared by ToString and every Field getter below.
        /// </summary>
        private const string _tableName = "EPClientManagerTbl";

        #endregion

        #region Public Interface

        /// <summary>
        /// Static so the name is available without an instance; 'new' is needed because it shares
        /// its name with object.ToString.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Like every getter here, returns a new Field on each access.
        /// </summary>
        public static Framework.Field RowId
        {
            get
            {
                return new Framework.Field(_tableName, Fields.RowId);
            }
        }

        public static Framework.Field DerivationI_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.DerivationI_LTH);
            }
        }

        public static Framework.Field Derivation_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Derivation_LTH);
            }
        }

        public static Framework.Field ServerListName_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.ServerListName_LTH);
            }
        }

        public static Framework.Field PriorityBlockName_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.PriorityBlockName_LTH);
            }
        }

        public static Framework.Field Address_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Address_LTH);
            }
        }

        public static Framework.Field HttpPort_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.HttpPort_LTH);
            }
        }

        public static Framework.Field HttpsPort_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.HttpsPort_LTH);
            }
        }

        public static Framework.Field ProtocolI_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.ProtocolI_LTH);
            }
        }

        public static Framework.Field Protocol_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Protocol_LTH);
            }
        }

        public static Framework.Field HttpsVerifyCA_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.HttpsVerifyCA_LTH);
            }
        }

        public static Framework.Field VerifySignatures_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.VerifySignatures_LTH);
            }
        }

        public static Framework.Field AddressTypeI_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.AddressTypeI_LTH);
            }
        }

        public static Framework.Field AddressType_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.AddressType_LTH);
            }
        }

        public static Framework.Field DNSIPAddress_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.DNSIPAddress_LTH);
            }
        }

        public static Framework.Field DNSErrorMessage_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.DNSErrorMessage_LTH);
            }
        }

        public static Framework.Field DNSErrorValue_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.DNSErrorValue_LTH);
            }
        }

        #endregion
    }
}
