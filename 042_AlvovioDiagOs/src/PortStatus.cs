/*
 * Port state flags; Open and Restricted are separate bits and may combine.
 */
using System;

namespace Alvovio.Diag.Os
{
	[Flags]
	public enum PortStatus : int
	{
		Closed = 0,
		Open = 1,
		Restricted = 2
	}
}
