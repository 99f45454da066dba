/*
 * Finds recycle-bin-like folders under a root by walking it twice through the FileSystem
 * enumerator. The first pass records every subdirectory. The second pass walks each recorded
 * folder and counts its files in the shared _RecycleDirList dictionary. A folder is kept only when
 * its count stays low and it holds no "info"/"info2" file. The Dir and File callbacks are swapped
 * between the passes, so CollectDirs must set them in that order.
 */
namespace Alvovio.Diag.Smr
{
    using System;
    using System.Collections.Generic;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.WinApi;
    using Alvovio.Diag.Os;

    public class ChkRecycler : Alvovio.Diag.FileSystem
    {
        private const int MaxFileInDirCount = 10;
        /// <summary>
        /// Maps each folder path to the number of files seen in it, raised by 10 when an info file
        /// is found. CollectDirs recreates it on every call.
        /// </summary>
        private Dictionary<string, int> _RecycleDirList;

        /// <summary>
        /// Directory callback for the first pass: it registers the combined path once, with a count
        /// of 0. It returns true for every entry.
        /// </summary>
        private bool DirFound(string path, FileSystem.WIN32_FIND_DATA fileInfo)
        {
            string key = System.IO.Path.Combine(path, fileInfo.cFileName);
            if (!_RecycleDirList.ContainsKey(key))
            {
                _RecycleDirList.Add(key, 0);
            }
            return true;
        }

        /// <summary>
        /// File callback for the second pass: path is the folder being walked. It records the
        /// folder if it is new, then bumps its count.
        /// </summary>
        private bool FileFound(string path, FileSystem.WIN32_FIND_DATA fileInfo)
        {
            bool moveToNextFile = true;
            if (!_RecycleDirList.ContainsKey(path))
            {
                _RecycleDirList.Add(path, 0);
            }
            int fileCount;
            if (_RecycleDirList.TryGetValue(path, out fileCount))
            {
                // The check uses the count from before the increment. With 11 files counted, the
                // 12th sees 11 > 10, stores 12 and clears moveToNextFile.
                if (fileCount++ > MaxFileInDirCount)
                {
                    // first N files is enough, or
                    moveToNextFile = false;
                }
                else if (fileInfo.cFileName.Equals("info2", StringComparison.OrdinalIgnoreCase)
                    || fileInfo.cFileName.Equals("info", StringComparison.OrdinalIgnoreCase))
                {
                    moveToNextFile = false;
                    // Pushes the count past the keep threshold. The first file named INFO2 gives 1
                    // + 10 = 11, so the folder is dropped even though it holds only one file.
                    fileCount += MaxFileInDirCount;
                }
                _RecycleDirList[path] = fileCount;
            }
            return moveToNextFile;
        }

        public List<string> CollectDirs(string path)
        {
            List<string> recycleDirList = new List<string>();
            _RecycleDirList = new Dictionary<string, int>();
            // gather directories
            Dir = DirFound;
            base.Enumerate(path, false);
            // gather files
            Dir = null;
            File = new Found(FileFound);
            // must store in separate list, as new dirs are added to the full _RecycleDirList list
            // during the file enumerator.
            List<string> keyList = new List<string>();
            keyList.AddRange(_RecycleDirList.Keys);
            foreach (string subFolder in keyList)
            {
                base.Enumerate(subFolder, false);
                // Keeps folders with fewer than 6 counted files, for example a folder with 3
                // ordinary files. The root path is not a key itself, so only its subfolders can be
                // returned.
                if (_RecycleDirList[subFolder] < MaxFileInDirCount - 4)
                {
                    recycleDirList.Add(subFolder);
                }
            }
            return recycleDirList;
        }
    }
}
