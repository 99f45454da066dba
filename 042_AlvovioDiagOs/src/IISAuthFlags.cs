/*
 * IIS authentication methods as combinable bits; no member has value zero.
 */
using System;

namespace Alvovio.Diag.Os
{
	[Flags]
	public enum IISAuthFlags : int
	{
		AuthAnonymous = 0x00000001,
		AuthBasic = 0x00000002,
		AuthNTLM = 0x00000004,
		AuthMD5 = 0x00000010,
		AuthPassport = 0x00000040
	}
}
