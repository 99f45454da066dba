/*
 * Collects one definition folder of a HawkingDef into the database and records the state of each
 * file in it. Collect first stores the folder's files. It then runs three passes that all feed
 * _DefFileList, keyed by lowercase file name. Every .grd file adds expected SHA1 values.
 * catalog.dat adds the files under the sections chosen for the OS architecture and def type. The
 * folder listing marks the files that exist. Because the passes share that map, a file met in all
 * three ends up as one entry with InVGrd, InCat and InDir set. Only then does CheckRequiredFiles
 * judge the merged map, after which the file rows, the directory row and its status rows are
 * written.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DataCollector.FileSys;
using Alvovio.Help.DC;
using System.IO;
using System.Security.Permissions;

namespace Alvovio.Diag.Os
{
    public class HawkingDefDir : SyvenorDefDir
    {
        #region Private Fields

        HawkingDef                      _HawkingDef;
        /// <summary>
        /// The source type given to Collect; GetDefDirType later maps it to the directory's own
        /// Type.
        /// </summary>
        SyvenorDefDirTbl.Type              _DefTypeSource;
        /// <summary>
        /// Resolved once in the constructor. It selects the catalog.dat sections and the
        /// required-file check for this folder.
        /// </summary>
        SdOs.OsArchitecture             _OsArchitecture;
        /// <summary>
        /// Shared by the .grd, catalog.dat and directory passes. GetDefFile lowercases the keys, so
        /// the name "SDS.DAT" and the name "sds.dat" share one entry.
        /// </summary>
        Dictionary<string, SyvenorDefFile> _DefFileList = new Dictionary<string, SyvenorDefFile>();

        /// <summary>
        /// Each entry is compared with the catalog line after ToLower, so entries must stay
        /// lowercase. A listed name is skipped even when its section matches.
        /// </summary>
        List<string> _ExcludedCatalogDatFileNames = new List<string>
        {
            "ecbootil.vxd", "naveng.vxd", "naveng.exp", "naveng16.dll", "navex15.vxd", "navex15.exp", "navex16a.dll", "iron.sig", "iron.grd"
        };

        #endregion

        #region HawkingDefDir
        /// <summary>
        /// Only the architecture is resolved here. Dir, DefType and the source type are set later
        /// by Collect, so Collect must run before anything else on this instance.
        /// </summary>
        internal HawkingDefDir(HawkingDef hawkingDef, SyvenorDef.CatalogType catalogOs)
        {
            _HawkingDef  = hawkingDef;
            _OsArchitecture = SyvenorDef.GetOsArchitecture(_HawkingDef.Db, catalogOs);
        }
        #endregion

        #region Collect Methods

        internal void Collect(IDirectoryInfo defFolder, SyvenorDefDirTbl.Type defTypeSource, Alvovio.Help.ProgressController progress)
        {
            _DefTypeSource   = defTypeSource;

            DefType         = _HawkingDef.Type;
            Dir             = defFolder;

            // The lookup below queries _HawkingDef.Db, so the folder's files are collected into it
            // first.
            _HawkingDef.FileCollect.CollectAllFilesInDirectory
                (Dir.NativePath, SystemView.X64, null);

            foreach (IFileInfo fi in FileInfo.LookupAllInDirectory(_HawkingDef.Db, Dir, SystemView.X64))
            {
                // The extension test ignores case, so a file named IRON.GRD is parsed too; each
                // .grd found is parsed in turn.
                if (fi.Name.EndsWith(".grd", StringComparison.OrdinalIgnoreCase))
                    ParseVGrd(fi.Name, progress);
            }

            // catalog.dat is read after the .grd files, and the plain directory pass comes last.
            // CheckRequiredFiles and WriteFiles must follow all three passes because they read the
            // merged map.
            ParseCatalogDat(progress, _OsArchitecture, defTypeSource);
            CollectFilesInDir();

            CheckRequiredFiles(_OsArchitecture, defTypeSource);
            WriteFiles();

            // Any error from resolving the type or writing the directory row is swallowed. By then
            // the file rows are already stored.
            try
            {
                Type = GetDefDirType(_DefTypeSource);
                Write(_HawkingDef.Db);
            }
            catch (Exception)
            {
            }
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)]
        private void ParseVGrd(string vFileName, Alvovio.Help.ProgressController progress)
        {
            string file = string.Empty;
            TextFileCollector textFileCollector = new TextFileCollector(vFileName);

            // The product label joins the def product and the folder name: product P and folder D
            // give "P.D".
            textFileCollector.Product = _HawkingDef.HawkingDefProduct + "." + Dir.Name;
            long fileUID = textFileCollector.Collect(_HawkingDef.Db, _HawkingDef.FileCollect, Dir.UID);

            IFileInfo fileInfo = FileInfo.Lookup(_HawkingDef.Db, fileUID);

            // When the .grd is absent or its contents were not collected, this .grd adds no
            // entries.
            if (FsObject.IsPresent(fileInfo) && fileInfo.AreContentsCollected)
            {
                // Splitting on both CRLF and LF handles either line ending, and blank lines are
                // dropped.
                string[] lines = TextFileCollector.GetFile(_HawkingDef.Db, fileUID, FormatType.App).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string line in lines)
                {
                    if (line.StartsWith("[File"))
                    {
                        // "[File-sds.dat]" becomes "sds.dat" once the prefix and the closing
                        // bracket are removed.
                        file = line.Replace("[File-", "");
                        file = file.Replace("]", "");
                    }
                    else if (line.StartsWith("SHA1="))
                    {
                        string fileName = Path.Combine(Dir.NativePath, file);

                        // The global sub-item progress always advances. The caller's controller
                        // advances only when one was passed.
                        App.Current.ProgressSubItem.Increment(fileName, false);

                        if (progress != null)
                            progress.Increment(fileName, false);

                        // The file is hashed as it is collected. The entry then receives the SHA1
                        // listed in the .grd before SetSha1Status runs.
                        fileUID = _HawkingDef.FileCollect.CollectFileHash(fileName, HashType.SHA1, SystemView.X64);
                        fileInfo = FileInfo.Lookup(_HawkingDef.Db, fileUID);

                        SyvenorDefFile defFile = GetDefFile(fileInfo);

                        defFile.Sha1 = line.Replace("SHA1=", "");
                        defFile.SetSource(vFileName);
                        defFile.InVGrd = true;
                        defFile.SetSha1Status(_HawkingDef.Db);
                    }
                }
            }
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private void ParseCatalogDat(Alvovio.Help.ProgressController progress, SdOs.OsArchitecture osArch, SyvenorDefDirTbl.Type defTypeSource)
        {
            // Only lines under these section headers count. The list depends on both the
            // architecture and the def type.
            List<string> sectionList = (new CatalogSection(osArch)).GetDefSection(defTypeSource);

            string section      = string.Empty;
            // fileName first names catalog.dat and is then reused for the path of each listed
            // file.
            string fileName     = "catalog.dat";
            TextFileCollector textFileCollector = new TextFileCollector(fileName);

            textFileCollector.Product   = _HawkingDef.HawkingDefProduct + "." + Dir.Name;
            long fileUID                = textFileCollector.Collect(_HawkingDef.Db, _HawkingDef.FileCollect, Dir.UID);
            IFileInfo fileInfo          = FileInfo.Lookup(_HawkingDef.Db, fileUID);

            if (FsObject.IsPresent(fileInfo) && fileInfo.AreContentsCollected)
            {
                string[] lines = TextFileCollector.GetFile(_HawkingDef.Db, fileUID, FormatType.App).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string line in lines)
                {
                    // Ignore empty file lines.
                    if (line.Trim() != "")
                    {
                        // A header line is kept whole, brackets included. String.Equals below is
                        // ordinal and case-sensitive, so the headers in sectionList must match it
                        // exactly.
                        if (line.StartsWith("["))
                        {
                            section = line;
                        }
                        else
                        {
                            bool sectionFound = false;

                            foreach (string sectionFromDefList in sectionList)
                            {
                                if (section.Equals(sectionFromDefList))
                                {
                                    sectionFound = true;
                                    break;
                                }
                            }

                            bool isNotInExcludedFile = true;

                            // There are some files in the catalog dat that come under the sectionList but
                            // should not be included in the defs. So, update the isNotInExcludedFile to false if such files are
                            // encountered so such files will not be included in the catalog files list.
                            foreach (string excludedFile in _ExcludedCatalogDatFileNames)
                            {
                                // The line is lowered before the comparison, so NAVENG.VXD is
                                // excluded as well. The line is not trimmed, so surrounding spaces
                                // prevent a match.
                                if (excludedFile.Equals(line.ToLower()))
                                {
                                    isNotInExcludedFile = false;
                                    break;
                                }
                            }

                            if (sectionFound)
                            {
                                if (isNotInExcludedFile)
                                {
                                    // Each catalog line is treated as a file name relative to the
                                    // definition folder.
                                    fileName = Path.Combine(Dir.NativePath, line);

                                    App.Current.ProgressSubItem.Increment(fileName, false);

                                    if (progress != null)
                                        progress.Increment(fileName, false);

                                    fileUID = _HawkingDef.FileCollect.CollectFileHash(fileName, HashType.SHA1, SystemView.X64);
                                    fileInfo = FileInfo.Lookup(_HawkingDef.Db, fileUID);

                                    SyvenorDefFile defFile = GetDefFile(fileInfo);

                                    // A file listed under several matching sections reaches the
                                    // same entry through GetDefFile, so each of those sections is
                                    // added to it.
                                    defFile.Section.Add(section);
                                    defFile.SetSource("catalog.dat");
                                    defFile.InCat = true;
                                    
                                    defFile.SetSha1Status(_HawkingDef.Db);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every file in the folder gets an entry, including files that no .grd or catalog.dat
        /// lists. For entries made by an earlier pass, InDir is taken from the IFileInfo stored
        /// then.
        /// </summary>
        private void CollectFilesInDir()
        {   
            ICollection<IFileInfo> fileInfos = Dir.GetFiles(SystemView.X64);

            foreach (IFileInfo fi in fileInfos)
            {
                SyvenorDefFile defFile = GetDefFile(fi);

                defFile.InDir = FsObject.IsPresent(defFile.File);
                defFile.SetSource("Directory");
            }
        }
        
        /// <summary>
        /// Judges the merged map for this architecture and source type. The result goes into
        /// StatusList, which Write stores under this directory's Guid.
        /// </summary>
        private void CheckRequiredFiles(SdOs.OsArchitecture osArch, SyvenorDefDirTbl.Type defTypeSource)
        {
            SyvenorDefDirStatus defStatus = new SyvenorDefDirStatus(osArch, defTypeSource);

            defStatus.CheckRequiredFiles(_DefFileList);

            StatusList.Add(defStatus);
        }

        /// <summary>
        /// Returns the entry for the file's lowercase name, creating and registering one if none
        /// exists. The first IFileInfo seen for a name stays as File; later calls with the same
        /// name only get the existing entry back.
        /// </summary>
        private SyvenorDefFile GetDefFile(IFileInfo @file)
        {
            SyvenorDefFile defFile = null;

            try
            {
                _DefFileList.TryGetValue(@file.Name.ToLower(), out defFile);
            }
            catch (Exception)
            {
            }

            if (defFile == null)
            {
                defFile      = new SyvenorDefFile();
                defFile.File = @file;
                _DefFileList.Add(@file.Name.ToLower(), defFile);
            }

            return defFile;
        }

        /// <summary>
        /// Writes one row per merged entry, so a file seen by several passes is written once.
        /// </summary>
        private void WriteFiles()
        {
            foreach (KeyValuePair<string, SyvenorDefFile> file in _DefFileList)
            {
                file.Value.Write(_HawkingDef.Db);
            }
        }

        /// <summary>
        /// The four installed and simulated types pass through unchanged. Any other source is
        /// resolved by comparing Dir.UID with CurDefsDir, then with LastDefsDir. It falls back to
        /// the source itself when neither matches.
        /// </summary>
        private SyvenorDefDirTbl.Type GetDefDirType(SyvenorDefDirTbl.Type defTypeSource)
        {
            switch (defTypeSource)
            {
                case SyvenorDefDirTbl.Type.InstalledDefs:

                case SyvenorDefDirTbl.Type.InstalledLastDefs:

                case SyvenorDefDirTbl.Type.SimDefs:

                case SyvenorDefDirTbl.Type.SimLastDefs:

                    return defTypeSource;

                default:
                    if (Dir.UID == _HawkingDef.CurDefsDir.UID) return SyvenorDefDirTbl.Type.InstalledDefs;
                    if (Dir.UID == _HawkingDef.LastDefsDir.UID) return SyvenorDefDirTbl.Type.InstalledLastDefs;
                    return defTypeSource;
            }
        }
        #endregion
    }
}
