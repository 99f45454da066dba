using System;
using System.IO;

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>
    /// The first bytes of a file, read once, for the archive kinds to test against their signatures.
    /// A file that cannot be read gives no bytes.
    /// </summary>
    public class CompressedHeader
    {
        public byte[] Bytes { get; private set; }

        public CompressedHeader(string filename)
        {
            var head = new byte[6];
            int read = 0;
            try
            {
                using (var stream = File.OpenRead(filename))
                    read = stream.Read(head, 0, head.Length);
            }
            catch (Exception)
            {
            }
            Bytes = new byte[read];
            Array.Copy(head, Bytes, read);
        }

        public bool StartsWith(byte[] signature)
        {
            if (Bytes.Length < signature.Length) return false;
            for (int i = 0; i < signature.Length; i++)
                if (Bytes[i] != signature[i]) return false;
            return true;
        }
    }

    /// <summary>A zip archive: a local file header first ("PK\x03\x04").</summary>
    public class ZipHeader
    {
        readonly CompressedHeader _header;

        public ZipHeader(CompressedHeader header) { _header = header; }

        public bool IsCompressed { get { return _header.StartsWith(new byte[] { 0x50, 0x4B, 0x03, 0x04 }); } }
    }

    /// <summary>A 7z archive: its signature "7z\xBC\xAF\x27\x1C" first.</summary>
    public class Zip7Header
    {
        readonly CompressedHeader _header;

        public Zip7Header(CompressedHeader header) { _header = header; }

        public bool IsCompressed { get { return _header.StartsWith(new byte[] { 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C }); } }
    }
}
