/*
 * Copies the rest of one stream into another in chunks of at most 4096 bytes, and does nothing
 * unless the source can read and the target can write.
 */
using System.IO;

namespace Alvovio.Diag.Framework
{
	public static class ShStream
	{
		const long DefaultChunkSize = 4096;

		public static void CopyTo(this Stream from, Stream to)
		{
			if(!from.CanRead || !to.CanWrite)
				return;

			byte[] chunk = from.Length < DefaultChunkSize ? new byte[from.Length] : new byte[DefaultChunkSize];

			int read;
			while((read = from.Read(chunk, 0, chunk.Length)) > 0)
			{
				to.Write(chunk, 0, read);
			}
		}
	}
}
