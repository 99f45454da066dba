/*
 * Typed row for NicIpTbl: each property names the NicIpTbl.Fields member it maps to, and
 * TableRow<NicIp, NicIpTbl> links this class to that table definition.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class NicIp : TableRow<NicIp, NicIpTbl>
    {
        [FieldProperty(typeof(NicIpTbl), NicIpTbl.Fields.IdFK_LTH)]
        public string Id { get; set; }

        /// <summary>
        /// IpType holds a NicIpTbl.Type value bound to two columns: the Integer TypeI column and
        /// the VarChar Type_LTH column.
        /// </summary>
        [FieldProperty(typeof(NicIpTbl), NicIpTbl.Fields.TypeI, NicIpTbl.Fields.Type_LTH)]
        public NicIpTbl.Type IpType { get; set; }

        [FieldProperty(typeof(NicIpTbl), NicIpTbl.Fields.Address_LTH)]
        public string Address { get; set; }

        [FieldProperty(typeof(NicIpTbl), NicIpTbl.Fields.AddressFamily_LTH)]
        public string AddressFamily { get; set; }

        [FieldProperty(typeof(NicIpTbl), NicIpTbl.Fields.IsIPv6LinkLocal_LTH)]
        public bool IsIPv6LinkLocal { get; set; } 

        [FieldProperty(typeof(NicIpTbl), NicIpTbl.Fields.IsIPv6Multicast_LTH)]
        public bool IsIPv6Multicast { get; set; } 

        [FieldProperty(typeof(NicIpTbl), NicIpTbl.Fields.IsIPv6SiteLocal_LTH)]
        public bool IsIPv6SiteLocal { get; set; } 

        /// <summary>
        /// The long matches the BigInt type declared for ScopeId_LTH.
        /// </summary>
        [FieldProperty(typeof(NicIpTbl), NicIpTbl.Fields.ScopeId_LTH)]
        public long ScopeId { get; set; } 

        
    }
}
