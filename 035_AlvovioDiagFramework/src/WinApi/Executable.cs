using System;
using System.IO;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>What kind of program a file is, read from its header as the loaders read it.</summary>
    public static class Executable
    {
        /// <summary>
        /// A batch or command script by its extension; else "MZ" with "PE\0\0" (or "NE") at the offset
        /// the DOS header gives, a DOS "MZ" program, or an ELF file. Unknown when the file cannot be
        /// read. native reads with WOW64 file-system redirection off (System32, not SysWOW64).
        /// </summary>
        public static Framework.ExecutableFileType ExecutableFileType(string path, bool native)
        {
            string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".bat" || ext == ".cmd")
                return Framework.ExecutableFileType.WindowsConsoleOrBatch;
            byte[] head = new byte[64], sig = new byte[4];
            int read = 0, sig_read = 0;
            try
            {
                FileSystem.WithoutRedirection(native, () =>
                {
                    using (FileStream file = File.OpenRead(path))
                    {
                        read = file.Read(head, 0, head.Length);
                        if (read == head.Length && head[0] == 'M' && head[1] == 'Z')
                        {
                            file.Seek(BitConverter.ToInt32(head, 0x3C), SeekOrigin.Begin);
                            sig_read = file.Read(sig, 0, sig.Length);
                        }
                    }
                });
            }
            catch (Exception)
            {
                return Framework.ExecutableFileType.Unknown;
            }
            if (read >= 4 && head[0] == 0x7F && head[1] == 'E' && head[2] == 'L' && head[3] == 'F')
                return Framework.ExecutableFileType.Linux;
            if (read < 2 || head[0] != 'M' || head[1] != 'Z')
                return Framework.ExecutableFileType.NotExecutable;
            if (sig_read == 4 && sig[0] == 'P' && sig[1] == 'E' && sig[2] == 0 && sig[3] == 0)
                return Framework.ExecutableFileType.WindowsExecutablePE;
            if (sig_read >= 2 && sig[0] == 'N' && sig[1] == 'E')
                return Framework.ExecutableFileType.DosExecutableNE;
            return Framework.ExecutableFileType.DosExecutableMZ;
        }
    }
}
