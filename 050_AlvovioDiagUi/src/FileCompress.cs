using System;
using System.IO;
using System.IO.Compression;

namespace Alvovio.Diag.Ui
{
    public static class FileCompress
    {
        /// <summary>
        /// Writes the files of folder (not its subfolders) into a new zip file; progress is told the
        /// number of files added so far after each one.
        /// </summary>
        public static void CompressFilesToZip(string zip, string folder, Action<int> progress)
        {
            int count = 0;
            using (var archive = new ZipArchive(new FileStream(zip, FileMode.CreateNew), ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    using (Stream entry = archive.CreateEntry(Path.GetFileName(file)).Open())
                    using (Stream input = File.OpenRead(file))
                        input.CopyTo(entry);
                    if (progress != null)
                        progress(++count);
                }
            }
        }
    }
}
