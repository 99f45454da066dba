using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;

namespace Alvovio.Help
{
    /// <summary>
    /// An archive file: the collected files of a session (Files.7z) or a saved report (.sdbz).
    /// Paths inside the archive are given in full; fn receives the position and range while it
    /// runs and stops the work by returning false.
    /// </summary>
    public interface IArchive
    {
        bool AddFile(string file, string path_in_archive, ProgressCallbackFn fn = null, SystemView view = SystemView.Native);
        /// <summary>
        /// Returns how many of the files went in.
        /// </summary>
        ulong AddFiles(string[] files, string[] paths_in_archive, ProgressCallbackFn fn = null, SystemView view = SystemView.Native);
        bool ExtractFile(string path_in_archive, string destination, ProgressCallbackFn fn = null);
        bool ListPackedFiles(out List<IZipFileInfo> files);
    }
}
