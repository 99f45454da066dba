/*
 * Describes one network adapter as a typed row of NicTbl. Each property carries a FieldProperty
 * attribute naming NicTbl and the Fields member it is stored in. TableRow<Nic, NicTbl> ties this
 * row class to that table definition.
 */
using Alvovio.Diag.Framework;
using System.Net.NetworkInformation;

namespace Alvovio.Diag.Tables
{
    public class Nic : TableRow<Nic, NicTbl>
    {
        [FieldProperty(typeof(NicTbl), NicTbl.Fields.Id_LTH)] 
        public string Id { get; set; }

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.IndexIp4_LTH)]
        public int Ip4Index { get; set; }

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.IndexIp6_LTH)]
        public int Ip6Index { get; set; }

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.Name_LTH)] 
        public string Name { get; set; } 

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.Description_LTH)] 
        public string Description { get; set; } 

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.Mac_LTH)] 
        public string Mac { get; set; } 

        /// <summary>
        /// TypeOfNic here and Status below are enum properties that each list two columns. In
        /// NicTbl the first of each pair is declared Integer and the second VarChar.
        /// </summary>
        [FieldProperty(typeof(NicTbl), NicTbl.Fields.TypeI_LTH, NicTbl.Fields.Type_LTH)] 
        public NetworkInterfaceType TypeOfNic { get; set; }

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.StatusI, NicTbl.Fields.Status_LTHD)] 
        public OperationalStatus Status { get; set; }

        /// <summary>
        /// Speed and SpeedStr are separate properties on separate columns. SpeedI is declared
        /// BigInt to hold the long, and Speed_LTH is VarChar to hold the string.
        /// </summary>
        [FieldProperty(typeof(NicTbl), NicTbl.Fields.SpeedI)] 
        public long Speed { get; set; }

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.Speed_LTH)]
        public string SpeedStr { get; set; }

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.DnsSuffix_LTH)] 
        public string DnsSuffix { get; set; }

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.IsDnsEnabled_LTH)] 
        public bool IsDnsEnabled { get; set; } 

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.IsDynamicDnsEnabled_LTH)] 
        public bool IsDynamicDnsEnabled { get; set; }

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.FwProfile_LTH)]
        public bool FwProfile { get; set; }

        /// <summary>
        /// This is the only property in the class that passes a MinDbVersion argument to its
        /// attribute.
        /// </summary>
        [FieldProperty(typeof(NicTbl), NicTbl.Fields.FileDriver_LTH, MinDbVersion = "2.1.9")]
        public string FileDriver { get; set; }

        [FieldProperty(typeof(NicTbl), NicTbl.Fields.ipV4DHCPOn_LTH)]
        public bool ipV4DHCPOn { get; set; }

        
    }
}
