/*
 * Each full match includes its partial bit: FullMatch_IPv4 3 = 1|2, and FullMatch 15 = 3|12.
 */
using System;

namespace Alvovio.Diag.Os
{
	[Flags]
	public enum PortConnectivity : int
	{
		Closed = 0,
		PartialMatch_IPv4 = 1,
		FullMatch_IPv4 = 3,
		PartialMatch_IPv6 = 4,
		FullMatch_IPv6 = 12,
		PartialMatch = 5,
		FullMatch = 15
	}
}
