/*
 * Defines the NicIpTbl schema. The Fields enum orders the columns and types them through
 * FieldEnum, and a static property per column wraps the table name and enum member in a new Field.
 * The nested Type enum classifies each IP entry. NicIp binds its properties to these Fields
 * members and stores its IpType as a Type value.
 */
using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// The table name is intentionally left out of each list so
    /// it can be reused in the future without breaking backwards
    /// compatibility...  It must be in each Field-type-definition 
    /// so we can clarify which table the fields belong to but
    /// leave the file names the same (with different _tableName strings)
    /// so the various dialogs can reference <TableObj>.Name and <TableObj>.Fields...
    /// </summary>
    public class NicIpTbl : Table
    {
        const string _tableName = "NicIpTbl";

        #region Fields Enum

        /// <summary>
        /// Implicit values run in declaration order, from IdFK_LTH at 0 to ScopeId_LTH at 8.
        /// </summary>
        public enum Fields : int
        {
            [FieldEnum(FieldType.VarChar)]
            IdFK_LTH,
            /// <summary>
            /// NicIp binds its single IpType property to both TypeI and Type_LTH, with the numeric
            /// column first.
            /// </summary>
            [FieldEnum(FieldType.Integer)]
            TypeI,
            [FieldEnum(FieldType.VarChar)]
            Type_LTH,
            [FieldEnum(FieldType.VarChar)]
            Address_LTH,
            [FieldEnum(FieldType.VarChar)]
            AddressFamily_LTH,
            [FieldEnum(FieldType.Boolean)]
            IsIPv6LinkLocal_LTH,
            [FieldEnum(FieldType.Boolean)]
            IsIPv6Multicast_LTH,
            [FieldEnum(FieldType.Boolean)]
            IsIPv6SiteLocal_LTH,
            [FieldEnum(FieldType.BigInt)]
            ScopeId_LTH,
        }

        #endregion Fields Enum
        // ------------------------------------------------------------------------
        #region Helpers

        public static new string ToString()
        {
            // Static with new, so NicIpTbl.ToString() returns the table name without overriding
            // the inherited method.
            return _tableName;
        }

        public Fields Columns { get; private set; }
        public static Field IdFK_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IdFK_LTH);
            }
        }

        public static Field TypeI
        {
            get
            {
                return new Field(_tableName, Fields.TypeI);
            }
        }

        public static Field Type_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Type_LTH);
            }
        }

        public static Field Address_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Address_LTH);
            }
        }

        public static Field AddressFamily_LTH
        {
            get
            {
                return new Field(_tableName, Fields.AddressFamily_LTH);
            }
        }

        public static Field IsIPv6LinkLocal_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IsIPv6LinkLocal_LTH);
            }
        }

        public static Field IsIPv6Multicast_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IsIPv6Multicast_LTH);
            }
        }

        public static Field IsIPv6SiteLocal_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IsIPv6SiteLocal_LTH);
            }
        }

        public static Field ScopeId_LTH
        {
            get
            {
                return new Field(_tableName, Fields.ScopeId_LTH);
            }
        }

        #endregion Helpers

        #region Types

		/// <summary>
		/// Several names share a value: Configured, Ip, UnicastIp and NicIP are all 3. Dns equals
		/// DNS at 0, Dhcp equals DHCP at 1, GatewayAddress equals Gateway at 2, and WinServer
		/// equals Wins at 4. Enum.Parse accepts any of these names. Converting a shared value back
		/// to a string may return any name with that value, so text written from an IpType need not
		/// match the name used to set it.
		/// </summary>
		public enum Type
		{
DNS = 0,
            DHCP = 1,
            Gateway = 2,
            NicIP = 3,
            Wins = 4,
            Configured = NicIP,
            Dns = DNS, Dhcp = DHCP, Ip = NicIP, WinServer = Wins, GatewayAddress = Gateway, UnicastIp = NicIP,
        }
			

        #endregion Types

    }
}
