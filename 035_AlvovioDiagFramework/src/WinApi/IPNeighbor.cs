/*
 * Represents one entry of the Windows IP neighbor table as a read-only object built from either of
 * two native row layouts. The public constructor takes the boxed row that Marshal.PtrToStructure
 * produces and picks one of two Init overloads by its runtime type. Each overload copies the
 * address, the physical address bytes and the adapter index, then derives the remaining fields.
 * The older IPv4-only rows carry a type but no state, so state and reachability are inferred from
 * the type. The newer rows carry state and flags, so the type is inferred from the state.
 */
using System;

namespace Alvovio.Diag.Framework.WinApi
{
    public static partial class Network
    {
        /// <summary>
        /// Every property has a private setter and is assigned only by the Init overloads, so an
        /// instance does not change after construction. Properties that a row layout lacks keep
        /// their defaults, such as AdapterLuid 0 and IsRouter false for older IPv4 rows.
        /// </summary>
        public class IPNeighbor
        {
            /// <summary>
            /// Defines the type of IP neighbor
            /// </summary>
            /// <remarks>Base on Microsoft's MIB value of an Internet Network Address to Physical</remarks>
            public enum EntryType
            {
                /// <summary>
                /// MIB_IPNETROW.Type is marshalled straight into this enum, so these numbers must
                /// match the native type values.
                /// </summary>
                Other = 1, /* other than the following type */
                Invalid = 2, /* an invalidated mapping */
                Dynamic = 3, /* dynamically determined mapping */
                Static = 4 /* statically configured mapping */
            }

            /// <summary>
            /// Specifies the possible IP addresses state types
            /// </summary>
            public enum NeighborState
            {
                /// Neighbor unreachability detection is performing address resolution.
                Incomplete = 1,

                /// Neighbor unreachability detection has sent neighbor solicitation messages.
                Probe = 2,

                /// Neighbor unreachability detection has confirmed the neighbor is unreachable.
                Unreachable = 0,

                /// Neighbor unreachability detection has waited for a reachability confirmation before entering the probe state.
                Delay = 3,

                /// <summary>
                /// Init casts the native State field directly to this enum, so every value from
                /// Unreachable at 0 through Permanent at 6 must keep the native numbering.
                /// </summary>
                Stale = 4,

                Reachable = 5,

                Permanent = 6
            }

            public System.Net.IPAddress IPAddress { get; private set; }
            public System.Net.NetworkInformation.PhysicalAddress MACAddress { get; private set; }
            public int AdapterIndex { get; private set; }
            public UInt64 AdapterLuid { get; private set; }
            public EntryType Type { get; private set; } // not exposed in MIB_IPNET_ROW2
            public NeighborState State { get; private set; }
            public bool IsRouter { get; private set; }
            public bool IsReachable { get; private set; }
            /// <summary>
            /// A newer row sets only one of the two elapsed-time properties, chosen by IsReachable,
            /// and the other stays 0; an older row leaves both at 0.
            /// </summary>
            public UInt32 MillisecondsSinceLastReachable { get; private set; }
            public UInt32 MillisecondsSinceLastUnreachable { get; private set; }

            public override string ToString()
            {
                // A missing part prints as the text null, so the result always has the form
                // address => physical address.
                string ip = (IPAddress == null) ? "null" : IPAddress.ToString();
                string mac = (MACAddress == null) ? "null" : MACAddress.ToString();
                return ip + " => " + mac;
            }

            /// <summary>
            /// Takes object because Marshal.PtrToStructure returns a boxed struct. Any other type,
            /// including null, fails both type tests and raises ArgumentException.
            /// </summary>
            public IPNeighbor(object row)
            {
                if (row is _Internals.MIB_IPNETROW)
                {
                    Init((_Internals.MIB_IPNETROW)row);
                }
                else if (row is _Internals.MIB_IPNET_ROW2)
                {
                    Init((_Internals.MIB_IPNET_ROW2)row);
                }
                else
                {
                    throw new ArgumentException("row");
                }
            }

            private void Init(_Internals.MIB_IPNETROW row)
            {
                // dwAddr holds the IPv4 bytes in network order, which is the layout the
                // IPAddress(long) constructor reads.
                this.IPAddress = new System.Net.IPAddress((long)row.dwAddr);
                // Caps the copy at the 8-byte inline array so a larger reported length cannot
                // overrun it; a reported length of 6 yields a 6-byte address.
                UInt32 actual_addr_length = Math.Min(row.dwPhysAddrLen, 8);
                byte[] all_bytes = new byte[actual_addr_length];
                Array.Copy(row.bPhysAddr, all_bytes, actual_addr_length);
                this.MACAddress = new System.Net.NetworkInformation.PhysicalAddress(all_bytes);
                this.AdapterIndex = (int)row.dwIndex;
                this.Type = row.Type;

                // The older row has no state, so every type except Invalid counts as reachable.
                // Invalid maps to Incomplete, and any other type maps to Reachable.
                this.IsReachable = (Type != EntryType.Invalid);
                this.State = (Type == EntryType.Invalid) ? NeighborState.Incomplete :
                    (this.IsReachable ? NeighborState.Reachable : NeighborState.Unreachable);
            }

            private void Init(_Internals.MIB_IPNET_ROW2 row)
            {
                // The address union is read by family. IPv4 uses the 4-byte field at offset 4; any
                // other family is treated as IPv6, with its 16 bytes and scope id.
                if (row.Address.sin_family == _Internals.AddressFamily.INet)
                {
                    this.IPAddress = new System.Net.IPAddress((long)row.Address.sin_addr);
                }
                else
                {
                    this.IPAddress = new System.Net.IPAddress(row.Address.sin6_addr.Byte, (long)row.Address.sin6_scope_id);
                }

                // Same cap as for the older row, this time against the 32-byte inline array.
                UInt32 actual_addr_length = Math.Min(row.PhysicalAddressLength, 32u);
                byte[] all_bytes = new byte[actual_addr_length];
                Array.Copy(row.PhysicalAddress, all_bytes, actual_addr_length);
                this.MACAddress = new System.Net.NetworkInformation.PhysicalAddress(all_bytes);

                this.AdapterIndex = (int)row.InterfaceIndex;
                this.AdapterLuid = row.InterfaceLuid;

                this.State = (NeighborState)row.State;
                // Bit 0 of Flags marks a router and bit 1 marks reachability. Each bit is masked
                // separately, so Flags 3 sets both properties.
                this.IsRouter = ((_Internals.MIB_IPNET_ROW2.EntryFlags)((byte)row.Flags & 1)) == 
                    _Internals.MIB_IPNET_ROW2.EntryFlags.IsRouter;
                this.IsReachable = ((_Internals.MIB_IPNET_ROW2.EntryFlags)((byte)row.Flags & 2)) ==
                    _Internals.MIB_IPNET_ROW2.EntryFlags.IsReachable;

                // Following calculations based on MSDN documentation
                // http://msdn.microsoft.com/en-us/library/ff569710%28v=vs.85%29
                this.MillisecondsSinceLastReachable = (this.IsReachable) ? 0 : row.LastReachableStateChange;
                this.MillisecondsSinceLastUnreachable = (uint)((this.IsReachable) ? row.LastReachableStateChange : 0);

                this.Type = EntryType.Invalid;
                // Only Permanent and Reachable yield a specific type (Static and Dynamic); every
                // other state keeps Invalid.
                switch (row.State)
                {
                    case NeighborState.Permanent:
                        this.Type = EntryType.Static;
                        break;
                    case NeighborState.Reachable:
                        this.Type = EntryType.Dynamic;
                        break;
                }
            }
        }
    }
}
