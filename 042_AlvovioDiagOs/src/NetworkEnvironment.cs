/*
 * Read-only host network settings, each exposed as a list of IpAddressRange: gateways, DHCP, DNS
 * and WINS servers, and local subnets.
 */
using System.Collections.Generic;

namespace Alvovio.Diag.Os
{
	public interface NetworkEnvironment
	{
		List<IpAddressRange> DefaultGateways { get; }
		List<IpAddressRange> DhcpServers { get; }
		List<IpAddressRange> DnsServers { get; }
		List<IpAddressRange> WinsServers { get; }
		List<IpAddressRange> LocalSubnets { get; }
	}
}
