using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;
using Ionic.Zip;

namespace Alvovio.Help
{
    /// <summary>
    /// IArchive over a zip file; the file is made on the first add. The view names a Windows file
    /// system view and has no meaning here.
    /// </summary>
    public class ZipArchive : IArchive
    {
        readonly string _path;

        public ZipArchive(string path)
        {
            _path = path;
        }

        public bool AddFile(string file, string path_in_archive, ProgressCallbackFn fn = null, SystemView view = SystemView.Native)
        {
            return AddFiles(new[] { file }, new[] { path_in_archive }, fn, view) == 1;
        }

        public ulong AddFiles(string[] files, string[] paths_in_archive, ProgressCallbackFn fn = null, SystemView view = SystemView.Native)
        {
            using (var zip = File.Exists(_path) ? ZipFile.Read(_path) : new ZipFile(_path))
            {
                // a file that cannot be read is left out, and the others still go in
                zip.ZipErrorAction = ZipErrorAction.Skip;
                for (int i = 0; i < files.Length; i++)
                {
                    string file = files[i];
                    zip.UpdateEntry(paths_in_archive[i], name => File.OpenRead(file), (name, stream) => stream.Dispose());
                }
                if (fn != null)
                    zip.SaveProgress += (s, e) =>
                    {
                        if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry && !fn((ulong)e.EntriesSaved, (ulong)e.EntriesTotal))
                            e.Cancel = true;
                    };
                zip.Save();
            }
            ulong added = 0;
            using (var zip = ZipFile.Read(_path))
                foreach (string path in paths_in_archive)
                    if (zip.ContainsEntry(path))
                        added++;
            return added;
        }

        public bool ExtractFile(string path_in_archive, string destination, ProgressCallbackFn fn = null)
        {
            using (var zip = ZipFile.Read(_path))
            {
                var entry = zip[path_in_archive];
                if (entry == null)
                    return false;
                bool canceled = false;
                if (fn != null)
                    zip.ExtractProgress += (s, e) =>
                    {
                        if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten && !fn((ulong)e.BytesTransferred, (ulong)e.TotalBytesToTransfer))
                            e.Cancel = canceled = true;
                    };
                using (var stream = File.Create(destination))
                    entry.Extract(stream);
                return !canceled;
            }
        }

        public bool ListPackedFiles(out List<IZipFileInfo> files)
        {
            files = new List<IZipFileInfo>();
            if (!ZipFile.IsZipFile(_path))
                return false;
            using (var zip = ZipFile.Read(_path))
                foreach (ZipEntry entry in zip)
                    files.Add(new ZipFileInfo(entry));
            return true;
        }
    }
}
