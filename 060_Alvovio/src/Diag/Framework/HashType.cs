using System;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Which hashes of a file to compute; MD5 | SHA256 asks for both.
	/// </summary>
	[Flags]
	public enum HashType
	{
		MD5 = 0x1,
		SHA1 = 0x2,
		SHA256 = 0x4,
		Md5 = MD5,
		Sha1 = SHA1,
		Sha256 = SHA256
	}
}
