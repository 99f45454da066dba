/*
 * Copies the selected scan items into numbered zip archives under a destination folder and reports
 * which items could not be copied. CopyItems asks CopyItemGroup.CreateList to bundle the items,
 * using CopyItem to measure each file's size. For each group it copies every file into a private
 * temp folder, zips that folder to the next free GroupN.zip, and then checks that each copied file
 * is inside the zip. It then empties the temp folder so that the next zip holds only the next
 * group. Progress is reported through an optional BackgroundWorker, and a usage ping is sent at
 * the end.
 */
using Microsoft.Win32.SafeHandles;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Help.Pings;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using static Alvovio.Diag.Ui.CopyFiles;

namespace Alvovio.Diag.Ui
{
    public class CopyFiles
    {
        /// <summary>
        /// Optional: when it is null, or when it does not report progress, the copy runs without
        /// progress updates.
        /// </summary>
        public BackgroundWorker Worker { get; set; }

        /// <summary>
        /// Number of items to copy, set by CreateList; it is the divisor for progress percentages.
        /// </summary>
        int _TotalCnt;

        /// <summary>
        /// Copying and zipping each add one per item, so the raw count ends at twice _TotalCnt and
        /// maps to 100. With 4 items, 2 copied gives 2 * 50 / 4 = 25.
        /// </summary>
        private void ReportProgress(int progress)
        {
            if (Worker != null && Worker.WorkerReportsProgress)
                Worker.ReportProgress(progress * 50 / _TotalCnt);
        }

        /// <summary>
        /// Folder that receives the GroupN.zip files; set at the start of each CopyItems call.
        /// </summary>
        string _BaseDestFolder;


        /// <summary>
        /// Returns (file path, error message or LT key) pairs for items that failed to copy or were
        /// missing from their zip. Items that were zipped are marked copied on their SmrItem, so a
        /// later call skips them.
        /// </summary>
        public List<KeyValuePair<string, string>> CopyItems(string destFolder, IEnumerable<SmrItem> smrItemList, UiActionCopy.CopyType copyType)
        {
            _BaseDestFolder = destFolder;
            string temp_folder = Path.Combine(App.Current.PrivateTempDir, "CopyFiles");
            if (!Directory.Exists(temp_folder))
                Directory.CreateDirectory(temp_folder);

            // Only selected items that can be copied and are not yet copied are included;
            // _TotalCnt receives their count.
            var item_groups = CopyItemGroup.CreateList(smrItemList, out _TotalCnt);
            var failedItems = new List<KeyValuePair<string, string>>();

            int progress = 0;
            foreach (var group in item_groups)
            {
                foreach (var item in group)
                {
                    // Copy records its failures in CopyError and does not throw, so the remaining
                    // items still get copied.
                    item.Copy(temp_folder);
                    ReportProgress(++progress);
                    if (item.CopyError != null)
                    {
                        failedItems.Add(new KeyValuePair<string, string>(item.FilePath, item.CopyError));
                    }

                }
                // Each group gets its own new archive; names already used by a file or folder are
                // skipped.
                string zip = GetNextGroupFolder();

               // Zips whatever is in the temp folder, which is why the folder is emptied at the
               // end of each group.
               FileCompress.CompressFilesToZip(zip, temp_folder, count =>
               {
                   ReportProgress(progress + count);
               });


                // Moves progress past this group's compression half, however many callbacks the
                // compressor made.
                progress += group.Count;
                ReportProgress(progress);

                var filesInZip = Alvovio.Diag.Framework.WinApi.FileSystem.GetFilenamesInZip(zip);
                foreach (var item in group)
                {
                    // Items that already failed were listed during copying, so they are not
                    // reported again here.
                    if (item.CopyError != null)
                        continue;

                    // Compares by file name only, because DestName is a full path into the temp
                    // folder.
                    if (!IsFilePresent(filesInZip, Path.GetFileName(item.DestName)))
                    {
                        failedItems.Add(new KeyValuePair<string, string>(item.FilePath, "CannotCopy_ErrorCompressing_LT"));
                        continue;
                    }

                    // Writes back to the SmrItem, so CreateList leaves this item out of later copy
                    // runs.
                    item.IsCopied = true;
                }

                if (!String.IsNullOrEmpty(temp_folder))
                {
                    String[] files = Directory.GetFiles(temp_folder);

                    foreach (String path in files)
                    {
                        try
                        {
                            // Clears ReadOnly first, since File.Delete fails on read-only files;
                            // other failures are ignored and leave the file in place.
                            File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
                            File.Delete(path);
                        }
                        catch {}
                    }
                }
            }

            JsonPing.Send(UiActionCopy.Create(copyType, _TotalCnt));

            return failedItems;
        }

        /// <summary>
        /// Case-insensitive match on file names. On a miss it shows a message box listing every
        /// name in the zip and returns false.
        /// </summary>
        bool IsFilePresent(List<string> filenames, string filename_to_find)
        {
            if (filenames.FindIndex(name => name.Equals(filename_to_find, StringComparison.InvariantCultureIgnoreCase)) >= 0)
                return true;

            string items = "";
            filenames.ForEach(name => items += "\n" + name);

            LtMessageBox.Show($"Unable to find file {filename_to_find} in items: {items}");

            return false;
        }

        /// <summary>
        /// Increments _GroupFolder until the name matches neither a file nor a folder. The counter
        /// lives on the instance, so numbering carries on across groups and calls: Group1.zip,
        /// Group2.zip, and so on.
        /// </summary>
        string GetNextGroupFolder()
        {
            string folder;
            do
            {
                _GroupFolder++;
                folder = Path.Combine(_BaseDestFolder, "Group" + _GroupFolder + ".zip");
            } while (Directory.Exists(folder) || File.Exists(folder));

            return folder;
        }

        int _GroupFolder;

        /// <summary>
        /// A bundle of CopyItems that is zipped as one archive, limited by item count and total
        /// size.
        /// </summary>
        class CopyItemGroup : IEnumerable<CopyItem>
        {
            List<CopyItem> Items;
            long TotalBytes;

            public CopyItemGroup(CopyItem item)
            {
                Items = new List<CopyItem>() { item };

                TotalBytes = item.ByteLength;
            }

            public int Count 
            { 
                get 
                {
                    return Items.Count;
                } 
            }

            /// <summary>
            /// The first item is always accepted, even if it is larger than the limit. After that,
            /// an item is refused once the group holds 9 items or would exceed 19,500,000 bytes.
            /// </summary>
            public bool Add(CopyItem item)
            {
                if (Items.Count > 0)
                {
                    if (Items.Count >= 9 || TotalBytes + item.ByteLength > 19500000) // 19.5 MB bytes
                        return false;
                }

                Items.Add(item);
                TotalBytes += item.ByteLength;

                return true;
            }


            public IEnumerator<CopyItem> GetEnumerator()
            {
                return Items.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return Items.GetEnumerator();
            }

            /// <summary>
            /// First-fit packing: largest files first, each placed in the earliest group that
            /// accepts it. For sizes of 15 MB, 10 MB and 4 MB: 15 MB opens group 1, and 10 MB would
            /// make 25 MB there, so it opens group 2. 4 MB fits group 1 at 19 MB.
            /// </summary>
            public static List<CopyItemGroup> CreateList(IEnumerable<SmrItem> smrItemList, out int total_count)
            {
                var itemList = new List<CopyItem>();

                foreach (SmrItem item in smrItemList)
                {
                    if (item.IsSelected && !item.IsCopied && item.CanCopy)
                        itemList.Add(new CopyItem(item));
                }

                total_count = itemList.Count;


                // Negated comparison sorts by descending size.
                itemList.Sort((a,b) => {
                    return -a.ByteLength.CompareTo(b.ByteLength);
                });

                var list = new List<CopyItemGroup>();

                var groups = new List<CopyItemGroup>();

                foreach (var item in itemList)
                {
                    // The predicate calls Add, so FindIndex stops at the first group that takes
                    // the item, and the item lands in exactly one group.
                    int index = groups.FindIndex(group => group.Add(item));

                    if (index >= 0)
                    {
                        if (groups[index].Count > 9)
                            groups.RemoveAt(index);

                        continue;
                    }

                    // No group accepted the item, so it starts a new group. That group is added
                    // both to the search list and to the result.
                    var newGroup = new CopyItemGroup(item);
                    groups.Add(newGroup);
                    list.Add(newGroup);
                    
                }

                return list;
            }
        }
        /// <summary>
        /// Wraps one SmrItem for copying: its size at construction, the unique temp name it was
        /// copied to, and any copy error.
        /// </summary>
        private class CopyItem
        {
            SmrItem _SmrItem;

            public CopyItem(SmrItem smrItem)
            {
                _SmrItem = smrItem;

                // SpeSmrItem files are measured through an open handle; all others are measured
                // through their native path.
                if (smrItem is SpeSmrItem)
                    InitSpeSmrItem();
                else
                    InitOthers();
            }

            void InitSpeSmrItem()
            {
                using (SafeFileHandle hFile = ((SpeSmrItem)_SmrItem).GetFileHandle())
                {
                    if (hFile != null)
                    {
                        // If GetFileSize throws, ByteLength stays 0, and the item sorts last and
                        // packs as empty.
                        long fileSize = 0;
                        try
                        {
                            Alvovio.Diag.Framework.WinApi.FileSystem.GetFileSize(hFile, ref fileSize, false);
                        }
                        catch { }
                        ByteLength = fileSize;
                    }
                }
            }

            void InitOthers()
            {
                try
                {
                    // Any failure leaves ByteLength at 0; the flag passes whether the app runs as
                    // x64.
                    ByteLength = Framework.WinApi.FileSystem.GetFileSize(_SmrItem.FileInfo.NativePath, App.Current.Architecture == Framework.SdOs.OsArchitecture.x64);
                }
                catch { }
            }

            public string Name
            {
                get
                {
                    return _SmrItem.Name;
                }
            }
            public string FilePath
            {
                get
                {
                    return _SmrItem.FilePath;
                }
            }
            public string DestName { get; private set; }
            public string CopyError { get; private set; }
            public long ByteLength { get; private set; }

            public bool IsCopied
            {
                set
                {
                    _SmrItem.IsCopied = value;
                }
            }

            /// <summary>
            /// Picks a free name in destPath by adding " (n)" before the extension. For example, if
            /// a.txt exists, a (1).txt is tried next, then a (2).txt.
            /// </summary>
            public bool Copy(string destPath)
            {
                int count = 0;
                DestName = Path.Combine(destPath, Name);
                while (File.Exists(DestName) || Directory.Exists(DestName))
                {
                    count++;
                    DestName = Path.Combine(destPath, Path.GetFileNameWithoutExtension(Name) + " (" + count + ")" + Path.GetExtension(Name));
                }
                try
                {
                    if (_SmrItem is SpeSmrItem)
                        CopySmrProgram(((SpeSmrItem)_SmrItem).SmrProgram, DestName);
                    else if (_SmrItem is CombinedSmrItem)
                    {
                        // For combined items, a failed program copy falls back to copying the file
                        // by its native path.
                        if (!CopySmrProgram(((CombinedSmrItem)_SmrItem).SmrProgram, DestName))
                            Framework.WinApi.FileSystem.FileCopy(_SmrItem.FileInfo.NativePath, DestName, App.Current.Architecture == Framework.SdOs.OsArchitecture.x64);
                    }
                    else
                        Framework.WinApi.FileSystem.FileCopy(_SmrItem.FileInfo.NativePath, DestName, App.Current.Architecture == Framework.SdOs.OsArchitecture.x64);

                    CopyError = null;
                    return true;
                }
                catch (System.Exception e)
                {
                    CopyError = e.Message;
                }

                return false;
            }

            /// <summary>
            /// Streams the program's file content through a handle into dest. Returns false with
            /// CopyError set when the program is null, no handle can be opened, or reading or
            /// writing fails.
            /// </summary>
            bool CopySmrProgram(SmrProgram program, string dest)
            {

                if (program == null)
                {
                    CopyError = "CannotCopy_NotAFile_LT";
                    return false;
                }

                if (!GetFileHandle(program, out SafeFileHandle hFile))
                    return false;

                try
                {
                    // Disposing hFile closes the handle that GetFileHandle opened.
                    using (hFile)
                    using (FileStream fstream = new FileStream(hFile, FileAccess.Read))
                    {
                        using (FileStream writer = File.OpenWrite(dest))
                        {
                            try
                            {
                                using (BinaryReader reader = new BinaryReader(fstream))
                                using (BinaryWriter binaryWriter = new BinaryWriter(writer))
                                {
                                    byte[] buffer = new byte[1024];
                                    int count;
                                    // Copies in 1024-byte blocks until Read returns 0.
                                    while ((count = reader.Read(buffer, 0, 1024)) > 0)
                                        binaryWriter.Write(buffer, 0, count);

                                    CopyError = null;
                                }
                            }
                            catch (Exception e)
                            {
                                // Removes the partly written file, then rethrows so that the outer
                                // catch returns false. Writer is disposed first so that the delete
                                // can succeed.
                                CopyError = e.Message;
                                writer.Dispose();
                                File.Delete(dest);
                                throw;
                            }
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                     
                    // Keeps the read or write error set above. If opening dest failed, CopyError
                    // is still null here and takes that exception's message.
                    if (CopyError == null)
                        CopyError = ex.Message;

                    return false;
                }
      
            }

            /// <summary>
            /// Returns true with an owning handle that closes on dispose. Otherwise it returns
            /// false, sets an error in CopyError, and gives back a zero, non-owning handle so that
            /// the out parameter is still assigned.
            /// </summary>
            bool GetFileHandle(SmrProgram program, out SafeFileHandle hFile)
            {
                try
                {
                    SmrFileTarget fileTarget = null;
                    try
                    {
                        // If AsFileTarget throws, fileTarget stays null, and the item is reported
                        // as not a file.
                        fileTarget = program.AsFileTarget();
                    }
                    catch { }

                    if (fileTarget != null)
                    {
                        var handle = fileTarget.GetFileHandle();
                        if (handle.ToInt64() != 0)
                        {
                            hFile = new SafeFileHandle(handle, true);
                            return true;
                        }

                        CopyError = "CannotCopy_ErrorOpeningHandle_LT";
                    }
                    else
                        CopyError = "CannotCopy_NotAFile_LT";


                }
                catch (Exception ex)
                {
                    CopyError = ex.Message;
                }

                hFile = new SafeFileHandle(IntPtr.Zero, false);

                return false;
            }
        }
    }
}
