using System.Linq;
using Alvovio.Diag.Os;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>The address ranges that the firewall checks compare rule scopes with (IpAddressRange on UInt128).</summary>
    public class FirewallScopeTests
    {
        [Fact]
        public void Ipv4ScopesContainSubtractAndFormat()
        {
            var net = new IpAddressRange("10.0.0.0/8");
            Assert.Equal("10.0.0.0/8", net.ToString());

            MatchStatus inside = net.Contains(new IpAddressRange("10.1.2.3"));
            Assert.True(inside.contained);
            MatchStatus across = net.Contains(new IpAddressRange("9.255.255.255-10.0.0.1"));
            Assert.False(across.contained);
            Assert.True(across.overlapped);

            var rest = net.Subtract(new IpAddressRange("10.1.0.0/16")).Select(r => r.ToString());
            Assert.Equal(new[] { "10.0.0.0/16", "10.2.0.0-10.255.255.255" }, rest);
            Assert.Equal(IpAddressRange.RangeType.Invalid, new IpAddressRange("10.0.0.9-10.0.0.1").Type);
        }

        [Fact]
        public void Ipv6RangesCarryAcrossThe64BitHalves()
        {
            Assert.Equal("2001:db8::/32", new IpAddressRange("2001:DB8::/32").ToString());
            Assert.Equal("::ffff:192.168.1.1", new IpAddressRange("::ffff:192.168.1.1").ToString());

            // Removing the lower half of a /64 leaves a /65 that starts at bit 63 of the low half.
            var rest = new IpAddressRange("2001:db8::/64").Subtract(new IpAddressRange("2001:db8::-2001:db8::7fff:ffff:ffff:ffff"));
            Assert.Equal(new[] { "2001:db8:0:0:8000::/65" }, rest.Select(r => r.ToString()));

            // Any minus one IPv6 address splits the whole 128-bit space around it.
            var around = new IpAddressRange("*").Subtract(new IpAddressRange("::1"));
            Assert.Equal(new[] { "::", "::2-ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffff" }, around.Select(r => r.ToString()));
        }
    }
}
