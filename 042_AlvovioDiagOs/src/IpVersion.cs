/*
 * IP version flags where Any equals IPv4 | IPv6, that is 1 | 2 = 3.
 */
using System;

namespace Alvovio.Diag.Os
{
	[Flags]
	public enum IpVersion : int
	{
		None = 0,
		IPv4 = 1,
		IPv6 = 2,
		Any = 3,
	}

}
