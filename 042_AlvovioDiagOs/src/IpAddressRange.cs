/*
 * Models a remote address expression as the wildcard, a named server group, or a concrete IPv4 or
 * IPv6 range held as inclusive 128-bit bounds. Ranges come from text (a single address, an a-b
 * range, or an address with a /prefix or dotted mask), from integers, or from IPAddress values.
 * Text that fails to parse yields Type Invalid instead of an exception. Contains and Subtract
 * reason symbolically about named groups and numerically about bounds. Resolve swaps named groups
 * for concrete lists from a NetworkEnvironment, and ToString renders ranges back in canonical
 * form. MyTestNetEnv supplies fixed lists for such resolution.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.DirectoryServices;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Os
{
    public class IpAddressRange
    {
        /// <summary>
        /// Invalid marks an expression that failed to parse or whose bounds are out of order. Any
        /// and the five named groups carry no bounds; only IPv4 and IPv6 use lower_bound and
        /// upper_bound.
        /// </summary>
        public enum RangeType
        {
            Invalid,
            Any,
            IPv4, IPv6,
            DefaultGateways,
            DhcpServers,
            DnsServers,
            WinsServers,
            LocalSubnet
        }

        public RangeType Type { get; private set; }

        /// <summary>
        /// Bounds are inclusive. IPv4 values occupy only the low 32 bits, so both families share
        /// the same comparisons and arithmetic.
        /// </summary>
        private UInt128 lower_bound;
        private UInt128 upper_bound;

        /// <summary>
        /// Keywords match in any letter case because the text is lowercased first; anything else
        /// goes to ParseIpAddresses. A null expression throws on the lowercase call.
        /// </summary>
        public IpAddressRange(string expression)
        {
            expression = expression.ToLowerInvariant();
            switch (expression)
            {
                case "*":                   Type = RangeType.Any;               break;
                case "localsubnet":         Type = RangeType.LocalSubnet;       break;
                case "defaultgateway":      Type = RangeType.DefaultGateways;   break;
                case "dhcp":                Type = RangeType.DhcpServers;       break;
                case "dns":                 Type = RangeType.DnsServers;        break;
                case "wins":                Type = RangeType.WinsServers;       break;
                default:                    ParseIpAddresses(expression);       break;
            }
        }

        public IpAddressRange(uint address)
        {
            Type = RangeType.IPv4;
            lower_bound = upper_bound = address;
        }

        public IpAddressRange(uint address, uint mask)
        {
            Type = RangeType.IPv4;
            lower_bound = (UInt128)(address & mask);
            upper_bound = (UInt128)(address | ~mask);
        }

        /// <summary>
        /// Families other than IPv4 and IPv6 give Invalid, with no bounds set.
        /// </summary>
        public IpAddressRange(IPAddress address)
        {
            switch (address.AddressFamily)
            {
                case AddressFamily.InterNetwork:    Type = RangeType.IPv4;      break;
                case AddressFamily.InterNetworkV6:  Type = RangeType.IPv6;      break;
                default:
                    Type = RangeType.Invalid;
                    return;
            }

            lower_bound = upper_bound = new UInt128(address.GetAddressBytes(), true);
        }

        /// <summary>
        /// The start address alone decides IPv4 or IPv6. The range becomes Invalid when the end
        /// belongs to a different family or the start is above the end.
        /// </summary>
        public IpAddressRange(IPAddress address_begin, IPAddress address_end)
        {
            switch (address_begin.AddressFamily)
            {
                case AddressFamily.InterNetwork:    Type = RangeType.IPv4;      break;
                case AddressFamily.InterNetworkV6:  Type = RangeType.IPv6;      break;
                default:
                    Type = RangeType.Invalid;
                    return;
            }

            if (address_begin.AddressFamily == address_end.AddressFamily)
            {
                lower_bound = new UInt128(address_begin.GetAddressBytes(), true);
                upper_bound = new UInt128(address_end.GetAddressBytes(), true);
                if (lower_bound > upper_bound)
                    Type = RangeType.Invalid;
            }
            else
                Type = RangeType.Invalid;
        }

        /// <summary>
        /// Used by Subtract to build the leftover pieces; it takes the bounds and type as given,
        /// without checks.
        /// </summary>
        private IpAddressRange(UInt128 lower, UInt128 upper, RangeType type)
        {
            Type = type;
            lower_bound = lower;
            upper_bound = upper;
        }

        /// <summary>
        /// Answers whether that lies inside this. Named groups are compared by type and never
        /// resolved, so a concrete address and a named group are always distinct. Any on the right
        /// only overlaps anything narrower than Any. LocalSubnet is taken to contain
        /// DefaultGateways and DhcpServers.
        /// </summary>
        public MatchStatus Contains(IpAddressRange that)
        {
            // No entry is never contained and never overlapping
            if (that.Type == RangeType.Invalid)
                return new MatchStatus(false);

            switch (Type)
            {
                // Any is "unlimited" so it should always contain every non-empty range
                case RangeType.Any:
                    return new MatchStatus(true);

                // A gateway or DHCP group overlaps LocalSubnet without containing it, mirroring
                // the LocalSubnet case below, which contains them.
                case RangeType.DefaultGateways:
                case RangeType.DhcpServers:
                    if (Type == that.Type)
                        return new MatchStatus(true);

                    if (that.Type == RangeType.Any)
                        return new MatchStatus(false, true);

                    if (that.Type == RangeType.LocalSubnet)
                        return new MatchStatus(false, true);

                    return new MatchStatus(false);

                // Unlike the gateway and DHCP groups, DNS and WINS groups do not overlap
                // LocalSubnet; only Any overlaps them.
                case RangeType.DnsServers:
                case RangeType.WinsServers:
                    if (Type == that.Type)
                        return new MatchStatus(true);

                    if (that.Type == RangeType.Any)
                        return new MatchStatus(false, true);

                    return new MatchStatus(false);

                case RangeType.LocalSubnet:
                    switch (that.Type)
                    {
                        case RangeType.DefaultGateways:
                        case RangeType.DhcpServers:
                        case RangeType.LocalSubnet:
                            return new MatchStatus(true);

                        case RangeType.Any:
                            return new MatchStatus(false, true);
                    }
                    return new MatchStatus(false);

                // IPv4 and IPv6 never match each other; bounds are compared only within one
                // family.
                case RangeType.IPv4:
                    switch (that.Type)
                    {
                        case RangeType.Any:
                            return new MatchStatus(false, true);

                        case RangeType.IPv4:
                            return ContainsAddressRange(that);
                    }
                    return new MatchStatus(false);

                case RangeType.IPv6:
                    switch (that.Type)
                    {
                        case RangeType.Any:
                            return new MatchStatus(false, true);

                        case RangeType.IPv6:
                            return ContainsAddressRange(that);
                    }
                    return new MatchStatus(false);

                default:
                    return new MatchStatus(false);
            }
        }

        private MatchStatus ContainsAddressRange(IpAddressRange that)
        {
            MatchStatus result = new MatchStatus();
            result.contained = lower_bound <= that.lower_bound && that.upper_bound <= upper_bound;
            result.overlapped = result.contained || UInt128.max(lower_bound, that.lower_bound) <= UInt128.min(upper_bound, that.upper_bound);
            return result;
        }

        /// <summary>
        /// Returns what remains of this after removing that. An empty list means nothing remains.
        /// Null means it could not be worked out: a side is Invalid, the pairing of types is not
        /// handled, or two concrete ranges do not overlap. Callers must tell null from empty.
        /// </summary>
        public List<IpAddressRange> Subtract(IpAddressRange that)
        {
            // If either range is empty, subtract is not workable
            if (Type == RangeType.Invalid || that.Type == RangeType.Invalid)
                return null;

            // If that is everything, remove me entirely
            if (that.Type == RangeType.Any)
                return new List<IpAddressRange>();

            switch (Type)
            {
                case RangeType.DefaultGateways:
                case RangeType.DhcpServers:
                    // Gateway and DHCP groups are removed by LocalSubnet as well as by their own
                    // group, matching Contains.
                    if (that.Type == Type || that.Type == RangeType.LocalSubnet)
                        return new List<IpAddressRange>();
                    break;

                case RangeType.DnsServers:
                case RangeType.WinsServers:
                case RangeType.LocalSubnet:
                    if (that.Type == Type)
                        return new List<IpAddressRange>();
                    break;

                case RangeType.IPv4:
                case RangeType.IPv6:
                    if (that.Type == Type)
                        return Subtract(that.lower_bound, that.upper_bound, Type);
                    break;

                // Any is widened to the full IPv4 or IPv6 space by writing this object's own
                // bounds before the numeric subtraction, while Type stays Any.
                case RangeType.Any:
                    if (that.Type == RangeType.IPv4)
                    {
                        lower_bound = 0;    upper_bound = uint.MaxValue;
                        return Subtract(that.lower_bound, that.upper_bound, RangeType.IPv4);
                    }

                    if (that.Type == RangeType.IPv6)
                    {
                        lower_bound = 0;    upper_bound = new UInt128(ulong.MaxValue, ulong.MaxValue);
                        return Subtract(that.lower_bound, that.upper_bound, RangeType.IPv6);
                    }
                    break;
            }

            return null;
        }

        private List<IpAddressRange> Subtract(UInt128 lower, UInt128 upper, RangeType type)
        {
            // Subtraction is removing l..u from lb..ub
            // Separate off the two distinct ranges of up to lb..l-1 and u+1..ub
            if (UInt128.max(lower_bound, lower) <= UInt128.min(upper_bound, upper))
            {
                List<IpAddressRange> result = new List<IpAddressRange>();
                if (lower_bound < lower)
                    result.Add(new IpAddressRange(lower_bound, lower - 1, type));
                if (upper_bound > upper)
                    result.Add(new IpAddressRange(upper + 1, upper_bound, type));
                return result;
            }
            return null;
        }

        public bool Equals(IpAddressRange that)
        {
            if (Type != that.Type)
                return false;
            return (Type != RangeType.IPv4 && Type != RangeType.IPv6)
                    || (lower_bound == that.lower_bound && upper_bound == that.upper_bound);
        }

        /// <summary>
        /// Only concrete ranges name one family. Invalid gives None, and Any and all named groups
        /// give IpVersion.Any.
        /// </summary>
        public IpVersion GetIpVersion()
        {
            switch (Type)
            {
                case RangeType.Invalid: return IpVersion.None;
                case RangeType.IPv4:    return IpVersion.IPv4;
                case RangeType.IPv6:    return IpVersion.IPv6;
                default:                return IpVersion.Any;
            }
        }

        /// <summary>
        /// With an environment, each named group is replaced by the list its matching property
        /// returns. Any, concrete ranges and Invalid, or any type when env is null, come back as a
        /// one-item list holding this object itself.
        /// </summary>
        public List<IpAddressRange> Resolve(NetworkEnvironment env)
        {
            if (env != null)
            {
                switch (Type)
                {
                    case RangeType.DefaultGateways: return env.DefaultGateways;
                    case RangeType.DhcpServers:     return env.DhcpServers;
                    case RangeType.DnsServers:      return env.DnsServers;
                    case RangeType.WinsServers:     return env.WinsServers;
                    case RangeType.LocalSubnet:     return env.LocalSubnets;
                }
            }
            List<IpAddressRange> result = new List<IpAddressRange>();
            result.Add(this);
            return result;
        }

        /// <summary>
        /// Keywords come back in a fixed spelling whatever case the expression used, and Invalid
        /// prints as "???".
        /// </summary>
        public override string ToString()
        {
            switch (Type)
            {
                case RangeType.Any:             return "*";
                case RangeType.DefaultGateways: return "DefaultGateway";
                case RangeType.DhcpServers:     return "DHCP";
                case RangeType.DnsServers:      return "DNS";
                case RangeType.IPv4:            return ToIPv4String();
                case RangeType.IPv6:            return ToIPv6String();
                case RangeType.LocalSubnet:     return "LocalSubnet";
                case RangeType.WinsServers:     return "WINS";
            }
            return "???";
        }

        private string ToIPv4String()
        {
            // Simplest case -  just one IP address
            if (lower_bound == upper_bound)
                return FormatIPv4(lower_bound);

            // Check for the simplest address/mask form
            UInt128 diff = upper_bound - lower_bound;
            int    pref_len = diff.Log2() + 1;
            UInt128 mask2 = new UInt128(ulong.MaxValue, ulong.MaxValue) << pref_len;
            if (diff == ~mask2 && (lower_bound & mask2) == lower_bound)
                return FormatIPv4(lower_bound) + '/' + (32 - pref_len);

            return FormatIPv4(lower_bound) + '-' + FormatIPv4(upper_bound);
        }

        /// <summary>
        /// Only the low 32 bits are used, highest byte first, so 0x01020304 prints as 1.2.3.4.
        /// </summary>
        private string FormatIPv4(UInt128 address)
        {
            ulong num = address.ToUlong();
            return (num >> 24 & 0xFF) + "." + (num >> 16 & 0xFF) + "." + (num >> 8 & 0xFF) + "." + (num & 0xFF);
        }

        private string ToIPv6String()
        {
            // Simplest case -  just one IP address
            if (lower_bound == upper_bound)
                return FormatIPv6(lower_bound);

            // Check for the simplest address/mask form
            UInt128 diff = upper_bound - lower_bound;
            // Same aligned-block test over 128 bits. The four addresses ending 7334 to 7337 give
            // diff 3 and print as the /126 block.
            int pref_len = diff.Log2() + 1;
            UInt128 mask2 = new UInt128(ulong.MaxValue, ulong.MaxValue) << pref_len;
            if (diff == ~mask2 && (lower_bound & mask2) == lower_bound)
                return FormatIPv6(lower_bound) + '/' + (128 - pref_len);

            return FormatIPv6(lower_bound) + '-' + FormatIPv6(upper_bound);
        }

        /// <summary>
        /// An address whose bits above the low 32 equal exactly 0xFFFF is IPv4-mapped and prints as
        /// ::ffff: followed by the dotted quad, for example ::ffff:1.2.3.0. Other addresses print
        /// as hex groups with the longest zero run compressed.
        /// </summary>
        private string FormatIPv6(UInt128 address)
        {
            // Check for IPv4 compatibility addresses
            if ((address >> 32) == 0xFFFF)
                return "::ffff:" + FormatIPv4(address & uint.MaxValue);

            // Each group is lowercase hex without leading zeros, highest group first, so a zero
            // group is exactly "0", which the run search relies on.
            string[] groups = new string[8];
            groups[0] = ((address >> 112).ToUlong() & 0xFFFF).ToString("x");
            groups[1] = ((address >>  96).ToUlong() & 0xFFFF).ToString("x");
            groups[2] = ((address >>  80).ToUlong() & 0xFFFF).ToString("x");
            groups[3] = ((address >>  64).ToUlong() & 0xFFFF).ToString("x");
            groups[4] = ((address >>  48).ToUlong() & 0xFFFF).ToString("x");
            groups[5] = ((address >>  32).ToUlong() & 0xFFFF).ToString("x");
            groups[6] = ((address >>  16).ToUlong() & 0xFFFF).ToString("x");
            groups[7] = ((address >>   0).ToUlong() & 0xFFFF).ToString("x");

            // Find the longest substring of 0-groups
            int best_zero_start = -1;
            int best_zero_length = 0;
            // Scans for the longest run of "0" groups. The first run wins a tie because only a
            // strictly longer run replaces it, and a single zero group counts as a run. Jumping i
            // to the end of a new best run skips its inner positions.
            for (int i = 0; i < 8; ++i)
            {
                int j;
                for (j = i; j < 8; ++j)
                    if (groups[j] != "0")
                        break;
                if (j - i > best_zero_length)
                {
                    best_zero_length = j - i;
                    best_zero_start = i;
                    i = j - 1;
                }
            }

            // String of zeroes always shorter than repeated "::"
            string result = "";
            bool need_colon = false;
            // The best run is written as "::" and skipped, and need_colon is cleared so the next
            // group follows the double colon directly. For example, 2001:db8:0:0:0:0:0:1 prints
            // 2001:db8::1, and all zeros prints ::.
            for (int i = 0; i < 8; ++i)
            {
                if (i == best_zero_start)
                {
                    result += "::";
                    i += best_zero_length;
                    need_colon = false;
                }
                if (need_colon)
                    result += ":";
                // i reaches 8 when the zero run ends the address, so 1:0:0:0:0:0:0:0 prints 1::
                // with nothing after it.
                if (i < 8)
                    result += groups[i];
                need_colon = true;
            }
            return result;
        }

        private void ParseIpAddresses(string address)
        {
            string sMask = null;

            // Separate and parse any mask
            int iSepLoc = address.IndexOf('/');
            if (iSepLoc >= 0)
            {
                // Process mask after we've parsed base address
                sMask = address.Substring(iSepLoc + 1);
                address = address.Substring(0, iSepLoc);
            }

            // Separate and parse the upper half of range
            string sUpper = null;
            if (sMask == null)
            {
                iSepLoc = address.IndexOf('-');
                if (iSepLoc >= 0)
                {
                    sUpper = address.Substring(iSepLoc + 1);
                    address = address.Substring(0, iSepLoc);
                }
            }

            // Parse base address and range end, if it exists
            try
            {
                // IPAddress.Parse throws on text such as "blarg"; the catch below turns that, and
                // any other exception, into Invalid.
                IPAddress address1 = IPAddress.Parse(address);
                IPAddress address2 = address1;      // Default upper same as lower
                if (sUpper != null)
                    address2 = IPAddress.Parse(sUpper);

                // Record the address family and construct a suitable integer
                switch (address1.AddressFamily)
                {
                    case AddressFamily.InterNetwork: Type = RangeType.IPv4; break;
                    case AddressFamily.InterNetworkV6: Type = RangeType.IPv6; break;
                    default:
                        Type = RangeType.Invalid;
                        return;
                }

                // The range is kept only when both ends share a family and, after any mask, lower
                // is not above upper; every other path falls to Invalid. A mask that sets Invalid
                // itself leaves Type Invalid through the early return.
                if (address1.AddressFamily == address2.AddressFamily)
                {
                    lower_bound = new UInt128(address1.GetAddressBytes(), true);
                    upper_bound = new UInt128(address2.GetAddressBytes(), true);
                    if (sMask != null)
                        ParseIpAddressMask(sMask);
                    if (lower_bound <= upper_bound)
                        return;
                }
            }
            catch { }
            Type = RangeType.Invalid;
        }

        /// <summary>
        /// Widens the already parsed bounds to the whole block that the mask describes, or sets
        /// Invalid when the mask text does not fit the family.
        /// </summary>
        private void ParseIpAddressMask(string mask)
        {
            // Two choices for encoding the mask, A.B.C.D or N
            // IPv6 is just N
            UInt128 all_ones = new UInt128(ulong.MaxValue, ulong.MaxValue);

            // Parse all decimal format, e.g. 1.2.3.4/24, but keep it within the domain
            if (Regex.IsMatch(mask, "^[0-9]{1,3}$"))
            {
                // The regex has already limited the text to one to three digits. A length beyond
                // the family's width falls through to Invalid, because the dotted branch is an
                // else.
                int len = SdConvert.ChangeType<int>(mask, 129);
                if ((Type == RangeType.IPv4 && len <= 32)
                        || (Type == RangeType.IPv6 && len <= 128))
                {
                    // Create a mask of 1's by clearing the lower N from an address of all 1's
                    all_ones <<= (Type == RangeType.IPv4 ? 32 : 128) - len;
                    lower_bound &= all_ones;
                    upper_bound |= ~all_ones;
                    return;
                }
            }

            // For IPv4 only, parse dotted-quad format, e.g. 1.2.3.4/255.255.255.0
            else if (Type == RangeType.IPv4
                    && Regex.IsMatch(mask, @"^([0-9]{1,3}\.){3}[0-9]{1,3}$"))
            {
                // There is a 32-bit mask created by concatenating the 8-bit masks
                // 255 == 0b11111111
                // 254 == 0b11111110
                // 252 == 0b11111100
                // 248 == 0b11111000
                // 240 == 0b11110000
                // 224 == 0b11100000
                // 192 == 0b11000000
                // 128 == 0b10000000
                //   0 == 0b00000000
                // All of the leading sections have to be 255, then a transion bit
                // makes sure all of the sections following it (to the right) are 0 as well.
                string[] components = mask.Split('.');
                bool leading = true;
                foreach (string deci in components)
                {
                    int comp = SdConvert.ChangeType<int>(deci, 256);
                    switch (comp)
                    {
                        case 255:   if (!leading) { Type = RangeType.Invalid; return; }
                                    break;

                        case 128:
                        case 192:
                        case 224:
                        case 240:
                        case 248:
                        case 252:
                        case 254:   if (!leading) { Type = RangeType.Invalid; return; }
                                    leading = false;
                                    break;

                        case 0:     leading = false;
                                    break;

                        default:    Type = RangeType.Invalid;
                                    return;
                    }
                    all_ones = (all_ones << 8) | (ulong)comp;
                }

                // Now, apply the mask to build address1..address2
                lower_bound &= all_ones;
                upper_bound |= ~all_ones;
                return;
            }
            
            // If we fell through, the mask is invalid
            Type = RangeType.Invalid;
        }
    }

    /// <summary>
    /// Network environment with fixed addresses in the 1.2.x.x and 1.3.x.x space. Each property
    /// builds a fresh list on every read, so changes to a returned list do not carry over.
    /// </summary>
    class MyTestNetEnv : NetworkEnvironment
    {
        public List<IpAddressRange> LocalSubnets
        {
            get { return BuildList(new string[] { "1.2.3.0/24", "1.2.4.0/22" }); }
        }

        public List<IpAddressRange> DefaultGateways
        {
            get { return BuildList(new string[] { "1.2.3.1" }); }
        }

        public List<IpAddressRange> DhcpServers
        {
            get { return BuildList(new string[] { "1.2.3.4" }); }
        }

        public List<IpAddressRange> DnsServers
        {
            get { return BuildList(new string[] { "1.2.3.4", "1.2.4.4" }); }
        }

        public List<IpAddressRange> WinsServers
        {
            get { return BuildList(new string[] { "1.3.5.4", "1.2.5.4" }); }
        }

        static private List<IpAddressRange> BuildList(string[] addresses)
        {
            List<IpAddressRange> result = new List<IpAddressRange>();
            foreach (string s in addresses)
                result.Add(new IpAddressRange(s));
            return result;
        }

        public override string ToString()
        {
            return "Test net environment (local subnets = 1.2.3.0/24, 1.2.4.0/22)";
        }
    }
}
