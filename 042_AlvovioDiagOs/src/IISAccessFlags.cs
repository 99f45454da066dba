/*
 * Bit flags for IIS access permissions; AccessNoAccess is zero, so HasFlag(AccessNoAccess) is true
 * for every value, including combinations.
 */
using System;

namespace Alvovio.Diag.Os
{
	[Flags]
	public enum IISAccessFlags : int
	{
		AccessNoAccess = 0x00000000,
		AccessRead = 0x00000001,
		AccessWrite = 0x00000002,
		AccessExecute = 0x00000004,
		AccessSource = 0x00000010,
		AccessScript = 0x00000200,
		AccessNoRemoteWrite = 0x00000400,
		AccessNoRemoteScript = 0x00004000,
		AccessNoRemoteRead = 0x00001000,
		AccessNoRemoteExecute = 0x00002000,
	}
}
