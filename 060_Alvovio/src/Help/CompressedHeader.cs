using System;
using System.IO;

namespace Alvovio.Help
{
    /// <summary>
    /// The first bytes of a file, read once, for the archive tests (ZipHeader, Zip7Header). A file
    /// that cannot be read gives no bytes.
    /// </summary>
    public class CompressedHeader
    {
        public byte[] Bytes { get; private set; }

        public CompressedHeader(string filename)
        {
            Bytes = new byte[0];
            try
            {
                using (var stream = File.OpenRead(filename))
                {
                    var buffer = new byte[8];
                    int read = stream.Read(buffer, 0, buffer.Length);
                    Bytes = new byte[read];
                    Array.Copy(buffer, Bytes, read);
                }
            }
            catch (Exception)
            {
            }
        }

        internal bool StartsWith(params byte[] signature)
        {
            if (Bytes.Length < signature.Length)
                return false;
            for (int i = 0; i < signature.Length; ++i)
            {
                if (Bytes[i] != signature[i])
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// A zip file: a local file header (PK 3 4), or the end record of an empty zip (PK 5 6).
    /// </summary>
    public class ZipHeader
    {
        readonly CompressedHeader _Header;

        public ZipHeader(CompressedHeader header)
        {
            _Header = header;
        }

        public bool IsCompressed
        {
            get { return _Header.StartsWith(0x50, 0x4B, 0x03, 0x04) || _Header.StartsWith(0x50, 0x4B, 0x05, 0x06); }
        }
    }

    /// <summary>
    /// A 7z file: its six-byte signature.
    /// </summary>
    public class Zip7Header
    {
        readonly CompressedHeader _Header;

        public Zip7Header(CompressedHeader header)
        {
            _Header = header;
        }

        public bool IsCompressed
        {
            get { return _Header.StartsWith(0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C); }
        }
    }
}
