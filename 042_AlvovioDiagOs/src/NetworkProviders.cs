/*
 * Declares two table schemas, one for Winsock protocol provider entries and one for namespace
 * provider entries. Each class holds its own static table name, lists its columns in a Fields enum
 * whose FieldEnum attribute gives each column's storage type, and exposes one static Field
 * property per column for building queries. Each class also carries enums of Winsock constants
 * (address families, socket types, protocols, namespace types) that give names to integer codes.
 * The two classes share no state, and nothing in this file reads the system or the database.
 */
using System;
using Alvovio.Diag.Framework;
using Microsoft.Win32;
using System.Management;

namespace Alvovio.Diag.Os
{
    ////////////////////////////////////////////////////////////////////////////////////////////////
    // ProtocolProvidersTbl
    public class ProtocolProvidersTbl : Table
    {
        /// <summary>
        /// Hides the base class's _tableName with this class's own static copy. ToString and every
        /// Field property below read this copy, so changing the string changes the table name that
        /// all of this class's Field values carry.
        /// </summary>
        static new string _tableName = "ProtocolProvidersTbl";
        /// <summary>
        /// Static and parameterless, so it is called on the type, as
        /// ProtocolProvidersTbl.ToString(), and returns the table name rather than any per-instance
        /// text.
        /// </summary>
        public static new String ToString(){ return _tableName;}        
        public enum Fields : int
        {
            [FieldEnum(FieldType.Text)]
            EntryType_LTH,
            [FieldEnum(FieldType.Text)]
            Description_LTH,
            [FieldEnum(FieldType.Text)]
            ProviderID_LTH,
            [FieldEnum(FieldType.Int)]
            EntryID_LTH,
            [FieldEnum(FieldType.Int)]
            Version_LTH,
            [FieldEnum(FieldType.Int)]
            AddressFamilyI,
            [FieldEnum(FieldType.Text)]
            AddressFamily_LTHD,
            [FieldEnum(FieldType.Int)]
            MaxLength_LTH,
            [FieldEnum(FieldType.Int)]
            MinLength_LTH,
            [FieldEnum(FieldType.Int)]
            SocketTypeI,
            [FieldEnum(FieldType.Text)]
            SocketType_LTHD,
            [FieldEnum(FieldType.Int)]
            ProtocolI,
            [FieldEnum(FieldType.Text)]
            Protocol_LTHD,
            [FieldEnum(FieldType.Int)]
            ChainLength_LTH
        }//end Fields enum
        //----------------------------------------------------------------
        public Fields Columns { get; private set; }
        //----------------------------------------------------------------
        public ProtocolProvidersTbl()
        {
        }//end ctor

        /// <summary>
        /// Each read builds a new Field from the table name and the matching Fields member. Every
        /// property below follows the same pattern, one per enum member.
        /// </summary>
        public static Field EntryType_LTH
        {
            get { return new Field(_tableName, Fields.EntryType_LTH);}
        }

        public static Field Description_LTH
        {
            get { return new Field(_tableName, Fields.Description_LTH);}
        }

        public static Field ProviderID_LTH
        {
            get { return new Field(_tableName, Fields.ProviderID_LTH);}
        }

        public static Field EntryID_LTH
        {
            get { return new Field(_tableName, Fields.EntryID_LTH);}
        }

        public static Field Version_LTH
        {
            get { return new Field(_tableName, Fields.Version_LTH);}
        }

        public static Field AddressFamilyI
        {
            get { return new Field(_tableName, Fields.AddressFamilyI);}
        }

        public static Field AddressFamily_LTHD
        {
            get { return new Field(_tableName, Fields.AddressFamily_LTHD);}
        }

        public static Field MaxLength_LTH
        {
            get { return new Field(_tableName, Fields.MaxLength_LTH);}
        }

        public static Field MinLength_LTH
        {
            get { return new Field(_tableName, Fields.MinLength_LTH);}
        }

        public static Field SocketTypeI
        {
            get { return new Field(_tableName, Fields.SocketTypeI);}
        }

        public static Field SocketType_LTHD
        {
            get { return new Field(_tableName, Fields.SocketType_LTHD);}
        }

        public static Field ProtocolI
        {
            get { return new Field(_tableName, Fields.ProtocolI);}
        }

        public static Field Protocol_LTHD
        {
            get { return new Field(_tableName, Fields.Protocol_LTHD);}
        }

        public static Field ChainLength_LTH
        {
            get { return new Field(_tableName, Fields.ChainLength_LTH);}
        }

        /// <summary>
        /// Numbers match the Winsock AF_ address family constants of the same names. The list skips
        /// 20 and 27, so casting either number to this enum gives no name, and ToString returns
        /// only the digits, for example "20".
        /// </summary>
        public enum AddressFamilyType : int
        {
            AF_UNIX = 1,              // local to host (pipes, portals)
            AF_INET = 2,              // internetwork: UDP, TCP, etc.
            AF_IMPLINK = 3,           // arpanet imp addresses
            AF_PUP = 4,               // pup protocols: e.g. BSP
            AF_CHAOS = 5,             // mit CHAOS protocols
            AF_IPX = 6,               // IPX and SPX
            AF_ISO = 7,               // ISO protocols
            AF_ECMA = 8,              // european computer manufacturers
            AF_DATAKIT = 9,           // datakit protocols
            AF_CCITT = 10,            // CCITT protocols, X.25 etc
            AF_SNA = 11,              // IBM SNA
            AF_DECnet = 12,           // DECnet
            AF_DLI = 13,              // Direct data link interface
            AF_LAT = 14,              // LAT
            AF_HYLINK = 15,           // NSC Hyperchannel
            AF_APPLETALK = 16,        // AppleTalk
            AF_NETBIOS = 17,          // NetBios-style addresses
            AF_VOICEVIEW = 18,        // VoiceView
            AF_FIREFOX = 19,          // Protocols from Firefox
            AF_BAN = 21,              // Banyan
            AF_ATM = 22,              // Native ATM Services
            AF_INET6 = 23,            // Internetwork Version 6
            AF_CLUSTER = 24,          // Microsoft Wolfpack
            AF_12844 = 25,            // IEEE 1284.4 WG AF
            AF_IRDA = 26,             // IrDA
            AF_NETDES = 28,            // Network Designers OSI & gateway enabled protocols
            AF_TCNPROCESS = 29, 
            AF_TCNMESSAGE = 30, 
            AF_ICLFXBM = 31, 
            AF_BTH = 32,              // Bluetooth RFCOMM/L2CAP protocols 
        }//end AddressFamilyType enum

        /// <summary>
        /// Values match the Winsock SOCK_ socket type constants, numbered 1 to 5 with no gaps.
        /// </summary>
        public enum SocketType : int
        {
	        SOCK_STREAM = 1,              // stream socket
	        SOCK_DGRAM = 2,               // datagram socket
	        SOCK_RAW = 3,                 // raw-protocol interface
	        SOCK_RDM = 4,                 // reliably-delivered message
	        SOCK_SEQPACKET = 5,           // sequenced packet stream
        }//end SocketType enum

        /// <summary>
        /// Values match the Winsock protocol numbers of the same names. BTHPROTO_RFCOMM, a
        /// Bluetooth protocol, sits among the IPPROTO_ values at 3, so this one number space mixes
        /// protocol families. Numbers between the listed values, such as 10, have no name when
        /// cast.
        /// </summary>
        public enum ProtocolType : int
        {
	        IPPROTO_IP = 0,               // dummy for IP
	        IPPROTO_ICMP = 1,             // control message protocol
	        IPPROTO_IGMP = 2,             // group management protocol
	        BTHPROTO_RFCOMM = 3,          // RFCOMM (Bluetooth)
	        IPPROTO_IPV4 = 4,             // IPv4
	        IPPROTO_ST = 5,               // ST2 (Stream protocol)
	        IPPROTO_TCP = 6,              // tcp
	        IPPROTO_CBT = 7,              // core based trees
	        IPPROTO_EGP = 8,              // exterior gateway protocol
	        IPPROTO_IGP = 9,              // interior gateway protocol
	        IPPROTO_PUP = 12,             // pup
	        IPPROTO_UDP = 17,             // user datagram protocol
	        IPPROTO_IDP = 22,             // xns idp
	        IPPROTO_RDP = 27,             // RDP
	        IPPROTO_IPV6 = 41,            // IPv6
	        IPPROTO_ROUTING = 43,         // IPv6 Routing header
	        IPPROTO_FRAGMENT = 44,        // IPv6 fragmentation header
	        IPPROTO_ESP = 50,             // IPSec ESP
	        IPPROTO_AH = 51,              // IPSec AH
	        IPPROTO_ICMPV6 = 58,          // ICMPv6
	        IPPROTO_NONE = 59,            // IPv6 No Next Header
	        IPPROTO_DSTOPTS = 60,         // IPv6 Destination Options
	        IPPROTO_ND = 77,
	        IPPROTO_ICLFXBM	= 78,
	        IPPROTO_PIM	= 103,            // Protocol Independent Multicast
	        IPPROTO_PGM	= 113,            // PGM
	        IPPROTO_L2TP = 115,           // L2TP Header
	        IPPROTO_SCTP = 132,	          // SCTP Protocol
	        IPPROTO_RAW	= 255,            // raw IP packet
        }//end ProtocolType
        
    }//end class ProtocolProvidersTbl
    ////////////////////////////////////////////////////////////////////////////////////////////////     

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // NamespaceProvidersTbl
    public class NamespaceProvidersTbl : Table
    {
        /// <summary>
        /// Same hiding pattern as in ProtocolProvidersTbl. This is the table name returned by
        /// ToString and carried by every Field property in this class.
        /// </summary>
        static new string _tableName = "NamespaceProvidersTbl";
        public static new String ToString(){ return _tableName;}        
        /// <summary>
        /// Implicit numbering from 0: Description_LTH is 0 and Version_LTH is 5. NamespaceID is an
        /// Int column beside the Text column NamespaceID_LTHD, and Active_LTH is the only Bool
        /// column in either table.
        /// </summary>
        public enum Fields : int
        {
            [FieldEnum(FieldType.Text)]
            Description_LTH,
            [FieldEnum(FieldType.Text)]
            ProviderID_LTH,
            [FieldEnum(FieldType.Int)]
            NamespaceID,
            [FieldEnum(FieldType.Text)]
            NamespaceID_LTHD,
            [FieldEnum(FieldType.Bool)]
            Active_LTH,
            [FieldEnum(FieldType.Int)]
            Version_LTH
        }//end Fields enum
        //----------------------------------------------------------------
        public Fields Columns { get; private set; }
        //----------------------------------------------------------------
        public NamespaceProvidersTbl()
        {
        }//end ctor

        /// <summary>
        /// One static property per Fields member, each building a new Field from the table name on
        /// every read.
        /// </summary>
        public static Field Description_LTH
        {
            get { return new Field(_tableName, Fields.Description_LTH);}
        }

        public static Field ProviderID_LTH
        {
            get { return new Field(_tableName, Fields.ProviderID_LTH);}
        }

        public static Field NamespaceID
        {
            get { return new Field(_tableName, Fields.NamespaceID);}
        }

        public static Field NamespaceID_LTHD
        {
            get { return new Field(_tableName, Fields.NamespaceID_LTHD);}
        }

        public static Field Active_LTH
        {
            get { return new Field(_tableName, Fields.Active_LTH);}
        }

        public static Field Version_LTH
        {
            get { return new Field(_tableName, Fields.Version_LTH);}
        }
        /// <summary>
        /// Values match the Winsock NS_ namespace constants. NS_ALL is 0, and many numbers between
        /// 16 and 60 are unlisted, so they cast to no name.
        /// </summary>
        public enum NameSpaceType : int
        {
	        NS_ALL = 0, 
	        NS_SAP = 1, 
	        NS_NDS = 2, 
	        NS_PEER_BROWSE = 3, 
	        NS_SLP = 5, 
	        NS_DHCP = 6, 
	        NS_TCPIP_LOCAL = 10, 
	        NS_TCPIP_HOSTS = 11, 
	        NS_DNS = 12, 
	        NS_NETBT = 13, 
	        NS_WINS = 14, 
	        NS_NLA = 15,	
            NS_BTH = 16, 
	        NS_NBP = 20, 
	        NS_MS = 30, 
	        NS_STDA = 31, 
	        NS_NTDS = 32, 
	        NS_EMAIL = 37, 
	        NS_PNRPNAME = 38, 
	        NS_PNRPCLOUD = 39, 
	        NS_X500 = 40, 
	        NS_NIS = 41, 
	        NS_NISPLUS = 42, 
	        NS_WRQ = 50,
	        NS_NETDES = 60, 
        }//end NameSpaceType
    }//end class NamespaceProvidersTbl
    ////////////////////////////////////////////////////////////////////////////////////////////////    
}//end namespace
