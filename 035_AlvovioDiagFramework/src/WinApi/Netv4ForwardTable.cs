using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
#pragma warning disable 0169, 0649

namespace Alvovio.Diag.Framework.WinApi
{
    public static partial class Network
    {
        /// <summary>
        /// Status is recomputed on every read. Any exception while reading the route table is
        /// swallowed and reported as not connected.
        /// </summary>
        public class IsNetv4Connected
        {
            // connected when a default route (destination 0.0.0.0) exists
            public bool Status
            {
                get
                {
                    bool connected = false;
                    try
                    {
                        Netv4ForwardTable.MIB_IPFORWARDROW[] routes = Netv4ForwardTable.GetTable();
                        if (routes != null)
                        {
                            foreach (Netv4ForwardTable.MIB_IPFORWARDROW route in routes)
                            {
                                if (route.dwForwardDest == 0)
                                {
                                    connected = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return connected;
                }
            }
        }

        public class Netv4ForwardTable
        {
            public enum ForwardProtocol : int
            {
                Other = 1, //not specified
                Local = 2, //local interface
                NetMGMT = 3, //static route
                ICMP = 4, //result of ICMP redirect
                EGP = 5, //Exterior Gateway Protocol
                GGP = 6, //Gateway-to-Gateway Protocol
                Hello = 7, //Hello protocol
                RIP = 8, //Routing Information Protocol
                IS_IS = 9, //Intermediate System-to-Intermediate System
                ES_IS = 10, //End System-to-Intermediate System
                CISCO = 11, //Cisco Interior Gateway Routing Protocol
                BBN = 12, //BBN Internet Gateway Protocol
                OSPF = 13, //Open Shortest Path First
                BGP = 14, //Border Gateway Protoco
                NT_AUTOSTATIC = 10002, //special auto static route
                NT_STATIC = 10006, //special static route
                NT_STATIC_NON_DOD = 10007
            }

            public enum ForwardType : int
            {
                Other = 1,  //Some other type not specified
                Invalid = 2, //An invalid route.
                Direct = 3,  // local route where next hop is final dest
                Indirect = 4 //remote route where next hop is not final dest
            }

            /// <summary>
            /// Field order and widths mirror the native forwarding row, because rows are read with
            /// PtrToStructure in sequence.
            /// </summary>
            public struct MIB_IPFORWARDROW
            {
                public UInt32 dwForwardDest;       // (destination IP address)
                public UInt32 dwForwardMask;       // (destination IP address mask)
                public Int32 dwForwardPolicy;   // (conditions for multi-path routes)
                public UInt32 dwForwardNextHop;
                public Int32 dwForwardIfIndex;
                public ForwardType dwForwardType;         //(~ forwarding method)
                public ForwardProtocol dwForwardProto;    // (~ routing mechanism)
                public Int32 dwForwardAge;      // (seconds since route was last updated or otherwise determined to be valid)
                public Int32 dwForwardNextHopAS;// Base on RFC 1520, identifies an autonomous system, which is a separately administered  network
                public Int32 dwForwardMetric1;
                public Int32 dwForwardMetric2;
                public Int32 dwForwardMetric3;
                public Int32 dwForwardMetric4;
                public Int32 dwForwardMetric5;
            }

            /// <summary>
            /// Only the count is read through this struct, and rows follow immediately after its 4
            /// bytes.
            /// </summary>
            public struct MIB_IPFORWARDTABLE
            {
                public Int32 dwNumEntries;
            }

            [DllImport("iphlpapi.dll")]
            private static extern UInt32 GetIpForwardTable(IntPtr pIpForwardTable, ref int pdwSize, bool bOrder);

            [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
            public static MIB_IPFORWARDROW[] GetTable()
            {
                MIB_IPFORWARDROW[] tTable = null;
                int routeSize = 0;
                // A sizing call without a buffer: routeSize receives the required length, and its
                // error code is expected.
                uint err = GetIpForwardTable(IntPtr.Zero, ref routeSize, false);
                IntPtr routeTable = Marshal.AllocHGlobal(routeSize);
                try
                {
                    err = GetIpForwardTable(routeTable, ref routeSize, false);
                    // Any failure on the real call returns null, and IsNetv4Connected treats null
                    // as not connected.
                    if (err != 0)
                        return null;

                    MIB_IPFORWARDTABLE tab = (MIB_IPFORWARDTABLE)Marshal.PtrToStructure(routeTable, typeof(MIB_IPFORWARDTABLE));
                    IntPtr rowPtr = (IntPtr)((long)routeTable + Marshal.SizeOf(tab.dwNumEntries));
                    tTable = new MIB_IPFORWARDROW[tab.dwNumEntries];
                    for (int i = 0; i < tab.dwNumEntries; i++)
                    {
                        MIB_IPFORWARDROW tcpRow = (MIB_IPFORWARDROW)Marshal.PtrToStructure(rowPtr, typeof(MIB_IPFORWARDROW));
                        tTable[i] = tcpRow;
                        rowPtr = (IntPtr)((long)rowPtr + Marshal.SizeOf(tcpRow));   // next entry
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(routeTable);
                }
                return tTable;
            }
        }
    } // Partial class: Network
}
