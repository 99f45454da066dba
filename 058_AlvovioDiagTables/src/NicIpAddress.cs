/*
 * Typed row for NicIpAddressTbl, holding per-address details, with the link value NicIpId stored
 * in the NicIpIdFK_LTH column. FieldProperty attributes bind each property to a
 * NicIpAddressTbl.Fields member, and TableRow<NicIpAddress, NicIpAddressTbl> ties the class to
 * that table. The class holds no logic beyond this attribute mapping.
 */
using System;
using Alvovio.Diag.Framework;
using System.Net.NetworkInformation;

namespace Alvovio.Diag.Tables
{
    public class NicIpAddress : TableRow<NicIpAddress, NicIpAddressTbl>
    {
        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.Id_LTH)]
        public string Id { get; set; }

        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.NicIpIdFK_LTH)]
        public string NicIpId { get; set; } 

        /// <summary>
        /// Each lifetime is a long on a BigInt column and sits beside a DateTime property on a
        /// DateTime column. They are independent properties, and nothing in this class keeps a
        /// lifetime and its date consistent.
        /// </summary>
        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.AddressPreferredLifetime_LTH)]
        public long AddressPreferredLifetime { get; set; } 

        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.AddressPreferredDate_LTH)]
        public DateTime AddressPreferredDate { get; set; } 

        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.AddressValidLifetime_LTH)]
        public long AddressValidLifetime { get; set; } 

        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.AddressValidDate_LTH)]
        public DateTime AddressValidDate { get; set; } 

        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.DhcpLeaseLifetime_LTH)]
        public long DhcpLeaseLifetime { get; set; } 

        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.DhcpLeaseDate_LTH)]
        public DateTime DhcpLeaseDate { get; set; } 

        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.IPv4Mask_LTH)]
        public string IPv4Mask { get; set; }
        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.IsDnsEligible_LTH)]
        public bool IsDnsEligible { get; set; }

        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.IsTransient_LTH)]
        public bool IsTransient { get; set; }

        /// <summary>
        /// PrefixOrigin and SuffixOrigin use the System.Net.NetworkInformation enums of the same
        /// names. Each is bound to an Integer column and a VarChar column, with the numeric column
        /// listed first.
        /// </summary>
        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.PrefixOriginI, NicIpAddressTbl.Fields.PrefixOrigin_LTH)]
        public PrefixOrigin PrefixOrigin { get; set; }

        [FieldProperty(typeof(NicIpAddressTbl), NicIpAddressTbl.Fields.SuffixOriginI, NicIpAddressTbl.Fields.SuffixOrigin_LTH)]
        public SuffixOrigin SuffixOrigin { get; set; }

        
    }
}
