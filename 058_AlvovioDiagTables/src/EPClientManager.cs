/*
 * Row class for EPClientManagerTbl: one instance per manager address, with properties bound to
 * table columns by FieldProperty attributes. Both constructors fill the derived values from their
 * inputs: SetProtocol turns the two ports into a Protocol, and SetAddressType classifies the
 * address as IPv4, IPv6 or Hostname. The DNS fields start empty and zero, and ResolvedIP later
 * picks between Address and DNSIPAddress by that type. The static Lookup methods wrap the base
 * LookupList in filters on address type, DNS error value, or derivation.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class EPClientManager : Framework.TableRow<EPClientManager, EPClientManagerTbl>
    {
        #region Properties

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.RowId)]
        public Int64 RowId { get; set; }

        /// <summary>
        /// One enum property bound to two columns: the integer DerivationI_LTH and the text
        /// Derivation_LTH.
        /// </summary>
        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.DerivationI_LTH, EPClientManagerTbl.Fields.Derivation_LTH)]
        public EPClientManagerTbl.Derivation Derivation { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.ServerListName_LTH)]
        public String ServerListName { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.PriorityBlockName_LTH)]
        public String PriorityBlockName { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.Address_LTH)]
        public String Address { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.HttpPort_LTH)]
        public Int32 HttpPort { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.HttpsPort_LTH)]
        public Int32 HttpsPort { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.ProtocolI_LTH, EPClientManagerTbl.Fields.Protocol_LTH)]
        public EPClientManagerTbl.Protocol Protocol { get; set; }

        /// <summary>
        /// The console constructor sets this and VerifySignatures to -1; the client constructor
        /// takes them from the caller.
        /// </summary>
        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.HttpsVerifyCA_LTH)]
        public Int32 HttpsVerifyCA { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.VerifySignatures_LTH)]
        public Int32 VerifySignatures { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.AddressTypeI_LTH, EPClientManagerTbl.Fields.AddressType_LTH)]
        public EPClientManagerTbl.AddressType AddressType { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.DNSIPAddress_LTH)]
        public String DNSIPAddress { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.DNSErrorMessage_LTH)]
        public String DNSErrorMessage { get; set; }

        [FieldProperty(typeof(EPClientManagerTbl), EPClientManagerTbl.Fields.DNSErrorValue_LTH)]
        public Int32 DNSErrorValue { get; set; }

        public String ResolvedIP
        {
            get
            {
                switch (AddressType)
                {
                    case Tables.EPClientManagerTbl.AddressType.Hostname:
                        return DNSIPAddress;

                    case Tables.EPClientManagerTbl.AddressType.IPv4:
                    case Tables.EPClientManagerTbl.AddressType.IPv6:
                        return Address;

                    default:
                        return null;
                }
            }
        }

        #endregion

        #region Public Interface

        public EPClientManager()
        {
        }

        /// <summary>
        /// Client-derived row. Port fields are assigned before SetProtocol, which reads only its
        /// arguments and sets Protocol.
        /// </summary>
        public EPClientManager(String serverListName, String priorityBlockName, String address, Int32 httpPort, Int32 httpsPort, Int32 httpsVerifyCA, Int32 verifySignatures)
        {
            ServerListName = serverListName;
            PriorityBlockName = priorityBlockName;
            Address = address;
            HttpPort = httpPort;
            HttpsPort = httpsPort;

            SetProtocol(httpPort, httpsPort);

            HttpsVerifyCA = httpsVerifyCA;
            VerifySignatures = verifySignatures;

            // Classifies the raw address once at construction; changing Address later does not
            // re-run this.
            SetAddressType(address);

            // DNS fields start empty and zero, so a new row matches LookupNoDNSErrorValue until a
            // failed lookup sets a nonzero error.
            DNSIPAddress = String.Empty;
            DNSErrorMessage = String.Empty;
            DNSErrorValue = 0;

            Derivation = EPClientManagerTbl.Derivation.Client;
        }

        /// <summary>
        /// Console-derived row: there are no server list or priority block names, and both verify
        /// flags are -1.
        /// </summary>
        public EPClientManager(String address, Int32 httpPort, Int32 httpsPort)
        {
            ServerListName = String.Empty;
            PriorityBlockName = String.Empty;
            Address = address;
            HttpPort = httpPort;
            HttpsPort = httpsPort;

            SetProtocol(httpPort, httpsPort);

            HttpsVerifyCA = -1;
            VerifySignatures = -1;

            SetAddressType(address);

            DNSIPAddress = String.Empty;
            DNSErrorMessage = String.Empty;
            DNSErrorValue = 0;

            Derivation = EPClientManagerTbl.Derivation.Console;
        }

        /// <summary>
        /// Returns every row, copied into a new List.
        /// </summary>
        public static List<EPClientManager> LookupAll(Framework.Db db)
        {
            return new List<EPClientManager>(LookupList(db));
        }

        /// <summary>
        /// Filters on the text column AddressType_LTH against the given enum value.
        /// </summary>
        public static List<EPClientManager> LookupByAddressType(Framework.Db db, EPClientManagerTbl.AddressType addressType)
        {
            SqlWhere where = new SqlWhere();
            where.And(EPClientManagerTbl.AddressType_LTH, SqlWhere.Operator.EqualsTo, addressType);
            return new List<EPClientManager>(LookupList(db, where));
        }

        /// <summary>
        /// Rows whose DNSErrorValue is 0, which includes every newly constructed row and any row
        /// never given an error.
        /// </summary>
        public static List<EPClientManager> LookupNoDNSErrorValue(Framework.Db db)
        {
            SqlWhere where = new SqlWhere();
            where.And(EPClientManagerTbl.DNSErrorValue_LTH, SqlWhere.Operator.EqualsTo, 0);
            return new List<EPClientManager>(LookupList(db, where));
        }

        /// <summary>
        /// The raw SQL fragment compares the text column to the literal names 'Hostname' and
        /// 'IPv4', so IPv6 and Unknown rows are excluded; renaming those enum members would break
        /// the match. Passing Derivation.UserIp is the same value as Console.
        /// </summary>
        public static List<EPClientManager> LookupForSecarsTest(Framework.Db db, Tables.EPClientManagerTbl.Derivation derivation)
        {
            SqlWhere where = new SqlWhere();
            where.And(new Framework.SqlWhere("(AddressType_LTH='Hostname' OR AddressType_LTH='IPv4')"));
            where.And(EPClientManagerTbl.Derivation_LTH, SqlWhere.Operator.EqualsTo, derivation);
            return new List<EPClientManager>(LookupList(db, where));
        }

        #endregion

        #region Private Interface

        private void SetAddressType(String address)
        {
            Boolean validated = false;

            try
            {
                IPAddress ipAddress;
                validated = IPAddress.TryParse(address, out ipAddress);

                if (validated)
                {
                    if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        AddressType = Tables.EPClientManagerTbl.AddressType.IPv6;

                    }
                    else
                    {
                        AddressType = Tables.EPClientManagerTbl.AddressType.IPv4;
                    }
                }
                else
                {
                    AddressType = Tables.EPClientManagerTbl.AddressType.Hostname;
                }
            }
            catch
            {
                AddressType = Tables.EPClientManagerTbl.AddressType.Unknown;
            }
        }

        /// <summary>
        /// Ports greater than zero count as enabled. Examples: (80,0) gives HTTP, (0,443) gives
        /// HTTPS, (80,443) gives Both, and (0,0) gives Unknown. A negative port also falls to
        /// Unknown, e.g. (80,-1), because it matches none of the first three branches.
        /// </summary>
        private void SetProtocol(Int32 httpPort, Int32 httpsPort)
        {
            if (httpPort > 0 && httpsPort == 0)
            {
                Protocol = Tables.EPClientManagerTbl.Protocol.HTTP;
            }
            else if (httpPort == 0 && httpsPort > 0)
            {
                Protocol = Tables.EPClientManagerTbl.Protocol.HTTPS;
            }
            else if (httpPort > 0 && httpsPort > 0)
            {
                Protocol = Tables.EPClientManagerTbl.Protocol.Both;
            }
            else
            {
                Protocol = Tables.EPClientManagerTbl.Protocol.Unknown;
            }
        }

        #endregion
    }
}
