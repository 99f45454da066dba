using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Help;
using Alvovio.Help.DC;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>
    /// IArchive over a 7z file (the collected Files.7z, a saved .sdbz). Reading takes 7z and zip
    /// alike. No served library writes 7z, so files are added in zip form, as ZipArchive adds
    /// them; an existing 7z archive cannot take more files and adds none.
    /// </summary>
    public class St7z : Alvovio.Help.IArchive
    {
        readonly string _path;

        public St7z(string file)
        {
            _path = file;
        }

        public bool AddFile(string file, string path_in_archive, ProgressCallbackFn fn = null, SystemView view = SystemView.Native)
        {
            return AddFiles(new[] { file }, new[] { path_in_archive }, fn, view) == 1;
        }

        public ulong AddFiles(string[] files, string[] paths_in_archive, ProgressCallbackFn fn = null, SystemView view = SystemView.Native)
        {
            if (File.Exists(_path) && SevenZipArchive.IsSevenZipFile(_path))
                return 0;
            return new ZipArchive(_path).AddFiles(files, paths_in_archive, fn, view);
        }

        public bool ExtractFile(string path_in_archive, string destination, ProgressCallbackFn fn = null)
        {
            using (var archive = ArchiveFactory.Open(_path))
                foreach (var entry in archive.Entries)
                {
                    if (entry.IsDirectory || !string.Equals(entry.Key, path_in_archive, StringComparison.OrdinalIgnoreCase))
                        continue;
                    ulong pos = 0, range = (ulong)entry.Size;
                    byte[] buffer = new byte[81920];
                    using (var input = entry.OpenEntryStream())
                    using (var output = File.Create(destination))
                        for (int n; (n = input.Read(buffer, 0, buffer.Length)) > 0; )
                        {
                            output.Write(buffer, 0, n);
                            pos += (ulong)n;
                            if (fn != null && !fn(pos, range))
                                return false;
                        }
                    return true;
                }
            return false;
        }

        public bool ListPackedFiles(out List<IZipFileInfo> files)
        {
            files = new List<IZipFileInfo>();
            using (var archive = ArchiveFactory.Open(_path))
                foreach (var entry in archive.Entries)
                    files.Add(new St7zFileInfo(entry));
            return true;
        }
    }
}
