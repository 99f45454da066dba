using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using IFileInfo = Alvovio.Help.DC.IFileInfo;
using IFsObject = Alvovio.Help.DC.IFsObject;
using FileExaminerFn = Alvovio.Help.DC.FileExaminerFn;
using ProgressCallbackFn = Alvovio.Help.DC.ProgressCallbackFn;
using SdOs = Alvovio.Diag.Framework.SdOs;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// File System Utilities
    /// </summary>
    public class FileInfoCollector: Help.DC.IFileInfoCollector, IDisposable
    {
        #region Private Members
        private Set<string> _Fs7zMap = null;
        private static char[] _Wildcards = new[] { '?', '*' };
        private static bool _is_64bit_os = Help.Globals.BrileRoProperties.Current.Architecture == Framework.SdOs.OsArchitecture.X64;
        private Db _db;
        private static object files_zip_lock = new object();

        /// <summary>
        /// For FsObjectLookup performance statistics.
        /// </summary>
        private int _count_lookup_file_uid = 0;
        
        /// <summary>
        /// For FsObjectLookup performance statistics.
        /// </summary>
        private int _count_lookup_file_uid_hit = 0;

        /// <summary>
        /// For FsObjectLookup performance statistics.
        /// </summary>
        private int _count_lookup_directory_uid = 0;

        /// <summary>
        /// For FsObjectLookup performance statistics.
        /// </summary>
        private int _count_lookup_directory_uid_hit = 0;

        /// <summary>
        /// For FsObjectLookup performance statistics.
        /// </summary>
        private int _count_lookup_directory_uid_cache_hit = 0;

        /// <summary>
        /// For FsObjectLookup performance statistics.
        /// </summary>
        private int _count_lookup_directory_uid_cache_miss = 0;

        /// <summary>
        /// For FsObjectLookup performance statistics.
        /// </summary>
        private int _count_get_canonical_directory_path = 0;

        /// <summary>
        /// For FsObjectLookup performance statistics.
        /// </summary>
        private int _count_get_canonical_directory_path_cache_hit = 0;
        
        /// <summary>
        /// For FsObjectLookup performance statistics.
        /// </summary>
        private int _count_get_canonical_directory_path_hit = 0;
        #endregion

        public bool CollectOnlyExecutables { private get; set; }
        public bool DisplayProgress { private get; set; }
        public Help.ProgressController ProgressController { private get; set; }
        public System.ComponentModel.BackgroundWorker BackgroundWorker { get; set; }
        public Help.ScriptEngine.IScriptCmd ScriptCmd { get; set; }
        public bool AllowMultipleArchivePaths { get; set; }

        /// <summary>
        /// Costruct a FileInfoCollector
        /// </summary>
        /// <param name="db">Database for collection</param>
        public FileInfoCollector(Db db)
        {
            _db = db;
            this.CollectOnlyExecutables = false;
            this.DisplayProgress = false;
            this.BackgroundWorker = null;
            if (_db == null)
            {
                throw new System.ArgumentNullException("cmd.Db");
            }
        }

        /// <summary>
        /// Cache for the canonical directory paths
        /// </summary>
        private CacheTable<string, string> _dir_cache = new CacheTable<string, string>(50);
        private CacheTable<long, string> _dir_uid_cache = new CacheTable<long, string>(50);

        /// <summary>
        /// Check existence of a file
        /// </summary>
        /// <param name="file_path">Full path to the file</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns>True if the file exists, false otherwise</returns>
        public static bool DoesFileExist(string file_path, SystemView view)
        {
            if (string.IsNullOrEmpty(file_path))
            {
                return false;
            }
            FsData file_info;
            GetCanonicalFilePath(file_path, out file_info, Framework.Win.StRegEnum.Is64Bit(view));
            if((null == file_info) || (!file_info.Exists))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collect the file information and store in the collector database.
        /// </summary>
        /// <param name="db">database instance</param>
        /// <param name="file_path">Full path to the file</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns>0 if file does not exist. Unique identifier for file information otherwise.</returns>
        public static long CollectFileInfo(Db db, string file_path, SystemView view)
        {
            FileInfoCollector collector = new FileInfoCollector(db);
            return collector.CollectFileInfo(file_path, view);
        }

        /// <summary>
        /// Collect the file information and store in the database.
        /// </summary>
        /// <param name="file_path">Full path to the file</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns>0 if file does not exist. Unique identifier for file information otherwise.</returns>
        public long CollectFileInfo(string file_path, SystemView view)
        {
            if (string.IsNullOrEmpty(file_path))
            {
                return 0;
            }
            return CollectFileInfo(file_path, Framework.Win.StRegEnum.Is64Bit(view), FormatType.None, 0, SizeExceededAction.NoLimit);
        }
        /// <summary>
        /// Compute and store the hash for the specified file.
        /// NOTE: This may hold LinkDemand
        /// [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        /// </summary>
        /// <param name="path">Full path and name of file</param>
        /// <param name="hash_type">Type of hash to compute and store</param>
        /// <returns>UID of file if it exists, 0 otherwise.</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public long CollectFileHash(string path, HashType hash_type, SystemView view)
        {
            long file_uid = CollectFileInfo(path, view);
            if (file_uid == 0)
            {
                return 0;
            }
            if (!WasHashCollected(file_uid, hash_type))
            {
                byte[] hash = ComputeFileHash(path, hash_type, Framework.Win.StRegEnum.Is64Bit(view));
                if (hash != null)
                {
                    UpdateFileHash(file_uid, hash_type, hash);
                }
            }
            return file_uid;
        }
        
        /// <summary>
        /// Compute and store the hash for the specified file.
        /// NOTE: This may hold LinkDemand
        /// [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        /// </summary>
        /// <param name="file">File to be hashed</param>
        /// <param name="hash_type">Type of hash to compute and store</param>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void CollectFileHash(IFileInfo file, HashType hash_type)
        {
            if (!WasHashCollected(file.UID, hash_type))
            {
                byte[] hash = ComputeFileHash(file.NativePath, hash_type, Framework.Win.StRegEnum.Is64Bit(SystemView.Native));
                if (hash != null)
                {
                    UpdateFileHash(file.UID, hash_type, hash);
                }
            }
        }

        /// <summary>
        /// Check whether this hash type has already been collected for the file
        /// </summary>
        /// <param name="uid">Unique identifier for the file.</param>
        /// <param name="hash_type">The type of hash to check for.</param>
        /// <returns>True if the hash has already been collected. False otherwise.</returns>
        private bool WasHashCollected(long uid, HashType hash_type)
        {
            Sql<FsFiles> statement = new Sql<FsFiles>(this._db);
            switch (hash_type)
            {
                case HashType.MD5:
                    statement.AddField(FsFiles.MD5_LTH);
                    break;
                case HashType.SHA1:
                    statement.AddField(FsFiles.SHA1_LTH);
                    break;
                case HashType.SHA256:
                    statement.AddField(FsFiles.SHA256_LTH);
                    break;
            }
            statement.Where.And(FsFiles.UID, uid);
            try
            {
                // An empty or null stored hash counts as not collected. A database error also
                // returns false, so the hash is recomputed.
                return !string.IsNullOrEmpty(statement.ExecuteScalar<string>());
            }
            catch (DbException)
            {
                // ignorable DB error
            }
            return false;
        }

        public SigStatusType CollectFileValidSig(IFileInfo file)
        {
            SigStatusType SigStatus = SigStatusType.Unknown;
            try
            {
                Sql<FsFiles> statement = new Sql<FsFiles>(this._db);
                statement.AddField(FsFiles.SigStatusI);
                statement.Where.And(FsFiles.UID, file.UID);
                SigStatus = statement.ExecuteScalar<SigStatusType>();
                // The signature is verified only while the stored status is Unknown. The result is
                // then cached in the database.
                if (SigStatus == SigStatusType.Unknown)
                {
                    SigStatus = Framework.WinApi.VerifySig.CheckFile(file.NativePath);

                    statement = new Sql<FsFiles>(this._db);
                    statement.Where.And(FsFiles.UID, file.UID);
                    statement.AddField(FsFiles.SigStatusI, (int)SigStatus);
                    statement.AddField(FsFiles.SigStatus_LTH, SigStatus.ToString());
                    statement.Update(DbException.Throw.Yes);
                }
            }
            catch (DbException)
            {
                // ignorable DB error
            }
            return SigStatus;
        }

        /// <summary>
        /// Get the file's SigStatus, and if valid or hash_if_sig_invalid==true then Get the file's Hashes
        /// </summary>
        /// <param name="file">File for which the Hashes and SigStatus are determined.
        /// This action may update file.SHA256 and file.MD5</param>
        /// <param name="hash_if_sig_valid">if false the hash will not be computed if a signature is found valid
        /// This action may update file.SigStatus</param>
        /// <param name="write_to_db">If true (default), it will update the Database entry</param>
        public void CollectSigAndHash(IFileInfo file, bool hash_if_sig_valid = true, bool write_to_db = true)
        {
            if (file.SigStatus == SigStatusType.Unknown)
            {
                try
                {
                    file.SigStatus = Framework.WinApi.VerifySig.CheckFile(file.NativePath);
                }
                catch
                {
                    // A verification failure is recorded as NotSigned, so the check is not
                    // repeated for this object.
                    file.SigStatus = SigStatusType.NotSigned;
                }
            }

            // Hashes are skipped only when the caller opts out and the signature is Valid.
            if (hash_if_sig_valid || (file.SigStatus != SigStatusType.Valid) )
            {

                bool collect_md5 = String.IsNullOrEmpty(file.MD5);
                bool collect_sha256 = String.IsNullOrEmpty(file.SHA256);


                try
                {
                    // When both hashes are missing they are computed in a single read. Otherwise
                    // each missing one is computed separately.
                    if (collect_md5 && collect_sha256)
                    {
                        //If both are Empty, we do this in one pass
                        byte[] md5, sha256;
                        ComputeFileHashes(file.NativePath, out md5, out sha256, Framework.Win.StRegEnum.Is64Bit(SystemView.Native));                        
                        file.MD5 = BitConverter.ToString(md5).Replace("-", "");
                        file.SHA256 = BitConverter.ToString(sha256).Replace("-", "");
                        collect_md5 = collect_sha256 = false;
                    }
                }
                catch
                {
                }

                if (collect_md5)
                {
                    try
                    {
                        byte[] md5 = ComputeFileHash(file.NativePath, HashType.MD5, Framework.Win.StRegEnum.Is64Bit(SystemView.Native));
                        file.MD5 = BitConverter.ToString(md5).Replace("-", "");
                    }
                    catch
                    {
                    }
                }
                if (collect_sha256)
                {
                    try
                    {
                        byte[] sha256 = ComputeFileHash(file.NativePath, HashType.SHA256, Framework.Win.StRegEnum.Is64Bit(SystemView.Native));
                        file.SHA256 = BitConverter.ToString(sha256).Replace("-", "");
                    }
                    catch
                    {
                    }
                }
            }

            if (write_to_db)
            {
                UpdateCollectFile(file.UID, file.MD5, file.SHA256, file.SigStatus);
            }
        }

        /// <summary>
        /// perform the FsFiles Update
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="md5"></param>
        /// <param name="sha256"></param>
        /// <param name="sigStatus"></param>
        public void UpdateCollectFile(long uid, string md5, string sha256, SigStatusType sigStatus)
        {
            try
            {
                Sql<FsFiles> statement = new Sql<FsFiles>(this._db);
                statement.Where.And(FsFiles.UID, uid);
                statement.AddField(FsFiles.MD5_LTH, md5);
                statement.AddField(FsFiles.SHA256_LTH, sha256);
                statement.AddField(FsFiles.SigStatusI, (int)sigStatus);
                statement.AddField(FsFiles.SigStatus_LTH, sigStatus.ToString());
                statement.Update(DbException.Throw.Yes);
            }
            catch (DbException)
            {
                // ignorable DB error
            }
        }

        /// <summary>
        /// Collect the file permissions and store in the database.
        /// </summary>
        /// <param name="file_path">Full path to the file</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns>0 if file does not exist. Unique identifier for file information otherwise.</returns>
        public long CollectFilePermissions(string file_path, SystemView view)
        {
            long uid = CollectFileInfo(file_path, view);
            if (uid != 0)
            {
                FileSecurityDescriptor.Collect(_db, uid, file_path, Framework.Win.StRegEnum.Is64Bit(view));
            }
            return uid;
        }
        
        /// <summary>
        /// Collect the contents of the file and store in the collector database.
        /// </summary>
        /// <param name="file_path">Full path to the file</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <param name="format">Display / Preferred format for the file contents</param>
        /// <param name="size_limit">Maximum size of file contents to collect</param>
        /// <param name="action_if_exceeded">Action to take if file size exceeds limit</param>
        /// <returns>0 if file does not exist. Unique identifier for file information otherwise.</returns>
        /// <returns>0 if unable to collect the file information. UID otherwise.</returns>
        public long CollectFileContents(string file_path, SystemView view, FormatType format = FormatType.None,
            uint size_limit = int.MaxValue, SizeExceededAction action_if_exceeded = SizeExceededAction.NoLimit)
        {
            if (string.IsNullOrEmpty(file_path))
            {
                return 0;
            }

            return CollectFileInfo(file_path, Framework.Win.StRegEnum.Is64Bit(view), format, size_limit, action_if_exceeded);
        }

        /// <summary>
        /// Collect the contents of an existing files_uid files.zip record in the collector database.
        /// </summary>
        /// <param name="file_path">Full path to the file</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <param name="format">Display / Preferred format for the file contents</param>
        /// <param name="size_limit">Maximum size of file contents to collect</param>
        /// <param name="action_if_exceeded">Action to take if file size exceeds limit</param>
        /// <returns>0 if file does not exist. Unique identifier for file information otherwise.</returns>
        /// <returns>0 if unable to collect the file information. UID otherwise.</returns>
        public bool CollectFileContents(long file_uid, FormatType format = FormatType.None,
            uint size_limit = int.MaxValue, SizeExceededAction action_if_exceeded = SizeExceededAction.NoLimit)
        {
            IFileInfo file = FileInfo.Lookup(this._db, file_uid);
            if (file == null)
            {
                return false;
            }
            FsData file_info;
            if (!LongPath.GetFileInfo(file.NativePath, out file_info, _is_64bit_os))
            {
                return false;
            }
            if (action_if_exceeded == SizeExceededAction.Skip && file_info.Size > size_limit)
            {
                return false;
            }

            try
            {
                ContentPart part;
                byte[] data = ReadFileContents(file.NativePath, file_info, size_limit, action_if_exceeded, out part);
                // The first contents insert a new blob. Later calls compare the old and new parts
                // to decide whether to rewrite.
                if (file.ContentsID == 0)
                {
                    // If there was no contents inserted before, this is easy. Insert it now.
                    Blob.EncodingType encoding;
                    long blob_id = Blob.InsertBlob(_db, data, out encoding);

                    UpdateFileInfo(file_uid, blob_id, part);
                    UpdateFileInfo(file_uid, file_info);
                    AddMBCSUnicode(blob_id, encoding);

                    return true;
                }

                //contents already exist, so code is trickier.
                ContentPartComparison comparison = CompareContentParts(file, part, (uint)data.Length, file_info.Size);
                if (comparison != ContentPartComparison.Same)
                {
                    UpdateFileInfo(file_uid, file_info);
                }
                switch (comparison)
                {
                    case ContentPartComparison.Same:
                    case ContentPartComparison.DataLengthChanged:
                        return true;
                    case ContentPartComparison.NewContents:
                        Blob.EncodingType encoding;
                        if (Blob.UpdateBlob(_db, file.ContentsID, data, out encoding))
                        {
                            UpdateFileInfo(file_uid, file.ContentsID, part);
                            AddMBCSUnicode(file.ContentsID, encoding);
                            return true;
                        }
                        return false;
                    case ContentPartComparison.CannotCompare:
                        // The parts cannot be compared meaningfully, so the whole file is read
                        // without a limit.
                        data = ReadFileContents(file.NativePath, file_info, int.MaxValue, SizeExceededAction.NoLimit, out part);
                        if (Blob.UpdateBlob(_db, file.ContentsID, data, out encoding))
                        {
                            UpdateFileInfo(file_uid, file.ContentsID, part);
                            AddMBCSUnicode(file.ContentsID, encoding);
                            return true;
                        }
                        return false;
                }
            }
            catch (Win32Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Collect the whole file (no partial records) and store in the collector database.
        /// </summary>
        /// <param name="file_path">Full path to the file</param>
        /// <param name="initial_data">Initial data to compare the file against to determine whether to collect it</param>
        /// <returns>Unique identifier for file information for failure cases, in which the error will be 1 or 2</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, byte[] initial_data)
        {
            return this.CollectWholeFile(out uid, file_path, view, null, CreateInitialDataExaminer(initial_data));
        }

        /// <summary>
        /// Collect the whole file (no partial records) and store in the collector database.
        /// </summary>
        /// <param name="file_path">Full path to the file</param>
        /// <param name="directory_in_archive">A directory hierarchy to partially emulate in the archive. Do not include backslash at the beginning and end.</param>
        /// <param name="initial_data">Initial data to compare the file against to determine whether to collect it</param>
        /// <returns>Unique identifier for file information for failure cases, in which the error will be 1 or 2</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, string directory_in_archive, byte[] initial_data)
        {
            return CollectWholeFile(out uid, file_path, view, directory_in_archive, CreateInitialDataExaminer(initial_data));
        }

        /// <summary>
        /// Collect the whole file (no partial records) and store in the collector database.
        /// </summary>
        /// <param name="file_path">Full path to the file</param>
        /// <param name="filter">Method to compare the file against in order to determine whether to collect it</param>
        /// <returns>Unique identifier for file information for failure cases, in which the error will be 1 or 2</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, FileExaminerFn filter)
        {
            return CollectWholeFile(out uid, file_path, view, null, filter);
        }

        /// <summary>
        /// Collect the whole file (no partial records) and store in the collector database.
        /// </summary>
        /// <param name="file_path">Full path to the file</param>
        /// <param name="directory_in_archive">A directory hierarchy to partially emulate in the archive. Do not include backslash at the beginning and end.</param>
        /// <param name="filter">Method to compare the file against in order to determine whether to collect it</param>
        /// <returns>Unique identifier for file information for failure cases, in which the error will be 1 or 2</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, string directory_in_archive = null, FileExaminerFn filter = null)
        {
            if (string.IsNullOrEmpty(file_path))
            {
                uid = 0;
                return CollectionResult.Fail;
            }
            uid = CollectFileInfo(file_path, view);
            if (uid == 0)
            {
                return CollectionResult.Fail;
            }

            return CollectWholeFile(uid, directory_in_archive, filter);
        }

        /// <summary>
        /// Collect the whole file (no partial records) and store in the collector database.
        /// </summary>
        /// <param name="uid">Unique identifier assigned to the file info</param>
        /// <param name="initial_data">Initial data to compare the file against to determine whether to collect it</param>
        /// <returns>Unique identifier for file information for failure cases, in which the error will be 1 or 2</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, byte[] initial_data)
        {
            return this.CollectWholeFile(uid, null, CreateInitialDataExaminer(initial_data));
        }

        /// <summary>
        /// Collect the whole file (no partial records) and store in the collector database.
        /// </summary>
        /// <param name="uid">Unique identifier assigned to the file info</param>
        /// <param name="directory_in_archive">A directory hierarchy to partially emulate in the archive. Do not include backslash at the beginning and end.</param>
        /// <param name="initial_data">Initial data to compare the file against to determine whether to collect it</param>
        /// <returns>Unique identifier for file information for failure cases, in which the error will be 1 or 2</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, string directory_in_archive, byte[] initial_data)
        {
            return CollectWholeFile(uid, directory_in_archive, CreateInitialDataExaminer(initial_data));
        }
        
        /// <summary>
        /// Collect the whole file (no partial records) and store in the collector database.
        /// </summary>
        /// <param name="uid">Unique identifier assigned to the file info</param>
        /// <param name="filter">Method to compare the file against in order to determine whether to collect it</param>
        /// <returns>Unique identifier for file information for failure cases, in which the error will be 1 or 2</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, FileExaminerFn filter = null)
        {
            return this.CollectWholeFile(uid, null, filter);
        }

        /// <summary>
        /// Collect the whole file (no partial records) and store in the collector database.
        /// </summary>
        /// <param name="uid">Unique identifier assigned to the file info</param>
        /// <param name="directory_in_archive">A directory hierarchy to partially emulate in the archive. Do not include backslash at the beginning and end.</param>
        /// <param name="filter">Method to compare the file against in order to determine whether to collect it</param>
        /// <returns>Unique identifier for file information for failure cases, in which the error will be 1 or 2</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, string directory_in_archive, FileExaminerFn filter)
        {
            IFileInfo info = FileInfo.Lookup(this._db, uid);
            if (info != null && this.FileIsAccepted(info, filter))
            {
                if (this.DisplayProgress)
                {
                    App.Current.ProgressSubItem.Increment(info.NativePath, false);
                    if(this.ProgressController != null) this.ProgressController.Increment(info.NativePath, false);
                }
                bool success = false;
                // A file already in the archive reuses its existing path. Only new files get a
                // built path with collision resolution.
                string path_in_7z = info.GetPathInArchive();
                bool collision = false;
                if (path_in_7z == null)
                {
                    path_in_7z = BuildPathInZip(directory_in_archive, info.NativePath);
                    path_in_7z = ResolveZipCollision(path_in_7z, out collision);
                }
                // The path is reserved in the map before archiving, so a later file cannot take
                // the same name even if this add fails.
                this._BuildFs7zMap();
                if (null != _Fs7zMap)
                {
                    _Fs7zMap.Add(path_in_7z.ToLowerInvariant());
                }
                // Archive access is serialised across all collector instances by a static lock.
                lock (files_zip_lock)
                {
                    try
                    {
                        Help.IArchive archive = App.Current.OpenFiles7z();
                        if (archive.AddFile(info.NativePath, path_in_7z))
                        {
                            success = true;
                            App.Current.IsArchivePresent = true;
                        }
                    }
                    catch (Exception)
                    {
                        return CollectionResult.Fail;
                    }
                }
                if (success)
                {
                    AddFileMap(uid, path_in_7z);
                    return CollectionResult.Success;
                }
            }
            return CollectionResult.Skipped;
        }

        /// <summary>
        /// Collect the whole file (no partial records) and store in the collector database.
        /// </summary>
        /// <param name="files_">Key = Unique identifier assigned to the file info, Value = directory_in_archive for the file info. 
        /// Directories are hierarchies to partially emulate in the archive. Do not include backslash at the beginning and end.
        /// NOTE: Directory must be of form /Files/{nn} or /CIDs/{nn}.
        ///       Using something other that a 2 digit tag-number is unsupported and can lead to unpredictable results.</param>
        /// <returns>number of files successfully added to the file archive.</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public int CollectWholeFiles(Dictionary<long, string> files, ProgressCallbackFn fn = null)
        {
            List<long> uids = new List<long>(); var native_paths = new List<string>(); var paths_in_7z = new List<string>();
            int totalFilesCollected = 0;

            foreach (var f in files)
            {
                IFileInfo info = FileInfo.Lookup(this._db, f.Key);
                if (fn != null)
                {
                    App.Current.ProgressSubItem.Increment();
                    if (this.ProgressController != null) this.ProgressController.Increment();
                }

                if (info != null && info.Exists)
                {
                    try
                    {
                        var native_path = info.NativePath;
                        var path_in_7z = info.GetPathInArchive();
                        var collision = false;
                        // With AllowMultipleArchivePaths, every request builds a fresh path, and a
                        // request that collides with an existing entry is skipped.
                        if (path_in_7z == null || AllowMultipleArchivePaths)
                        {
                            path_in_7z = BuildPathInZip(f.Value, info.NativePath);
                            path_in_7z = ResolveZipCollision(path_in_7z, out collision);
                        }

                        if (AllowMultipleArchivePaths && collision)
                        {
                            continue;
                        }
                        this._BuildFs7zMap();
                        if (null != _Fs7zMap)
                        {
                            _Fs7zMap.Add(path_in_7z.ToLowerInvariant());
                        }

                        uids.Add(f.Key);
                        native_paths.Add(native_path);
                        paths_in_7z.Add(path_in_7z);
                    }
                    catch
                    {
                    }
                }
            }

            var pathMap = new Dictionary<string, Help.IZipFileInfo>();

            lock (files_zip_lock)
            {
                try
                {
                    Help.IArchive archive = App.Current.OpenFiles7z();
                    // Adds are split into batches of 2500 so that each archive call stays bounded.
                    var fileAddBatches = SplitLists(native_paths, paths_in_7z, 2500);

                    var fileAddCounter = 0;
                    totalFilesCollected = 0;
                    foreach (var addBatch in fileAddBatches)
                    {
                        ++fileAddCounter;
                        if (fn != null)
                        {
                            if (fileAddBatches.Count == 1)
                            {
                                // This is the less descriptive text when there's only one segment
                                App.Current.ProgressSubItem.Reset(Help.ProgressModeType.Percent, "CompressingFiles_LT", 0, 1);
                                if (ProgressController != null)
                                    ProgressController.Reset(Help.ProgressModeType.Percent, "CompressingFiles_LT", 0, 1);
                            }
                            else
                            {
                                // This version has "(1 of 3)" appended
                                App.Current.ProgressSubItem.Reset(Help.ProgressModeType.Percent, LtString.Format("CompressingFilesGroups_LT", fileAddCounter, fileAddBatches.Count), 0, 1);
                                if (ProgressController != null)
                                    ProgressController.Reset(Help.ProgressModeType.Percent, LtString.Format("CompressingFilesGroups_LT", fileAddCounter, fileAddBatches.Count), 0, 1);
                            }
                        }
                        int filesCollected = (int)archive.AddFiles(addBatch.Key, addBatch.Value, fn);
                        totalFilesCollected += filesCollected;
                    }

                    if (totalFilesCollected > 0)
                    {
                        App.Current.IsArchivePresent = true;
                    }

                    List<Help.IZipFileInfo> packedFiles;
                    archive.ListPackedFiles(out packedFiles);
                    foreach (var fileInfo in packedFiles)
                    {
                        pathMap[fileInfo.filename] = fileInfo;
                    }
                }
                catch
                {
                }
            }

            // Now add to the collector database to track UIDs in running report lingo -> 7z path
            for (int i = 0; i < native_paths.Count; i++)
            {
                if (pathMap.ContainsKey(paths_in_7z[i]))
                {
                    this.AddFileMap(uids[i], paths_in_7z[i]);
                }
            }

            return totalFilesCollected;
        }

        /// <summary>
        /// Method for resolving collisions of requested path. Also adds it to the map if not already there.
        /// </summary>
        /// <param name="path">Path to be checked for collision.</param>
        /// <param name="collisionDetected">Returns whether there was already a file in the map with the same name, thought they might be different files with the same name.</param>
        /// <returns>Has a revised path if there was a collision.</returns>
        private string ResolveZipCollision(string path, out bool collisionDetected)
        {
            collisionDetected = false;
            this._BuildFs7zMap();
            string revised_path = path;
            int number = 1;
            // Lowercase comparison makes collisions case-insensitive. Numbering starts at 2, so
            // the first duplicate becomes "name (2).ext".
            while (_Fs7zMap.Contains(revised_path.ToLowerInvariant()))
            {
                revised_path = ResolveCollision(path, ++number);
                collisionDetected = true;
            }
            return revised_path;
        }

        /// <summary>
        /// Helper method for creating the revised paths
        /// </summary>
        /// <param name="path">Path to be revised.</param>
        /// <param name="number">The number to used in the revision</param>
        /// <returns>Has a revised path if there was a collision.</returns>
        private static string ResolveCollision(string path, int number)
        {
            // The name portion is found first so that a dot in a folder name is not taken as the
            // extension.
            int dotpos = path.LastIndexOf('\\');
            string filename = dotpos < 0 ? path : path.Substring(dotpos + 1);
            dotpos = filename.LastIndexOf('.');
            string ext = dotpos < 0 ? "" : filename.Substring(dotpos);
            // Example: "Files\x.log" with number 2 gives "Files\x (2).log". A name with no dot
            // gets the suffix at the end.
            return path.Substring(0, path.Length - ext.Length) + " (" + number + ")" + ext;
        }

        /// <summary>
        /// Helper method to create the map in memory
        /// </summary>
        private void _BuildFs7zMap()
        {
            if (null == _Fs7zMap)
            {
                try
                {
                    _Fs7zMap = new Set<string>();
                    var select = new Sql<FsFile7zMap>(this._db);
                    select.AddField(FsFile7zMap.PathIn7z_LTH);
                    foreach (DataRow row in select.ExecuteRows(0).Rows)
                    {
                        _Fs7zMap.Add(row[0].ToString().ToLowerInvariant());
                    }
                }
                catch
                {
                    // On a database failure the map stays null, so the next call retries the load.
                    _Fs7zMap = null;
                }

            }
        }

        /// <summary>
        /// Helper method to split requests in a way to balance between number of zip requests and limiting commandline size
        /// </summary>
        private List<KeyValuePair<string[], string[]>> SplitLists(List<string> a, List<string> b, int segment_size)
        {
            if (a.Count != b.Count)
            {
                throw new ArgumentException("Input lists must be the same size");
            }
            var results = new List<KeyValuePair<string[], string[]>>();
            for (int i = 0; i < a.Count; i += segment_size)
            {
                var size = Math.Min(segment_size, a.Count - i);
                var a_res = new string[size];
                var b_res = new string[size];
                for (int j = 0; j < size; ++j)
                {
                    a_res[j] = a[i + j];
                    b_res[j] = b[i + j];
                }
                results.Add(new KeyValuePair<string[], string[]>(a_res, b_res));
            }
            return results;
        }

        /// <summary>
        /// Collect all the files in the directory and store in the collector database (without recursing into
        /// subdirectories).
        /// </summary>
        /// <param name="directory_path">Full path to the directory</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns>0 if directory does exist. The directory UID otherwise.</returns>
        public long CollectAllFilesInDirectory(string directory_path, SystemView view, List<long> out_uids = null)
        {
            if(string.IsNullOrEmpty(directory_path))
            {
                return 0;
            }
            List<string> directories = new List<string>();
            List<string> files = GetFileList(directory_path + "\\*", Framework.Win.StRegEnum.Is64Bit(view), directories);
            foreach(string file in files)
            {
                if (this.BackgroundWorker != null)
                {
                    if (this.BackgroundWorker.CancellationPending)
                    {
                        // stop processing since the user cancelled the background worker
                        break;
                    }
                }
                long temp_uid = CollectFileInfo(file, view);
                if (temp_uid != 0 && out_uids != null)
                {
                    out_uids.Add(temp_uid);
                }
            }

            // Don't collect each subdirectory, because this method only collects 1 directory
            if (directories != null && directories.Count > 0)
            {
                foreach (string directory in directories)
                {
                    if (this.BackgroundWorker != null)
                    {
                        if (this.BackgroundWorker.CancellationPending)
                        {
                            // stop processing since the user cancelled the background worker
                            break;
                        }
                    }
                    CollectDirectoryInfo(directory, view);
                }
            }

            //Mark it as enumerated (to the extent that we can use it to determine what sub-directories or files exist in it)
            return this.MarkDirectoryEnumerated(CollectDirectoryInfo(directory_path, view));
        }

        /// <summary>
        /// Collect all the directories and files in the directory hierarchy (including subdirectories)
        /// and store in the collector database
        /// </summary>
        /// <param name="directory_path">Full path to the directory</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns>0 if directory does exist. The directory UID otherwise.</returns>
        public long CollectDirectoryTree(string directory_path, SystemView view, List<long> out_uids = null)
        {
            if(string.IsNullOrEmpty(directory_path))
            {
                return 0;
            }
            if (this.DisplayProgress)
            {
                App.Current.ProgressSubItem.Update(directory_path, false);
                if (this.ProgressController != null) this.ProgressController.Message = directory_path;
            }
            List<string> directories = new List<string>();
            List<string> files = GetFileList(directory_path + "\\*", Framework.Win.StRegEnum.Is64Bit(view), directories);
            foreach (string file in files)
            {
                long temp_uid = CollectFileInfo(file, view);
                if(temp_uid != 0 && out_uids != null)
                {
                    out_uids.Add(temp_uid);
                }
            }
            foreach(string directory in directories)
            {
                CollectDirectoryTree(directory, view, out_uids);
            }

            //Mark it as enumerated (to the extent that we can use it to determine what sub-directories or files exist in it)
            return this.MarkDirectoryEnumerated(CollectDirectoryInfo(directory_path, view));
        }


        /// <summary>
        /// Collect the information on the directories and store in the collector database.
        /// Does not recurse down into the directories.
        /// </summary>
        /// <param name="wildcard_expr">full path to the directory, wildcard path to the directory, '.\*' to list all directories</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <param name="exclude_subdirs">Exclude subdirectories which match the listdirectories. This may be a wildcard but must include the root.</param>
        /// <param name="collect">Keyword, whether to return the directory or the files contained in the directory.</param>
        /// <param name="collect_file_info">Whether to collect file information for the directory that is found.</param>
        /// <param name="root_uids">The roots for the directories that were found. If root_uids[i] == uids[i], it's a depth from that root.</param>
        /// <returns>UID for directories matching listdirectories from the collector database</returns>
        public List<long> CollectDirectoriesInfo(string wildcard_expr, SystemView view, List<string> exclude_subdirs,
            CollectType collect, bool collect_file_info, List<long> root_uids)
        {
            List<long> uids = new List<long>();
            int first_wildcard_index = wildcard_expr.IndexOfAny(_Wildcards);

            // Wildcards, or a collect type that descends into subdirectories, need the recursive
            // walk. A plain Dir with no wildcard is a single lookup.
            if (first_wildcard_index >= 0 || collect != CollectType.Dir)
            {
                string [] parts;
                string basepath = SplitForWildcardMatch(wildcard_expr, first_wildcard_index, out parts);
                if (!string.IsNullOrEmpty(basepath))
                {
                    if (view.IsSingle())
                    {
                        CollectDirectoriesInfoRecursive(basepath, parts, 0, view, exclude_subdirs, collect, collect_file_info, uids, root_uids);
                    }
                    else
                    {
                        CollectDirectoriesInfoRecursive(basepath, parts, 0, SystemView.Native, exclude_subdirs, collect, collect_file_info, uids, root_uids);
                        // The WOW64 view is collected separately only on a 64-bit OS, where it can
                        // differ from the native view.
                        if (Framework.Win.StRegEnum.Is64Bit(SystemView.Native))
                        {
                            CollectDirectoriesInfoRecursive(basepath, parts, 0, SystemView.ForceWow64, exclude_subdirs, collect, collect_file_info, uids, root_uids);
                        }
                    }
                }
            }
            else
            {
                if (view.IsSingle())
                {
                    long uid = this.CollectDirectoryInfo(wildcard_expr, view);
                    if(uid != 0)
                    {
                        uids.Add(uid);
                    }
                }
                else
                {
                    long uid64;
                    long uid32 = this.CollectDirectoryInfo(wildcard_expr, out uid64);
                    if (uid32 != 0)
                    {
                        uids.Add(uid32);
                    }
                    // On a 32-bit OS both calls return the same UID, so it is added once.
                    if (uid64 != uid32 && uid64 != 0)
                    {
                        uids.Add(uid64);
                    }
                }
                root_uids.AddRange(uids);
            }
            return uids;
        }

        /// <summary>
        /// Collect information about the directory and optionally the files it contains
        /// </summary>
        /// <param name="basepath">File path without anyh wildcards</param>
        /// <param name="parts">Parts containing wildcards separated by backslash.
        /// For example "*\Test{*}\*"
        /// NOTE: It's OK to also have prent elements before the wildcards, too.</param>
        /// <param name="start_at">Part of parts to start with</param>
        /// <param name="view">Registry view to query</param>
        /// <param name="exclude">Subdirectories to exclude</param>
        /// <param name="collect">Level of collection to perform on the directory and (optionally) files it contains</param>
        /// <param name="collect_file_info">Whether to collect the file information in the directory</param>
        /// <param name="uids">List of directories collected</param>
        /// <param name="root_uids">User of the collection routine sets this to a blank list.
        /// Add root directories that were found. If the root is the same index in both of the uid lists, then the relative pah is nothing.</param>
        private void CollectDirectoriesInfoRecursive(string basepath, string[] parts, int start_at, SystemView view,
            List<string> exclude, CollectType collect, bool collect_file_info, List<long> uids, List<long> root_uids)
        {
            if (!view.IsSingle())
            {
                throw new System.ArgumentException("CollectDirectoriesInfoRecursive cannot handle view: Both");
            }
            if (start_at > parts.Length)
            {
                return;
            }

            for (; start_at < parts.Length; 
                basepath = LongPath.Combine(basepath, parts[start_at++]))
            {
                // Non-wildcard parts are appended to basepath, so recursion starts at the first
                // wildcard part. Here the loop may consume every part.
                if (!(start_at < parts.Length && parts[start_at].IndexOfAny(_Wildcards) < 0))
                {
                    break;
                }
            }
            // All parts were consumed, so basepath is a concrete directory, which becomes a root
            // for the caller.
            if (start_at == parts.Length)
            {
                root_uids.Add(this.CollectDirectoriesInfoRecursive(basepath, view, exclude, collect, collect_file_info, uids));
                this.CheckForCancel();

                return;
            }
            // "**" matches zero or more directory levels. First the rest of the pattern is tried
            // here, then each subdirectory is recursed into with "**" still pending.
            if (parts[start_at] == @"**")
            {
                this.CollectDirectoriesInfoRecursive(basepath, parts, start_at + 1, view, exclude, collect, collect_file_info, uids, root_uids);
                foreach (string subdir in this.GetSubdirectoryList(basepath, Framework.Win.StRegEnum.Is64Bit(view)))
                {
                    if (IsExcluded(subdir, exclude))
                    {
                        continue;
                    }
                    CollectDirectoriesInfoRecursive(subdir, parts, start_at, view, exclude, collect, collect_file_info, uids, root_uids);
                }
            }
            else
            {
                foreach (string subdir in this.GetSubdirectoryList(basepath, parts[start_at], Framework.Win.StRegEnum.Is64Bit(view)))
                {
                    if (IsExcluded(subdir, exclude))
                    {
                        continue;
                    }
                    CollectDirectoriesInfoRecursive(subdir, parts, start_at + 1, view, exclude, collect, collect_file_info, uids, root_uids);
                }
            }
        }

        private long CollectDirectoriesInfoRecursive(string basepath, SystemView view, List<string> exclude,
            CollectType collect, bool collect_file_info, List<long> uids)
        {
            this.CheckForCancel();
            if (collect_file_info)
            {
                // The directory name is passed with a \* suffix, so every file in it is collected.
                CollectFilesInfo(basepath + "\\*", view);
            }
            if (collect != CollectType.Dir)
            {
                // DirAndSubdir passes itself down so the whole tree is collected. The other types
                // descend just one level.
                CollectType subType = collect == CollectType.DirAndSubdir ? CollectType.DirAndSubdir : CollectType.Dir;
                foreach (string subdir in this.GetSubdirectoryList(basepath, @"*", Framework.Win.StRegEnum.Is64Bit(view)))
                {
                    if (IsExcluded(subdir, exclude))
                    {
                        continue;
                    }
                    CollectDirectoriesInfoRecursive(subdir, view, exclude, subType, collect_file_info, uids);
                }
            }
            {
                long uid = this.CollectDirectoryInfo(basepath, view);
                // DirOnly collects the directory record but leaves it out of the returned list.
                if (collect != CollectType.DirOnly)
                {
                    uids.Add(uid);
                }
                return uid;
            }
        }

        /// <summary>
        /// Collect the information on the specified files by performing a wildcard directory lookup.
        /// </summary>
        /// <param name="wildcard_expr">wildcard path to the files</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns>List of UIDs for the matched files.</returns>
        public List<long> CollectFilesInfo(string wildcard_expr, SystemView view)
        {
            return this.CollectFilesInfo(wildcard_expr, view, null);
        }

        private List<long> CollectFilesInfo(string wildcard_expr, SystemView view, Set<string> file_extensions)
        {
            List<long> uids = new List<long>();
            if (!string.IsNullOrEmpty(wildcard_expr))
            {
                foreach (string file in GetFileList(wildcard_expr, Framework.Win.StRegEnum.Is64Bit(view)))
                {
                    if (file_extensions != null)
                    {
                        try
                        {
                            // Extensions are compared lowercase without the dot, so the set must
                            // hold entries like "exe".
                            string ext = Path.GetExtension(file).ToLowerInvariant().TrimStart('.');
                            if (!file_extensions.Contains(ext))
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            //If something goes wrong with extension checking, just add the file.
                        }
                    }
                    uids.Add(CollectFileInfo(file, view));
                }
            }
            return uids;
        }

        /// <summary>
        /// Split a wildcard expression into the directory part and the files part so that the divide
        /// is just to the left of the wildcard when it occurs in the last part of the path.
        /// Otherwise, no division occurs.
        /// </summary>
        /// <param name="wildcard_expr">full or partial path. if it includes wildcards, it was split here.</param>
        /// <param name="first_wildcard_index">The location where the first '*' or '?' appears in the expression</param>
        /// <param name="parts">Output going to the matching routine for the wildcards example</param>
        /// <returns>Directory portion of the path.</returns>
        private string SplitForWildcardMatch(string wildcard_expr, int first_wildcard_index, out string[] parts)
        {
            parts = null;
            if (first_wildcard_index > 0)
            {
                // The split happens at the last backslash before the first wildcard. Example:
                // "C:\A\B*\x" splits into basepath "C:\A" and parts ["B*", "x"].
                int bspos_for_split = wildcard_expr.LastIndexOf('\\', first_wildcard_index - 1);
                if (bspos_for_split >= 0)
                {
                    parts = wildcard_expr.Substring(bspos_for_split + 1).Split('\\');
                    return wildcard_expr.Substring(0, bspos_for_split);
                }
                else
                {
                    // A wildcard with no preceding backslash has no base directory, so callers
                    // skip it.
                    return null;
                }
            }
            else
            {
                parts = new string[0];
                return wildcard_expr;
            }
        }

        /// <summary>
        /// Collect the information on the specified files by performing a wildcard directory lookup.
        /// </summary>
        /// <param name="wildcard_expr">wildcard path to the files</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <param name="exclude_directories">Directories not to follow during expanding the wildcard expression</param>
        /// <param name="outRelativePathMap">Where to put the output Map</param>
        /// <param name="instancename">If multiple instances exist, identify this one.</param>
        /// <param name="file_extensions">List of file extensions to target.</param>
        /// <returns></returns>
        public List<long> CollectFilesInfo(string wildcard_expr, SystemView view, List<string> exclude_directories,
            Dictionary<long,PathMap> outRelativePathMap, string instancename, Set<string> file_extensions)
        {
            List<long> uids = new List<long>();
            int first_wildcard_index = wildcard_expr.IndexOfAny(_Wildcards);

            if (first_wildcard_index >= 0)
            {
                string[] parts;
                string basepath = SplitForWildcardMatch(wildcard_expr, first_wildcard_index, out parts);
                if (!string.IsNullOrEmpty(basepath))
                {
                    if (view.IsSingle())
                    {
                        CollectFilesInfoRecursive(basepath, parts, 0, view, exclude_directories, uids, "", outRelativePathMap, instancename, file_extensions);
                    }
                    else
                    {
                        CollectFilesInfoRecursive(basepath, parts, 0, SystemView.Native, exclude_directories, uids, "Native", outRelativePathMap, instancename, file_extensions);
                        if (Framework.Win.StRegEnum.Is64Bit(SystemView.Native))
                        {
                            CollectFilesInfoRecursive(basepath, parts, 0, SystemView.ForceWow64, exclude_directories, uids, "32bit", outRelativePathMap, instancename, file_extensions);
                        }
                    }
                }
            }
            else
            {
                if (view.IsSingle())
                {
                    long uid = this.CollectFileInfo(wildcard_expr, view);
                    if (uid != 0)
                    {
                        uids.Add(uid);
                    }
                }
                else
                {
                    long uid64;
                    long uid32 = this.CollectFileInfo(wildcard_expr, out uid64);
                    if (uid32 != 0)
                    {
                        uids.Add(uid32);
                        if (outRelativePathMap != null)
                        {
                            // The mapping labels are chosen by position: the first result is
                            // tagged "Native" and the other "32bit", as in the recursive branch.
                            outRelativePathMap[uid32] = new PathMap("Native", null);
                        }
                    }
                    if (uid64 != uid32 && uid64 != 0)
                    {
                        uids.Add(uid64);
                        if (outRelativePathMap != null)
                        {
                            outRelativePathMap[uid64] = new PathMap("32bit", null);
                        }
                    }
                }
            }
            return uids;
        }

        private void CollectFilesInfoRecursive(string basepath, string[] parts, int start_at, SystemView view, List<string> exclude_directories,
            List<long> uids, string relativepath, Dictionary<long,PathMap> outrelative_path_map, string instancename, Set<string> file_extensions)
        {
            if (!view.IsSingle())
            {
                throw new System.ArgumentException("CollectFilesInfoRecursive cannot handle view: Both");
            }
            // An empty parts array means there is no file pattern, so nothing is collected.
            if (start_at >= parts.Length)
            {
                return;
            }

            for (; start_at < parts.Length;
                basepath = LongPath.Combine(basepath, parts[start_at++]))
            {
                // Unlike the directory variant, the last part is never consumed, because it is the
                // file name pattern matched by CollectFilesInfo.
                if (!(start_at < parts.Length - 1 && parts[start_at].IndexOfAny(_Wildcards) < 0))
                {
                    break;
                }
            }

            // Only the file pattern is left, so the files are matched in basepath and each UID is
            // mapped to its relative path and instance.
            if (start_at == parts.Length - 1)
            {
                var listOfNewFileUids = CollectFilesInfo(LongPath.Combine(basepath, parts[start_at]), view, file_extensions);
                uids.AddRange(listOfNewFileUids);

                if (outrelative_path_map != null)
                {
                    foreach (var idUid in listOfNewFileUids)
                    {
                        outrelative_path_map[idUid] = new PathMap(relativepath, instancename);
                    }
                }
                this.CheckForCancel();
                return;
            }
            if (parts[start_at] == @"**")
            {
                // "**" zero-depth case: the remaining pattern is applied at the current level
                // before any descent.
                this.CollectFilesInfoRecursive(basepath, parts, start_at + 1, view, exclude_directories, uids, relativepath, outrelative_path_map, 
                    instancename, file_extensions);
                foreach (string subdir in this.GetSubdirectoryList(basepath, Framework.Win.StRegEnum.Is64Bit(view)))
                {
                    if (IsExcluded(subdir, exclude_directories))
                    {
                        continue;
                    }
                    // The relative path grows by one folder name for each level of descent. It is
                    // used to label results in the output map.
                    CollectFilesInfoRecursive(subdir, parts, start_at, view, exclude_directories, uids, CombineRelativePath(relativepath, subdir),
                        outrelative_path_map, instancename, file_extensions);
                }
            }
            else
            {
                foreach (string subdir in this.GetSubdirectoryList(basepath, parts[start_at], Framework.Win.StRegEnum.Is64Bit(view)))
                {
                    if (IsExcluded(subdir, exclude_directories))
                    {
                        continue;
                    }
                    CollectFilesInfoRecursive(subdir, parts, start_at + 1, view, exclude_directories, uids, CombineRelativePath(relativepath, subdir),
                        outrelative_path_map, instancename, file_extensions);
                }
            }
        }

        private string CombineRelativePath(string basepath, string dir)
        {
            dir = Path.GetFileName(dir);
            if (string.IsNullOrEmpty(basepath))
            {
                return dir;
            }
            return Path.Combine(basepath, dir);
        }

        private bool IsExcluded(string dir, List<string> excluded_dirs)
        {
            if (excluded_dirs.Count > 0)
            {
                foreach (string excluded_dir in excluded_dirs)
                {
                    if (LongPath.IsAbsolute(excluded_dir))
                    {
                        if (dir.Equals(excluded_dir, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (dir.EndsWith("\\" + excluded_dir, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collect the information on the specified files by performing a wildcard directory lookup for
        /// the subdirectories of the specified directory.
        /// </summary>
        /// <param name="directory">Directory containing the files</param>
        /// <param name="wildcard_expr">wildcard path to the files</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns></returns>
        public List<long> CollectFilesInfo(string directory, string wildcard_expr, SystemView view)
        {
            List<long> uids = new List<long>();
            if (!string.IsNullOrEmpty(wildcard_expr))
            {
                foreach (string subdir in GetSubdirectoryList(directory, Framework.Win.StRegEnum.Is64Bit(view)))
                {
                    List<long> list = CollectFilesInfo(subdir, wildcard_expr, view);
                    foreach (long uid in list)
                    {
                        uids.Add(uid);
                    }
                }
                foreach (string file in GetFileList(directory + "\\" + wildcard_expr, Framework.Win.StRegEnum.Is64Bit(view)))
                {
                    uids.Add(CollectFileInfo(file, view));
                }
            }
            return uids;
        }
        
        /// <summary>
        /// Collect the information on the specified files by performing a wildcard directory lookup for
        /// the subdirectories of the specified directory.
        /// </summary>
        /// <param name="directory">Directory containing the files</param>
        /// <param name="wildcard_expr">wildcard path to the files</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns></returns>
        public List<long> CollectFilesInfo(string directory, string wildcard_expr, string exclude_subdir, SystemView view)
        {
            List<long> uids = new List<long>();
            if (!string.IsNullOrEmpty(wildcard_expr))
            {
                foreach (string subdir in GetSubdirectoryList(directory, Framework.Win.StRegEnum.Is64Bit(view)))
                {
                    string filename = LongPath.GetFilename(subdir);
                    if (!filename.Equals(exclude_subdir, StringComparison.InvariantCultureIgnoreCase))
                    {
                        List<long> list = CollectFilesInfo(subdir, wildcard_expr, exclude_subdir, view);
                        foreach (long uid in list)
                        {
                            uids.Add(uid);
                        }
                    }
                }
                foreach (string file in GetFileList(directory + "\\" + wildcard_expr, Framework.Win.StRegEnum.Is64Bit(view)))
                {
                    uids.Add(CollectFileInfo(file, view));
                }
            }
            return uids;
        }


        /// <summary>
        /// Collect the file information in both native and wow64 views
        /// </summary>
        /// <param name="path">File path</param>
        /// <param name="uid_wow64">Outputs collected UID of file in SysWow64</param>
        /// <returns>Collected UID of file in native view</returns>
        public long CollectFileInfo(string path, out long uid_wow64)
        {
            // The WOW64 view is collected first, and on a 32-bit OS it is the only view, so both
            // outputs are the same UID.
            uid_wow64 = CollectFileInfo(path, SystemView.ForceWow64);
            if (_is_64bit_os)
            {
                return CollectFileInfo(path, SystemView.Native);
            }
            return uid_wow64;
        }

        /// <summary>
        /// Collect the file information in both native and wow64 views
        /// </summary>
        /// <param name="path">File path</param>
        public void CollectFileInfo(string path)
        {
            long uid64;
            CollectFileInfo(path, out uid64);
        }

        public void CollectFilesInfo(string wildcard_expr)
        {
            CollectFilesInfo(wildcard_expr, SystemView.ForceWow64);
            if (App.Current.Architecture == SdOs.OsArchitecture.X64)
            {
                CollectFilesInfo(wildcard_expr, SystemView.Native);
            }
        }

        public void CollectAllFilesInDirectory(string path)
        {
            CollectAllFilesInDirectory(path, SystemView.ForceWow64);
            if (App.Current.Architecture == SdOs.OsArchitecture.X64)
            {
                CollectAllFilesInDirectory(path, SystemView.Native);
            }
        }

        public void CollectDirectoryTree(string path)
        {
            CollectDirectoryTree(path, SystemView.ForceWow64);
            if (App.Current.Architecture == SdOs.OsArchitecture.X64)
            {
                CollectDirectoryTree(path, SystemView.Native);
            }
        }

        /// <summary>
        /// Collect the directory information and store in the collector database.
        /// </summary>
        /// <param name="directory_path">Full path to the directory</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns>0 if directory does not exist. UID other wise.</returns>
        public long CollectDirectoryInfo(string directory_path, SystemView view)
        {
            if (string.IsNullOrEmpty(directory_path))
            {
                return 0;
            }
            return CollectDirectoryInfo(directory_path, Framework.Win.StRegEnum.Is64Bit(view));
        }

        /// <summary>
        /// Collect statistics on the specified directory
        /// </summary>
        /// <param name="directory_path">Full path to the file</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        public void CollectDirectoryStats(string directory_path, SystemView view, CollectType collect, List<string> exclude)
        {
            if (string.IsNullOrEmpty(directory_path))
            {
                return;
            }
            if (view == SystemView.Both)
            {
                CollectDirectoryStats(directory_path, false, collect, exclude);
                if (Framework.Win.StRegEnum.Is64Bit(SystemView.Native))
                {
                    CollectDirectoryStats(directory_path, true, collect, exclude);
                }
            }
            else
            {
                CollectDirectoryStats(directory_path, Framework.Win.StRegEnum.Is64Bit(view), collect, exclude);
            }
        }

        /// <summary>
        /// Collect the directory information in both native and wow64 views
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <param name="uid_wow64">Outputs collected UID of directory in SysWow64</param>
        /// <returns>Collected UID of directory in native view</returns>
        public long CollectDirectoryInfo(string path, out long uid_wow64)
        {
            // Same ordering as CollectFileInfo: the WOW64 view first, then the native view only on
            // a 64-bit OS.
            uid_wow64 = CollectDirectoryInfo(path, SystemView.ForceWow64);
            if (_is_64bit_os)
            {
                return CollectDirectoryInfo(path, SystemView.Native);
            }
            return uid_wow64;
        }

        /// <summary>
        /// Collect the directory information in both native and wow64 views
        /// </summary>
        /// <param name="path">Directory path</param>
        public void CollectDirectoryInfo(string path)
        {
            long uid64;
            CollectDirectoryInfo(path, out uid64);
        }

        /// <summary>
        /// Collect the permissions set on the specified directory and store in the collector database.
        /// </summary>
        /// <param name="dir_path">Full path to the directory</param>
        /// <param name="view">View of the file, either Native or 32bit</param>
        /// <returns>0 if file does not exist. Unique identifier for directory information otherwise.</returns>
        public long CollectDirectoryPermissions(string dir_path, SystemView view)
        {
            long dir_uid = CollectDirectoryInfo(dir_path, view);
            if (dir_uid != 0)
            {
                DirectorySecurityDescriptor.Collect(_db, dir_uid, dir_path, Framework.Win.StRegEnum.Is64Bit(view));
            }
            return dir_uid;
        }

        /// <summary>
        /// Mark the specific Directory UID as collected by recording the information.
        /// </summary>
        /// <param name="uid">Unique identifier assigned to the collected directory</param>
        /// <returns>0 if operation failed. Else uid.</returns>
        private long MarkDirectoryEnumerated(long uid)
        {
            try
            {
                Sql<FsDirectories> statement = new Sql<FsDirectories>(this._db);
                statement.AddField(FsDirectories.IsComplete_LTHD, true);
                statement.Where.And(FsDirectories.UID, uid);
                statement.Update(DbException.Throw.Yes);
                return uid;
            }
            catch (DbException)
            {
                // ignorable DB error
            }
            return 0;
        }

        /// <summary>
        /// Store the file's hash
        /// </summary>
        /// <param name="uid">Unique identifier of the file</param>
        /// <param name="hash_type">Type of hash (MD5, SHA-1, SHA-256)</param>
        /// <param name="hash">16-byte or 20-byte or 32-byte hash.</param>
        private void UpdateFileHash(long uid, HashType hash_type, byte[] hash)
        {
            if (hash == null)
            {
                return;
            }
            // Stored as uppercase hex with no separators. Example: bytes 0A FF become "0AFF".
            string hash_hex = BitConverter.ToString(hash).Replace("-", "");
            try
            {
                Sql<FsFiles> statement = new Sql<FsFiles>(this._db);
                statement.Where.And(FsFiles.UID, uid);
                switch (hash_type)
                {
                    case HashType.MD5:
                        statement.AddField(FsFiles.MD5_LTH, hash_hex);
                        break;
                    case HashType.SHA1:
                        statement.AddField(FsFiles.SHA1_LTH, hash_hex);
                        break;
                    case HashType.SHA256:
                        statement.AddField(FsFiles.SHA256_LTH, hash_hex);
                        break;
                    default:
                        throw new ArgumentException("Invalid hash type", "hash_type");
                }
                statement.Update(DbException.Throw.Yes);
            }
            catch (DbException)
            {
                // ignorable DB error
            }
        }
        
        /// <summary>
        /// Helper function to store a fileinfo instance to the database.
        /// </summary>
        /// <param name="uid">Unique identifier of the info</param>
        /// <param name="parent_uid">Unique identifier of the parent directory</param>
        /// <param name="wow64_parent_uid">Unique identifier of a related parent directory</param>
        /// <param name="data">File system info, or null</param>
        /// <param name="path">Path to file used in IsFileProtected</param>
        /// <param name="error_code">If non-zero, the API state is undefined</param>
        private void StoreFileInfo(long uid, long parent_uid, long wow64_parent_uid, FsData data, string path, 
            long blob_id, FormatType format, ContentPart part, ulong error_code)
        {
            IFileInfo info = null;
            if (data != null)
            {
                WinError data_error = data.Error;
                if (data.Exists && data.IsFile)
                {
                    info = new FileInfo(data.Data, uid, parent_uid, wow64_parent_uid, blob_id, format, part,
                        Framework.WinApi.FileSystem.IsFileProtected(path, _is_64bit_os),
                        GetExecutableFileType(path, true));
                    CollectFileVersion(path, uid);
                }
                else
                {
                    // A directory with no error is stored as FILE_NOT_FOUND, because a file record
                    // was expected.
                    if (!data.IsFile && data_error == WinError.SUCCESS)
                    {
                        data_error = WinError.FILE_NOT_FOUND;
                    }
                    info = new FileInfo(LongPath.GetFilename(path), data_error, uid, parent_uid, wow64_parent_uid);
                }
            }
            if (info != null)
            {
                try
                {
                    info.Store(_db);
                }
                catch(DbException)
                {
                    // ignorable DB error
                }
            }
        }

        private void UpdateFileInfo(long uid, long blob_id, ContentPart part)
        {
            try
            {
                Sql<FsFiles> statement = new Sql<FsFiles>(this._db);
                statement.AddField(FsFiles.Contents_LTH, blob_id);
                statement.AddField(FsFiles.ContentsPart_LTHD, (int)part);
                statement.Where.And(FsFiles.UID, uid);
                statement.Update(DbException.Throw.Yes);
            }
            catch (DbException)
            {
                // ignorable DB error
            }
        }

        private void UpdateFileInfo(long uid, FsData data)
        {
            try
            {
                Sql<FsFiles> statement = new Sql<FsFiles>(this._db);
                statement.AddField(FsFiles.Attributes_LTH, (int)data.Data.dwFileAttributes);
                statement.AddField(FsFiles.Size_LTH, (long)data.Size);
                statement.AddField(FsFiles.TimeAccessed_LTH, DateTime.FromFileTime(SdConvertWin.MakeLong(data.Data.ftLastAccessTime.dwHighDateTime, (uint)data.Data.ftLastAccessTime.dwLowDateTime)));
                statement.AddField(FsFiles.TimeModified_LTH, DateTime.FromFileTime(SdConvertWin.MakeLong(data.Data.ftLastWriteTime.dwHighDateTime, (uint)data.Data.ftLastWriteTime.dwLowDateTime)));
                statement.Where.And(FsFiles.UID, uid);
                statement.Update(DbException.Throw.Yes);
            }
            catch (DbException)
            {
                // ignorable DB error
            }
        }
        
        private void AddMBCSUnicode(long blob_id, Blob.EncodingType encoding)
        {
            if (blob_id == 0)
            {
                return;
            }
            if (encoding == Blob.EncodingType.mbcs)
            {
                Blob blob = Blob.GetBlob(this._db, blob_id);
                string data = System.Text.Encoding.Default.GetString(blob.data);
                Blob.EncodingType encodingChoice;
                Encoding encoder;
                // The text is decoded with the system ANSI code page and re-encoded in the smaller
                // of UTF-8 and UTF-16. Example: ASCII text is 1 byte per character in UTF-8
                // against 2 in UTF-16, so UTF-8 wins.
                if (Encoding.UTF8.GetByteCount(data) < Encoding.Unicode.GetByteCount(data))
                {
                    encodingChoice = Blob.EncodingType.UTF8;
                    encoder = Encoding.UTF8;
                }
                else
                {
                    encodingChoice = Blob.EncodingType.Unicode;
                    encoder = Encoding.Unicode;
                }
                var bytes = encoder.GetBytes(data);
                AddTextFileTransform(this._db, blob_id, TextFileTransform.Transform.ForceUnicode, bytes, encodingChoice);
            }
            else
            {
                // Contents that are no longer MBCS drop any earlier ForceUnicode transform, and
                // the transformed blob is emptied.
                TextFileTransform txt_xform = TextFileTransform.Lookup(this._db, blob_id, TextFileTransform.Transform.ForceUnicode);
                if (txt_xform != null)
                {
                    txt_xform.Remove(this._db);
                    Blob.UpdateBlob(this._db, txt_xform.TransformedBlobId, new byte[0]);
                }
            }
        }

        public static long AddTextFileTransform(Db _db, long blob_id, TextFileTransform.Transform type, byte[] new_data, Blob.EncodingType? encoding = null)
        {
            TextFileTransform txt_xform = TextFileTransform.Lookup(_db, blob_id, type);
            if (txt_xform == null)
            {
                long transform_id = 0;
                // Empty data records the transform with TransformedBlobId 0, and a later call can
                // fill it in.
                if (new_data != null && new_data.Length > 0)
                {
                    transform_id = (encoding == null) ? Blob.InsertBlob(_db, new_data) : Blob.InsertBlob(_db, new_data, encoding.Value);
                }
                txt_xform = new TextFileTransform()
                {
                    OriginalBlobId = blob_id,
                    Type = type,
                    TransformedBlobId = transform_id
                };
                txt_xform.Write(_db);
                return transform_id;
            }
            else if (txt_xform.TransformedBlobId == 0)
            {
                if (new_data != null && new_data.Length > 0)
                {
                    long transform_id = (encoding == null) ? Blob.InsertBlob(_db, new_data) : Blob.InsertBlob(_db, new_data, encoding.Value);
                    // The new blob ID is set on the in-memory object only. It is returned but not
                    // written back here.
                    txt_xform.TransformedBlobId = transform_id;
                }
            }
            else
            {
                if (new_data != null && new_data.Length > 0)
                {
                    if (encoding == null)
                    {
                        Blob.UpdateBlob(_db, txt_xform.TransformedBlobId, new_data);
                    }
                    else
                    {
                        Blob.UpdateBlob(_db, txt_xform.TransformedBlobId, new_data, encoding.Value);
                    }
                }
            }
            return txt_xform.TransformedBlobId;
        }

        /// <summary>
        /// Store the instance of DirectoryInfo in the given path
        /// </summary>
        /// <param name="uid">Unique identifier</param>
        /// <param name="parent_uid">parent_uid</param>
        /// <param name="canonical_path">Canonicalized path</param>
        /// <returns>Returns success of the operation</returns>
        private bool StoreDirectoryInfo(long uid, long parent_uid, string canonical_path)
        {
            FsData file_info = null;
            DirectoryInfo info = null;
            // Roots and shares are stored from the path alone, without querying attributes.
            if (LongPath.IsRootOrShare(canonical_path))
            {
                info = new DirectoryInfo(uid, canonical_path);
            }
            else
            {
                LongPath.GetDirectoryInfo(canonical_path, out file_info, _is_64bit_os);
                long wow64_parent_uid = this.GetWow64Parent(canonical_path, file_info, parent_uid);
                if (file_info != null)
                {
                    if (file_info.Exists)
                    {
                        info = new DirectoryInfo(file_info, uid, parent_uid, wow64_parent_uid, canonical_path);
                    }
                    else
                    {
                        info = new DirectoryInfo(file_info.Error, uid, parent_uid, wow64_parent_uid, canonical_path);
                    }
                }
            }
            if (info == null)
            {
                return false;
            }
            try
            {

                info.Store(_db);
                return true;
            }
            catch (DbException)
            {
                // ignorable DB error
            }
            return false;
        }

        /// <summary>
        /// Lookup the file UID and verify its path slightly differs if case-insensitively collides. That is,
        /// we are looking up a raw UID computed from the collision-resolved canonical path. Increment the
        /// UID until a match is found. Of course, it should be exact if there is no collision at all. Since
        /// collisions are rare, especially flat-out identical-name clashes, to minimize some lookups, we will
        /// return the parent uid of found entries.
        /// </summary>
        /// <param name="uid">Incoming uid. Tweaked based on collision.</param>
        /// <param name="expectedPath">Expected path of the UID.</param>
        /// <returns>If the UID exists and has the right path after following up to 3 collisions</returns>
        private bool LookupFileUID(ref long uid, string expectedPath)
        {
            ++this._count_lookup_file_uid;
            while (true)
            {
                string path = LookupFileUID(this._db, uid);
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }
                if (path.Equals(expectedPath, StringComparison.OrdinalIgnoreCase))
                {
                    this._count_lookup_file_uid_hit++;
                    return true;
                }
                // On a path mismatch the next consecutive UID is probed. This is how collisions of
                // SdGuid.Id hashes are resolved. The loop only stops on an empty path or a
                // case-insensitive match, so stored collision entries must occupy consecutive
                // UIDs.
                ++uid;
            }
        }

        // NOTE: Has inline paramter validation because not all callers prechecked them.
        private string LookupFileUID(Db db, long uid)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }
            if (uid == 0)
            {
                return string.Empty;
            }
            Sql<FsFiles> statement = new Sql<FsFiles>(db);
            statement.AddField(FsDirectories.Path_LTH);
            statement.AddField(FsFiles.Filename_LTH);
            statement.Join(SqlInst.JoinType.Left, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
            statement.Where.And(FsFiles.UID, uid);
            foreach (DataRow row in statement.ExecuteRows(1).Rows)
            {
                return string.Format(@"{0}\{1}", row.ItemArray[0], row.ItemArray[1]);
            }
            return string.Empty;
        }

        /// <summary>
        /// Lookup the directory UID and verify its path slightly differs if case-insensitively collides. That is,
        /// we are looking up a raw UID computed from the collision-resolved canonical path. Increment the
        /// UID until a match is found. Of course, it should be exact if there is no collision at all. Since
        /// collisions are rare, especially flat-out identical-name clashes, to minimize some lookups, we will
        /// return the parent uid of found entries.
        /// </summary>
        /// <param name="uid">Incoming uid. Tweaked based on collision.</param>
        /// <param name="expected_path">Expected path of the UID.</param>
        /// <returns>If the UID exists and has the right path after following up to 3 collisions</returns>
        private bool LookupDirectoryUID(ref long uid, string expected_path)
        {
            ++this._count_lookup_directory_uid;
            while (true)
            {
                string dir_path;
                dir_path = this._dir_uid_cache[uid];
                if (dir_path == null)
                {
                    ++this._count_lookup_directory_uid_cache_miss;
                    dir_path = DirectoryInfo.LookupPath(this._db, uid);
                }
                else
                {
                    ++this._count_lookup_directory_uid_cache_hit;
                }
                if (dir_path == null)
                {
                    return false;
                }
                if (dir_path == expected_path)
                {
                    ++this._count_lookup_directory_uid_hit;
                    // Only verified matches are cached. A cached path for a UID that later
                    // mismatches still falls through to the next UID.
                    this._dir_uid_cache[uid] = dir_path;
                    return true;
                }
                // Directory UIDs use the same consecutive-probe collision scheme as files, but the
                // path comparison here is exact and case-sensitive, unlike the file lookup.
                ++uid;
            }
        }

        private bool AddFileMap(long uid, string path_in_archive)
        {
            if (null != _Fs7zMap)
            {
                _Fs7zMap.Add(path_in_archive.ToLowerInvariant());
            }
            try
            {
                Sql<FsFile7zMap> statement = new Sql<FsFile7zMap>(this._db);
                statement.AddField(FsFile7zMap.FileUID_LTH, uid);
                statement.AddField(FsFile7zMap.PathIn7z_LTH, path_in_archive);
                statement.Insert(DbException.Throw.Yes);
                return true;
            }
            catch (DbException)
            {
            }
            return false;
        }

        /// <summary>
        /// Collect the file info in the given file system view in the given path
        /// </summary>
        /// <param name="path">Path resolved based on ForceWOW64</param>
        /// <param name="disable_wow64">true for native view, false for 32-bit view</param>
        /// <returns>Unique identifier of the collected file, or 0 if a collection error occurred</returns>
        private long CollectFileInfo(string path, bool disable_wow64, 
            FormatType format = FormatType.None, uint size_limit = 0, 
            SizeExceededAction action_if_exceeded = SizeExceededAction.NoLimit)
        {
            // Disabling WOW64 redirection is only meaningful on a 64-bit OS, so requesting it on a
            // 32-bit OS is a caller error.
            if (disable_wow64 && !_is_64bit_os)
            {
                throw new ArgumentException("APIs to disable Wow64 redirection not present in 32-bit OS.", "disable_wow64");
            }
            try
            {
                // Canonicalize and get the initial file and directory UIDs
                FsData file_info;
                path = GetCanonicalFilePath(path, out file_info, disable_wow64);
                string native_path;
                // In the 32-bit view on a 64-bit OS, the path is rewritten to its native-view
                // equivalent so that records reflect the real location.
                if (_is_64bit_os && !disable_wow64 && GetNativePath(path, file_info, out native_path))
                {
                    path = native_path;
                }
                // The UID is derived from the canonical, native-redirected path. For that reason
                // the redirection above must happen before hashing, or the two views of one file
                // would get different UIDs.
                long uid = SdGuid.Id(path);

                if (IsFileCollectable(path))
                {
                    if (DisplayProgress)
                    {
                        App.Current.ProgressSubItem.Increment(path, false);
                        if (ProgressController != null) ProgressController.Increment(path, false);
                    }

                    // Handle UID collisions (calculates a new UID if there is a collision)                
                    if (!LookupFileUID(ref uid, path))
                    {
                        // Collect necessary data to store the file info
                        long parent_uid = this.CollectCanonicalDirectoryInfo(LongPath.GetDirectory_NoPrefix(path));
                        long blob_id = 0;
                        ContentPart part = ContentPart.None;
                        WinError error = WinError.SUCCESS;
                        // Contents are read only when a limit is given, the target exists and is a
                        // file, and, for Skip, the size fits within the limit. A size_limit of 0
                        // means no contents are read.
                        if (size_limit > 0 && file_info != null && file_info.Exists && file_info.IsFile &&
                            (action_if_exceeded != SizeExceededAction.Skip || file_info.Size <= size_limit))
                        {
                            try
                            {
                                byte[] data = ReadFileContents(path, file_info, size_limit, action_if_exceeded, out part);
                                Blob.EncodingType encoding;                            
                                blob_id = Blob.InsertBlob(this._db, data, out encoding);
                                AddMBCSUnicode(blob_id, encoding);
                            }
                            catch (Win32Exception e)
                            {
                                blob_id = 0;
                                part = ContentPart.None;
                                error = (WinError)e.ErrorCode;
                            }
                        }
                        // Get UID of equivalent directory on the other side of Wow64 redirection barrier if necessary
                        long wow64_parent_uid = GetWow64Parent(path, file_info, parent_uid);

                        // Store the file info in database
                        StoreFileInfo(uid, parent_uid, wow64_parent_uid, file_info, path, blob_id, format, part, (uint)error);
                    }
                    else if (size_limit > 0 && file_info != null && file_info.Exists)
                    {
                        // The file is already recorded, so only its contents are refreshed, which
                        // reuses the compare-and-update logic.
                        this.CollectFileContents(uid, format, size_limit, action_if_exceeded);
                    }
                    return uid;
                }
                return 0;
            }
            catch (FileCollectorException e)
            {
                return this._HandleCollectionError(e);
            }
        }

        private long CollectDirectoryInfo(string path, bool disable_wow64)
        {
            try
            {
                FsData dir_info;
                path = GetCanonicalDirectoryPath(path, out dir_info, disable_wow64);
                string native_path;
                if (disable_wow64 || !GetNativePath(path, dir_info, out native_path))
                {
                    native_path = path;
                }
                
                long uid = this.CollectCanonicalDirectoryInfo(native_path);

                return uid;
            }
            catch (FileCollectorException e)
            {
                return this._HandleCollectionError(e);
            }
        }

        /// <summary>
        /// Collect the stats on the directory
        /// </summary>
        /// <param name="orig_path">Original path specified by the collector script</param>
        /// <param name="disable_wow64">Whether to disable the WOW64 redirection</param>
        private void CollectDirectoryStats(string orig_path, bool disable_wow64, CollectType collect, List<string> exclude)
        {
            switch(collect)
            {
                case CollectType.DirOnly:
                case CollectType.DirAndSubdirNoRoot:
                case CollectType.DirAndSubdir:
                    // Only CollectType.Dir is handled. Any other value throws before any work is
                    // done.
                    throw new System.NotImplementedException("Only Collect=\"Dir\" supported by ScDirStats at this time.");
            }
            try
            {
                int i = orig_path.IndexOfAny(_Wildcards);
                if (i >= 0)
                {
                    string [] parts;
                    string basepath = SplitForWildcardMatch(orig_path, i, out parts);
                    if (!string.IsNullOrEmpty(basepath))
                    {
                        this.CollectDirectoryStatsRecursive(basepath, parts, 0, disable_wow64, exclude);
                    }
                }
                else
                {
                    this.CollectDirectoryTreeStats(orig_path, disable_wow64, exclude);
                }
            }
            catch (FileCollectorException e)
            {
                this._HandleCollectionError(e);
            }
        }

        private void CollectDirectoryStatsRecursive(string basepath, string[] parts, int start_at, bool disable_wow64, List<string> exclude_directories)
        {
            if (start_at > parts.Length)
            {
                return;
            }
            for (; start_at < parts.Length;
                basepath = LongPath.Combine(basepath, parts[start_at++]))
            {
                // Same part-consuming loop as the directory variant. Stats are collected for every
                // directory the full pattern matches.
                if (!(start_at < parts.Length && parts[start_at].IndexOfAny(_Wildcards) < 0))
                {
                    break;
                }
            }
            if (start_at == parts.Length)
            {
                this.CollectDirectoryTreeStats(basepath, disable_wow64, exclude_directories);
                this.CheckForCancel();
                return;
            }
            if (parts[start_at] == @"**")
            {
                CollectDirectoryStatsRecursive(basepath, parts, start_at + 1, disable_wow64, exclude_directories);
                foreach (string subdir in this.GetSubdirectoryList(basepath, disable_wow64))
                {
                    if (IsExcluded(subdir, exclude_directories))
                    {
                        continue;
                    }
                    this.CollectDirectoryStatsRecursive(subdir, parts, start_at, disable_wow64, exclude_directories);
                }
            }
            else
            {
                foreach (string subdir in this.GetSubdirectoryList(basepath, parts[start_at], disable_wow64))
                {
                    if (IsExcluded(subdir, exclude_directories))
                    {
                        continue;
                    }
                    this.CollectDirectoryStatsRecursive(subdir, parts, start_at + 1, disable_wow64, exclude_directories);
                }
            }
        }

        /// <summary>
        /// Collect the recursive stats on the specified directory
        /// </summary>
        /// <param name="orig_path">Path resolved based on ForceWOW64</param>
        /// <param name="disable_wow64">Whether to disable WOW64 redirection.</param>
        private void CollectDirectoryTreeStats(string orig_path, bool disable_wow64, List<string> exclude)
        {            
            FsData dir_info;
            string path = GetCanonicalDirectoryPath(orig_path, out dir_info, disable_wow64);
            string native_path;
            if (disable_wow64 || !GetNativePath(path, dir_info, out native_path))
            {
                native_path = path;
            }
            long dir_uid = CollectCanonicalDirectoryInfo(native_path);
            FsDirectoryStats myStats = new FsDirectoryStats();
            myStats.DirectoryUID = dir_uid;
            // The same stats object is written twice. The first write holds only the top-level
            // counts, and the second adds the recursive totals on top of them.
            myStats.Recursive = false;
            List<string> subdirs = this.AddDirStats(orig_path, disable_wow64, myStats);
            myStats.Write(this._db);
            myStats.Recursive = true;
            AddRecursiveDirStats(subdirs, disable_wow64, myStats);
            myStats.Write(this._db);
        }

        /// <summary>
        /// Collect directory information by UID in the provided canonical path. This routine also collects
        /// the parent's information by default.
        /// </summary>
        /// <param name="canonical_path">Path of the directory</param>
        /// <returns>UID for the directory in the database, or 0 if something went wrong</returns>
        private long CollectCanonicalDirectoryInfo(string canonical_path)
        {
            try
            {
                long uid = SdGuid.Id(canonical_path);

                // Handle UID collisions (calculates a new UID if there is a collision)
                if (!LookupDirectoryUID(ref uid, canonical_path))
                {
                    // Parents are collected recursively up to the root before this directory is
                    // stored, so parent_uid always refers to an existing record. A failed parent
                    // yields 0.
                    string parent_path = LongPath.GetDirectory_NoPrefix(canonical_path);

                    long parent_uid = 0;                    
                    if (!string.IsNullOrEmpty(parent_path))
                    {
                        parent_uid = this.CollectCanonicalDirectoryInfo(parent_path);
                    }
                    // A failed store returns 0 even though a UID was computed, so callers treat
                    // the directory as absent.
                    if (!StoreDirectoryInfo(uid, parent_uid, canonical_path))
                    {
                        return 0;
                    }
                    return uid;
                }      

                return uid;
            }
            catch (FileCollectorException caught)
            {
                return this._HandleCollectionError(caught);
            }
        }

        /// <summary>
        /// Get the wow64-related parent of the path
        /// </summary>
        /// <param name="path">Path for which to lookup parent information</param>
        /// <param name="info">Wow64-rooted information</param>
        /// <param name="parent_uid">Native-rooted parent UID</param>
        /// <returns></returns>
        private long GetWow64Parent(string path, FsData info, long parent_uid)
        {
            // Only apply to 64-bit operating systems among directories in system32 or syswow64
            if (_is_64bit_os)
            {
                // For items in system32, the WOW64 parent is the redirected counterpart directory,
                // but only when the native and 32-bit views of the parent really differ.
                if (LongPath.IsInSystem32(path))
                {
                    if (info != null)
                    {
                        FsData dir_info;

                        if(LongPath.GetDirectoryInfo(path, out dir_info, false))
                        {
                            // Verify consistency with lookup by redirected path
                            if (dir_info.IsSameAs(info))
                            {
                                // Get the info in the paths for both native and 32-bit views
                                string dir_path = LongPath.GetDirectory(path);
                                FsData native_dir_info, wow64_dir_info;
                                if (!string.IsNullOrEmpty(path) &&
                                    LongPath.GetDirectoryInfo(dir_path, out wow64_dir_info, false) &&
                                    LongPath.GetDirectoryInfo(dir_path, out native_dir_info, true) &&
                                    !native_dir_info.IsSameAs(wow64_dir_info))
                                {
                                    // Lookup and return the UID of the path through syswow64 redirection
                                    long uid = CollectCanonicalDirectoryInfo(LongPath.Wow64RedirectCandidate(dir_path));
                                    if (uid == 0)
                                    {
                                        return 0;
                                    }
                                    return uid;
                                }
                            }
                            else
                            {
                                return 0;
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else if (LongPath.IsInSysWow64(path) && info != null)
                {
                    // A direct child of syswow64 maps its WOW64 parent to system32 itself.
                    if (LongPath.IsDirectChildOfSysWow64(path))
                    {
                        return CollectCanonicalDirectoryInfo(LongPath.GetSystem32Path());
                    }
                    
                    // If the files are different, don't bother to store the lookup.
                    FsData native_dir_info;

                    if (LongPath.GetDirectoryInfo(LongPath.ReverseWow64RedirectCandidate(path), out native_dir_info, false))
                    { 
                        // When the native counterpart differs from the syswow64 file there is no
                        // shared identity, so no WOW64 parent is recorded.
                        if (!native_dir_info.IsSameAs(info))
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            // Outside the redirected system folders, and on a 32-bit OS, the WOW64 parent is the
            // ordinary parent.
            return parent_uid;
        }

        /// <summary>
        /// Get the wow64-related parent of the path
        /// </summary>
        /// <param name="logical_path">Directory whose parent you want to look up for a wow64 view</param>
        /// <param name="native_parent_uid">The parent uid in the native view (64-bit)</param>
        /// <returns>UID for which to lookup parent information</returns>
        private long GetWow64Parent(string logical_path, long native_parent_uid)
        {
            logical_path = LongPath.GetDirectory_NoPrefix(logical_path);
            // Uses the native-view (disable_wow64 true) directory as the lookup. A result of 0
            // falls back to the native parent.
            long wow64_parent_uid = CollectDirectoryInfo(logical_path, true);

            //If there is no parent in the wow64 view, use the native parent
            if (wow64_parent_uid == 0)
            {
                return native_parent_uid;
            }
            return wow64_parent_uid;

        }

        /// <summary>
        /// Collect the file version information for the file
        /// </summary>
        /// <param name="path">Full path of the file.</param>
        /// <param name="uid">UID of the file.</param>
        private void CollectFileVersion(string path, long uid)
        {
            FileVersion file_version = FileVersion.GetFileVersion(path, uid);
            if (file_version != null)
            {
                file_version.Store(this._db);
            }
        }

        /// <summary>
        /// Add statistics for files in the given directory and return the set of subdirectories it contains
        /// </summary>
        /// <param name="path">Path of directory for which to collect a recursive tally</param>
        /// <param name="disable_wow64">Whether WOW64 redirection is disabled</param>
        /// <param name="stats">Object in which to track statistics recursively</param>
        /// <returns>List of subdirectories found in this directory</returns>
        private List<string> AddDirStats(string path, bool disable_wow64, FsDirectoryStats stats)
        {
            Framework.WinApi.FileSystem.WIN32_FIND_DATA find_data;
            List<string> subdirs = new List<string>();
            string expr = path + @"\*";
            if (path.Contains(@"*") || path.Contains(@"?"))
            {
                throw new ArgumentException("Wildcards appear too early in expression", "wildcard_expr");
            }
            IntPtr find_file_handle = IntPtr.Zero;
            try
            {
                if (Framework.WinApi.FileSystem.TryFindFirstFile(expr, out find_data, disable_wow64, out find_file_handle) == WinError.SUCCESS)
                {
                    do
                    {
                        if ((find_data.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            if (find_data.cFileName != "." && find_data.cFileName != "..")
                            {
                                subdirs.Add(path + "\\" + find_data.cFileName);
                                stats.SubdirCount++;
                            }
                        }
                        else
                        {
                            stats.FileCount++;
                            // The 64-bit file size is rebuilt from its high and low halves.
                            // Example: high 1 and low 16 give 4294967312.
                            ulong file_size_as_ulong = find_data.nFileSizeHigh;
                            file_size_as_ulong <<= 32;
                            file_size_as_ulong |= find_data.nFileSizeLow;
                            stats.LargestFileSize = (long)Math.Max(file_size_as_ulong, (ulong)stats.LargestFileSize);
                            stats.TotalFileSize += (long)file_size_as_ulong;
                            // The size on disk comes from the compressed size, which can be
                            // smaller than the logical size for compressed or sparse files.
                            stats.TotalSizeOnDisk += Framework.WinApi.FileSystem.GetCompressedFileSize(path + "\\" + find_data.cFileName, disable_wow64);
                        }
                    }
                    while (Framework.WinApi.FileSystem.FindNextFile(find_file_handle, out find_data, disable_wow64));
                }
                Framework.WinApi.FileSystem.FindClose(find_file_handle);
            }
            catch (Exception)
            {
                Framework.WinApi.FileSystem.FindClose(find_file_handle);
            }
            return subdirs;
        }

        private void AddRecursiveDirStats(List<string> dirs, bool disable_wow64, FsDirectoryStats stats, int level = 0)
        {
            foreach (var d in dirs)
            {
                var subdirs = AddDirStats(d, disable_wow64, stats);
                AddRecursiveDirStats(subdirs, disable_wow64, stats, level + 1);
                
            }
        }

        /// <summary>
        /// Gets the list of files and optionally the subdirectories in the directory specified by the wildcard_expr.
        /// </summary>
        /// <param name="wildcard_expr">Full path with possible wildcards expression to match files.</param>
        /// <param name="disable_wow64">view the file system with WOW64 disabled or enabled.</param>
        /// <param name="out_directories">subdirectories output parameter, if left out it is not collected.</param>
        /// <returns>List of file dirs directories that match in the subdirectory</returns>
        private List<string> GetFileList(string wildcard_expr, bool disable_wow64, List<string> out_directories = null)
        {
            Framework.WinApi.FileSystem.WIN32_FIND_DATA find_data;
            List<string> file_list = new List<string>();
            if (null != out_directories)
            {
                out_directories.Clear();
            }
            string directory = LongPath.GetDirectory(wildcard_expr);
            // Wildcards are only allowed in the final path component, because the search API
            // matches just the last segment.
            if (directory.Contains(@"*") || directory.Contains(@"?"))
            {
                throw new ArgumentException("Wildcards appear too early in expression", "wildcard_expr");
            }
            IntPtr find_file_handle = IntPtr.Zero;
            try
            {
                if (Framework.WinApi.FileSystem.TryFindFirstFile(wildcard_expr, out find_data, disable_wow64, out find_file_handle) == WinError.SUCCESS)
                {
                    do
                    {
                        if ((find_data.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            if (null != out_directories)
                            {
                                // The "." and ".." entries returned by the search API are excluded
                                // so that recursion cannot loop.
                                if (find_data.cFileName != "." && find_data.cFileName != "..")
                                {
                                    // Paths are built from the wildcard's directory and the found
                                    // name, so results keep the caller's path form rather than a
                                    // canonical one.
                                    out_directories.Add(directory + "\\" + find_data.cFileName);
                                }
                            }
                        }
                        else
                        {
                            file_list.Add(directory + "\\" + find_data.cFileName);
                        }
                    }
                    while (Framework.WinApi.FileSystem.FindNextFile(find_file_handle, out find_data, disable_wow64));
                }
                Framework.WinApi.FileSystem.FindClose(find_file_handle);
            }
            catch (Exception)
            {
                Framework.WinApi.FileSystem.FindClose(find_file_handle);
            }
            return file_list;
        }

        private List<string> GetSubdirectoryList(string directory, bool disable_wow64)
        {
            return this.GetSubdirectoryList(directory, @"*", disable_wow64);
        }

        /// <summary>
        /// Get the list of subdirectories in the given directory
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="wildcard_name">Wildcard expression to match against</param>
        /// <param name="disable_wow64"></param>
        /// <returns></returns>
        private List<string> GetSubdirectoryList(string directory, string wildcard_name, bool disable_wow64)
        {
            List<string> subdirs = new List<string>();
            GetFileList(directory + "\\" + wildcard_name, disable_wow64, subdirs);
            return subdirs;
        }

        /// <summary>
        /// Static helper function to create a new File Info Collector and call its implementation.
        /// </summary>
        /// <param name="native_path_for_wow64">Output WOW64-view path of directory</param>
        /// <param name="native_path">Output native path of directory</param>
        public static void GetNativePathsFromViews(Db db, string path, out string native_path_for_wow64,
            out string native_path)
        {
            FileInfoCollector collector = new FileInfoCollector(db);
            collector.GetNativePathsFromViews(path, out native_path_for_wow64, out native_path);
        }

        /// <summary>
        /// Collect the database records for the specified path and return transformed versions of the
        /// path within the native and wow64 registry views.
        /// </summary>
        /// <param name="path">Incoming path</param>
        /// <param name="native_path_for_wow64">Output WOW64-view path of directory</param>
        /// <param name="native_path">Output native path of directory</param>
        public void GetNativePathsFromViews(string path, out string native_path_for_wow64, out string native_path)
        {
            native_path_for_wow64 = native_path = null;
            try
            {
                long uid64 = 0;
                long uid = CollectDirectoryInfo(path, out uid64);
                if (uid != 0)
                {
                    Help.DC.IDirectoryInfo dir_info = DirectoryInfo.Lookup(this._db, uid);
                    try
                    {
                        native_path = dir_info.NativePath;
                    }
                    catch
                    {
                    }
                }
                if (uid64 != 0)
                {
                    Help.DC.IDirectoryInfo dir_info64 = DirectoryInfo.Lookup(this._db, uid64);
                    try
                    {
                        native_path_for_wow64 = dir_info64.NativePath;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get the native path of the specified path or directory view.
        /// </summary>
        /// <param name="path">Original path for which to identify</param>
        /// <param name="file_info">File info belonging to disable_wow64</param>
        /// <param name="native_path">Output. Native-view path of given path</param>
        /// <returns>True if the native-view path could be resolved</returns>
        private bool GetNativePath(string path, FsData file_info, out string native_path)
        {
            native_path = path;
            if (!_is_64bit_os)
            {
                return false;
            }
            // A sysnative alias resolves directly to the native path and needs no comparison
            // between views.
            if (LongPath.ResolveSysnative(ref path))
            {
                native_path = path;
                return true;
            }

            // Handle 32-bit applications running on 64-bit operating systems.  In this case,  the path will be resolved to 
            // the 32-bit data structure. Therefore we need to redirect the path to  the 64-bit view so the collected records can be accurately reflected.
            FsData native_view_info;
            if (file_info != null && LongPath.GetFileInfo(path, out native_view_info, true))
            {
                // If GetFileInfo returns the same as the file_info, don't redirect and treat the redirection as failed
                // because the counterpoint of ReverseWow64RedirectCandidate was taken.
                if (file_info.IsSameAs(native_view_info))
                {
                    // Both views resolve to the same object, so no redirection applies and false
                    // is returned with native_path left as the input.
                    return false;
                }
                LongPath.Wow64Redirect(ref native_path);
                return true;
            }
            else
            {
                return LongPath.Wow64Redirect(ref native_path);
            }
        }

        /// <summary>
        /// Static method which returns the canonical file path
        /// </summary>
        /// <param name="path">Path to file</param>
        /// <param name="file_info"></param>
        /// <param name="disable_wow64"></param>
        /// <returns></returns>
        private static string GetCanonicalFilePath(string path, out FsData file_info, bool disable_wow64)
        {
            return LongPath.GetCanonicalPath(path, out file_info, disable_wow64);
        }

        /// <summary>
        /// Instance variable to return the canonical directory path.
        /// Provides a two-level caching strategy, the FsObjectCache, or the
        /// Framework.CacheTable 50 item cache.
        /// </summary>
        /// <param name="path"></param>
        private string GetCanonicalDirectoryPath(string path, out FsData dir_info, bool disable_wow64)
        {
            ++this._count_get_canonical_directory_path;
            // cache uses WOW-redirected and canonicalized path to save additional checks later
            string cache_key = (disable_wow64 ? @"!" : @"@") + path;
            dir_info = null;


            // Try the string cache
            object o = _dir_cache[cache_key];
            if (o != null)
            {
                ++this._count_get_canonical_directory_path_hit;
                ++this._count_get_canonical_directory_path_cache_hit;
                // On a cache hit the canonical path comes from the cache, but dir_info is still
                // fetched fresh, so callers always receive current attributes.
                LongPath.GetDirectoryInfo(path, out dir_info, disable_wow64);
                return o.ToString();
            }

            // Cache miss, need to recalculate
            string dir_path = LongPath.GetCanonicalPath(path, out dir_info, disable_wow64);
            // Empty results are not cached, so a failed canonicalisation is retried next time.
            if (!string.IsNullOrEmpty(dir_path))
            {
                _dir_cache[cache_key] = dir_path;
            }
            return dir_path;
        }

        private byte[] ReadFileContents(string native_path, FsData file_info, uint size_limit, SizeExceededAction action_if_exceeded, out ContentPart part)
        {
            part = ContentPart.None;

            uint bytes_to_read = size_limit;
            // If the limit covers the file, exactly the file size is read and the part is All.
            // Otherwise the part records whether Crop or some other action applied.
            if (bytes_to_read >= file_info.Size)
            {
                part = ContentPart.All;
                bytes_to_read = (uint)file_info.Size;
            }
            else
            {
                part = (action_if_exceeded == SizeExceededAction.Crop) ? ContentPart.Cropped : ContentPart.Partial;
            }

            byte[] bytes = null;
            // A partial read is requested only for Crop. Other actions over the limit still pass
            // bytes_to_read = size_limit.
            bool read_partial = action_if_exceeded == SizeExceededAction.Crop && bytes_to_read < file_info.Size;
            LongPath.ReadFileContents(native_path, bytes_to_read, read_partial, out bytes, _is_64bit_os);
            return bytes;
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private FileStream OpenFileForReading(IFileInfo info)
        {
            IntPtr file = Framework.WinApi.FileSystem.OpenFileForReading(info.NativePath, _is_64bit_os);
            SafeFileHandle handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(file, true);
            bool result = handle.IsInvalid;
            if (result)
            {
                return null;
            }
            else
            {
                return new FileStream(handle, FileAccess.Read);
            }
        }

        /// <summary>
        /// Compute the Hash for the specified path in the requested view.
        /// NOTE: This may hold LinkDemand.
        /// </summary>
        /// <param name="path">Path to the file.</param>
        /// <param name="hash_type">Type of hash to compute.</param>
        /// <param name="disable_wow64">Whether to disable WOW64 redirection or not.</param>
        /// <returns>Binary hash of the file requested, or null if information could be collected.</returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private byte[] ComputeFileHash(string path, HashType hash_type, bool disable_wow64)
        {
            FsData file_info;
            try
            {
                string canon_path = GetCanonicalFilePath(path, out file_info, disable_wow64);
                IntPtr file;
                if (Framework.WinApi.FileSystem.TryOpenFileForReading(canon_path, disable_wow64, out file) != WinError.SUCCESS)
                {
                    return null;
                }

                SafeFileHandle handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(file, true);
                FileStream fs = new FileStream(handle, FileAccess.Read);
                HashAlgorithm transform;
                switch(hash_type)
                {
                    case HashType.MD5:
                        transform = new MD5CryptoServiceProvider();
                        break;
                    case HashType.SHA1:
                        transform = new SHA1CryptoServiceProvider();
                        break;
                    case HashType.SHA256:
                        transform = new SHA256Managed();
                        break;
                    default:
                        throw new ArgumentException("Invalid hash algorithm", "hash_type");
                }
                byte[] hash = transform.ComputeHash(fs);
                fs.Close();
                handle.Close();
                return hash;
            }
            catch (ArgumentException caught)
            {
                // Invalid hash types propagate to the caller. Every other failure yields null.
                throw caught;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static void ComputeFileHashes(string native_path, out string md5, out string sha256)
        {
            byte[] md5_bytes, sha256_bytes;
            FileInfoCollector.ComputeFileHashes(native_path, out md5_bytes, out sha256_bytes, Framework.Win.StRegEnum.Is64Bit(SystemView.Native));
            md5 = null;
            if (null != md5_bytes)
            {
                md5 = BitConverter.ToString(md5_bytes).Replace("-", "");
            }
            sha256 = null;
            if (null != sha256_bytes)
            {
                sha256 = BitConverter.ToString(sha256_bytes).Replace("-", "");
            }
        }

        /// <summary>
        /// Compute both the MD5 and SHA-256 Hashes for the specified path in the requested view.
        /// NOTE: This may hold LinkDemand.
        /// </summary>
        /// <param name="path">Path to the file.</param>
        /// <param name="disable_wow64">Whether to disable WOW64 redirection or not.</param>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private static void ComputeFileHashes(string path, out byte[] md5, out byte[] sha256, bool disable_wow64)
        {
            FsData file_info;
            string canon_path = GetCanonicalFilePath(path, out file_info, disable_wow64);
            IntPtr file;
            if (Framework.WinApi.FileSystem.TryOpenFileForReading(canon_path, disable_wow64, out file) != WinError.SUCCESS)
            {
                md5 = sha256 = null;
                return;
            }

            SafeFileHandle handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(file, true);
            FileStream fs = new FileStream(handle, FileAccess.Read);
            HashAlgorithm transform_md5 = new MD5CryptoServiceProvider();
            HashAlgorithm transform_sha256 = new SHA256Managed();

            // The file is read once in 1 MiB blocks, and both hashes are fed from each block, so
            // each file is read only once.
            byte[] block = new byte[1048576];
            int bytesRead = 0;
            bytesRead = fs.Read(block, 0, block.Length);
            while(bytesRead > 0)
            {
                transform_md5.TransformBlock(block, 0, bytesRead, null, 0);
                transform_sha256.TransformBlock(block, 0, bytesRead, null, 0);
                bytesRead = fs.Read(block, 0, block.Length);
            }
            // A zero-length final block completes each hash, after which Hash becomes readable.
            transform_md5.TransformFinalBlock(block, 0, 0);
            transform_sha256.TransformFinalBlock(block, 0, 0);
            fs.Close();
            handle.Close();
            md5 = transform_md5.Hash;
            sha256 = transform_sha256.Hash;
        }

        private bool IsFileCollectable(string path)
        {
            if (this.CollectOnlyExecutables)
            {
                if (GetExecutableFileType(path, true) == ExecutableFileType.None)
                {
                    return false;
                }
            }
            return true;
        }

        public static Framework.ExecutableFileType GetExecutableFileType(string path, bool native = false)
        {
            return Framework.WinApi.Executable.ExecutableFileType(path, native);
        }

        private FileExaminerFn CreateInitialDataExaminer(byte[] initial_data)
        {
            if (initial_data == null)
            {
                return null;
            }
            // Accepts a file only if its first bytes equal initial_data exactly. A short read
            // rejects the file.
            return (IFileInfo info, FileStream contents_stream) =>
            {
                try
                {
                    byte[] data = new byte[initial_data.Length];
                    int length_read = contents_stream.Read(data, 0, data.Length);
                    if (length_read == data.Length)
                    {
                        return StRegEnum.DataEquals(data, initial_data);
                    }
                }
                catch
                {
                }
                return false;
            };
        }

        /// <summary>
        /// Whether a file is accepted by the given filter
        /// </summary>
        /// <param name="info"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private bool FileIsAccepted(IFileInfo info, FileExaminerFn filter)
        {
            if (string.IsNullOrEmpty(info.NativePath))
            {
                return false;
            }
            if (filter == null)
            {
                return true;
            }
            try
            {
                using (FileStream fis = OpenFileForReading(info))
                {
                    if (fis != null)
                    {
                        // A file that cannot be opened is rejected, even if the filter would
                        // accept it.
                        return filter(info, fis);
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        private string BuildPathInZip(string requested_dir, string original_file_path)
        {
            if (requested_dir != null)
            {
                // The requested directory must have at least 3 characters, and its second
                // character must not be '_'.
                if (requested_dir.Length > 2)
                {
                    if (requested_dir[1] != '_')
                    {
                        return requested_dir + @"\" + LongPath.GetFilename(original_file_path);
                    }
                    throw new ArgumentException(@"Script error: Requested files.zip inner directory cannot have an underscore in the first two characters.", "requested_dir");
                }
                throw new ArgumentException(@"Script error: Requested files.zip inner directory must either be null or have at least 3 characters.", "requested_dir");
            }
            string path = LongPath.GetDirectory(original_file_path);
            // Without a requested directory, the source folder is flattened into one name.
            // Example: "C:\Win\a.dll" becomes "Files\C__Win_a.dll".
            path = path.Replace(':', '_');
            path = path.Replace('\\', '_');
            return @"Files\" + path + "_" + LongPath.GetFilename(original_file_path);
        }

        private ContentPartComparison CompareContentParts(IFileInfo old_info, ContentPart new_part, uint new_size, ulong total_size)
        {
            // The stored blob size is compared with the length of the freshly read data.
            // ContentsPart records how the old blob was produced (All, Cropped or Partial).
            ulong old_size = (ulong)Blob.GetBlobSize(this._db, old_info.ContentsID);
            switch (old_info.ContentsPart)
            {
                case ContentPart.All:
                    if (old_size < new_size)
                    {
                        return ContentPartComparison.NewContents;
                    }
                    else if (old_size > new_size)
                    {
                        return ContentPartComparison.DataLengthChanged;
                    }
                    else //Equal sized contents, so the part matters
                    {
                        // The sizes are equal, but a new read that is no longer All means the file
                        // outgrew the limit, so this is reported as DataLengthChanged rather than
                        // Same.
                        switch (new_part)
                        {
                            case ContentPart.All:
                                return ContentPartComparison.Same;
                            default:
                                return ContentPartComparison.DataLengthChanged;
                        }
                    }
                case ContentPart.Cropped:
                    if (new_part == ContentPart.Partial)
                    {
                        // Decides whether a full re-read is worth it when one record is Cropped
                        // and the other Partial. Example: old 100, new 200, total 340 gives (100 +
                        // 600) / 2 = 350, and 340 < 350, so CannotCompare and the caller re-reads
                        // the whole file. A total of 400 would be Incompatible instead.
                        if (total_size < (old_size + new_size * 3)/2)
                        {
                            return ContentPartComparison.CannotCompare;
                        }
                        else
                        {
                            return ContentPartComparison.Incompatible;
                        }
                    }
                    else if (old_size < new_size)
                    {
                        return ContentPartComparison.NewContents;
                    }
                    else if (old_size > new_size)
                    {
                        return ContentPartComparison.DataLengthChanged;
                    }
                    else
                    {
                        return ContentPartComparison.Same;
                    }
                case ContentPart.Partial:
                    if (new_part == ContentPart.Cropped)
                    {
                        // Same threshold as the Cropped-versus-Partial case with the roles
                        // swapped. Integer division truncates, so for example (101 + 300) / 2 is
                        // 200.
                        if (total_size < (old_size + new_size * 3) / 2)
                        {
                            return ContentPartComparison.CannotCompare;
                        }
                        else
                        {
                            return ContentPartComparison.Incompatible;
                        }
                    }
                    else if (old_size < new_size)
                    {
                        return ContentPartComparison.NewContents;
                    }
                    else if (old_size > new_size)
                    {
                        return ContentPartComparison.DataLengthChanged;
                    }
                    else
                    {
                        return ContentPartComparison.Same;
                    }
                default:
                    // An unrecognised old part, such as None, is treated as new contents so that
                    // the blob gets rewritten.
                    return ContentPartComparison.NewContents;
            }
        }

        private long _HandleCollectionError(FileCollectorException e)
        {
            return 0;
        }

        private void CheckForCancel()
        {
            if (null != this.ScriptCmd && this.ScriptCmd.IsCanceled)
            {
                throw new OperationCanceledException();
            }
        }

        internal void ShowStats()
        {
            string s = "Statistics:\n";
            s += "  Lookup file by UID: " + this._count_lookup_file_uid_hit + " of " + this._count_lookup_file_uid + "\n";
            s += "  Lookup directory by UID: " + this._count_lookup_directory_uid_hit + " of " + this._count_lookup_directory_uid +
                " (Cache: " + this._count_lookup_directory_uid_cache_hit + " hits, " + this._count_lookup_directory_uid_cache_miss + " misses)\n";
            s += "  Get canonical directory: " + this._count_get_canonical_directory_path_hit + " of " + this._count_get_canonical_directory_path +
                " (" + this._count_get_canonical_directory_path_cache_hit + " cached)\n";
            SdMessageBox.Show(s);
        }

        public void Dispose()
        {
        }
    }
}
