using System;
using System.IO;
using System.Linq;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Tells compressed files (archives) by their first bytes or their extension, so their
    /// contents are not collected as text.
    /// </summary>
    public static class CompressedFile
    {
        static readonly byte[][] signatures =
        {
            new byte[] { 0x50, 0x4B, 0x03, 0x04 },             // zip
            new byte[] { 0x1F, 0x8B },                         // gzip
            new byte[] { 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C }, // 7z
            new byte[] { 0x52, 0x61, 0x72, 0x21 },             // rar
            new byte[] { 0x4D, 0x53, 0x43, 0x46 },             // cab
            new byte[] { 0x42, 0x5A, 0x68 },                   // bzip2
            new byte[] { 0xFD, 0x37, 0x7A, 0x58, 0x5A, 0x00 }, // xz
        };

        static readonly string[] extensions = { ".zip", ".gz", ".tgz", ".7z", ".rar", ".cab", ".bz2", ".xz" };

        public static bool DoesSigMatch(string path)
        {
            var head = new byte[6];
            int read;
            try
            {
                using (var stream = File.OpenRead(path))
                    read = stream.Read(head, 0, head.Length);
            }
            catch (Exception)
            {
                return false;
            }
            return signatures.Any(sig => sig.Length <= read && sig.SequenceEqual(head.Take(sig.Length)));
        }

        public static bool DoesExtMatch(string path)
        {
            return extensions.Contains(Path.GetExtension(path).ToLowerInvariant());
        }
    }
}
