/*
 * Collects Linux file and directory metadata, file contents, hashes and whole-file copies into the
 * database and into a Files.7z archive under the private temp directory. Every path is
 * canonicalized and hashed by SdGuid.Id into a uid. LookupFileUID or LookupDirectoryUID then
 * probes forward from that uid until it finds the row holding this exact path or a free slot, and
 * new rows are stored only after the parent directory chain has been collected recursively up to
 * "/". Wildcard expressions are split into a literal base path and '/'-separated segments and
 * walked recursively; "**" matches any depth and any other wildcard segment is a directory search
 * pattern. Whole-file collection reserves lower-cased archive names in a set seeded from
 * FsFile7zMap, so colliding names get a " (n)" suffix. It then writes into the archive under a
 * static lock and records each archived path back into FsFile7zMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.ComponentModel;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using Mono.Unix;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

using Alvovio.Help;
using Alvovio.Help.DataCollector.FileSys;
using Alvovio.Help.ScriptEngine;
using IScriptCmd = Alvovio.Help.ScriptEngine.IScriptCmd;

namespace Alvovio.Help.DC.LinuxFileSystem
{
    /// <summary>
    /// Each instance keeps its own directory cache, archive-name set and counters, while the
    /// archive lock is static. Two collectors in one process therefore each build their own name
    /// set but never write Files.7z at the same time.
    /// </summary>
    public class LinuxFileInfoCollector : IFileInfoCollector, IDisposable
    {
        /// <summary>
        /// Assigned once in the constructor and passed to every query, blob and table call in this
        /// class.
        /// </summary>
        private Db _db;

        /// <summary>
        /// Only '?' and '*' make a path segment count as a pattern. The recursive walkers also
        /// treat a segment equal to "**" specially, and that segment contains '*', so it is never
        /// consumed as a literal.
        /// </summary>
        private static char[] _Wildcards = new char[] { '?', '*' };

        private CacheTable<string, string> _dir_cache = new CacheTable<string, string>(50);
        /// <summary>
        /// Maps a directory uid to a path that LookupDirectoryUID has confirmed against
        /// expected_path. It is read before each database lookup and written only after an exact
        /// match.
        /// </summary>
        private CacheTable<long, string> _dir_uid_cache = new CacheTable<long, string>(50);

        private static object files_zip_lock = new object();

        private static bool _is_64bit_os = Globals.BrileRoProperties.Current.Architecture == SdOs.OsArchitecture._64;

        /// <summary>
        /// Compared against the lower-cased result of Path.GetExtension, which includes the leading
        /// dot, so each entry carries its dot.
        /// </summary>
        private static List<string> _ExtList = new List<string>() { ".exe", ".bat", ".com", ".pif", ".scr", ".dll", ".vbs", ".sys" };

        #region Member Fields

        /// <summary>
        /// When true, CollectWholeFiles builds a fresh archive path even for a file that already
        /// has one recorded. It also drops any file whose generated name collided instead of
        /// storing it under a numbered name.
        /// </summary>
        public bool AllowMultipleArchivePaths
        {
            get;
            set;
        }

        public bool CollectOnlyExecutables { private get; set; }

        /// <summary>
        /// When set, the uid-based CollectWholeFile increments both the global progress sub-item
        /// and ProgressController with each file's native path.
        /// </summary>
        public bool DisplayProgress { private get; set; }

        /// <summary>
        /// Optional. Every use checks it for null first and mirrors the update just made to the
        /// global progress item.
        /// </summary>
        public ProgressController ProgressController { private get; set; }

        /// <summary>
        /// Polled for CancellationPending by CollectAllFilesInDirectory before each file and each
        /// subdirectory. A pending cancel ends both loops early, but the directory itself is still
        /// collected and marked enumerated.
        /// </summary>
        public BackgroundWorker BackgroundWorker { get; set; }

        /// <summary>
        /// CheckForCancel throws OperationCanceledException when this is set and reports
        /// IsCanceled. Null disables that check.
        /// </summary>
        public IScriptCmd ScriptCmd { get; set; }

        /// <summary>
        /// Lower-cased archive paths already used in Files.7z, loaded on first need by
        /// _BuildFs7zMap from every FsFile7zMap row. Null means either not yet loaded or that the
        /// last load failed, in which case the next call tries again.
        /// </summary>
        private Set<string> _Fs7zMap;

        /// <summary>
        /// Each LookupFileUID call adds one to the total; the hit counter rises only when the probe
        /// ends on a row whose path equals the expected one.
        /// </summary>
        private int _count_lookup_file_uid;
        private int _count_lookup_file_uid_hit;

        /// <summary>
        /// Same total/hit scheme as the file counters, but for LookupDirectoryUID.
        /// </summary>
        private int _count_lookup_directory_uid;
        private int _count_lookup_directory_uid_hit;

        /// <summary>
        /// These count once per probe step rather than once per lookup, so a single lookup that
        /// walks past several colliding uids can add several misses.
        /// </summary>
        private int _count_lookup_directory_uid_cache_hit;
        private int _count_lookup_directory_uid_cache_miss;

        private int _count_get_canonical_directory_path;
        private int _count_get_canonical_directory_path_cache_hit;
        private int _count_get_canonical_directory_path_hit;

        #endregion

        #region Constructors

        /// <summary>
        /// The properties get their defaults before the null check. A null db still ends in
        /// ArgumentNullException, so no usable instance is returned.
        /// </summary>
        public LinuxFileInfoCollector(Db db)
        {
            _db = db;

            this.CollectOnlyExecutables = false;
            this.DisplayProgress = false;
            this.BackgroundWorker = null;

            if (_db == null)
            {
                throw new ArgumentNullException("cmd.Db");
            }
        }
        #endregion

        #region CollectFileInfo
        /// <summary>
        /// The collector comes from SdFactory.CreateArgs in TranslationContext.TestMode with db as
        /// argument, so the concrete type is whatever the factory yields; the call is forwarded to
        /// it.
        /// </summary>
        public static long CollectFileInfo(Db db, string file_path, SystemView view)
        {
            IFileInfoCollector collector =
                SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.TestMode, db);
            return collector.CollectFileInfo(file_path, view);
        }

        /// <summary>
        /// A null or empty path returns 0, the value used throughout for "nothing collected". The
        /// view is not used on Linux. The private overload's size_limit defaults to 0, so only
        /// metadata is written and no contents are read.
        /// </summary>
        public long CollectFileInfo(string file_path, SystemView view)
        {
            if (string.IsNullOrEmpty(file_path))
                return 0;
            return this.CollectFileInfo(file_path, false);
        }


        /// <summary>
        /// Collects the file row first to get its uid and stops with 0 if that fails. A hash is
        /// computed only when WasHashCollected finds the column empty. A null hash, which
        /// ComputeFileHash returns when the file can't be opened, leaves the row untouched. The uid
        /// is returned in every non-zero case, hashed or not.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public long CollectFileHash(string path, HashType hash_type, SystemView view)
        {
            long uid = this.CollectFileInfo(path, view);
            if (uid == 0)
                return 0;
            if (!WasHashCollected(uid, hash_type))
            {
                byte[] hash = ComputeFileHash(path, hash_type, false);
                if (hash != null)
                    UpdateFileHash(uid, hash_type, hash);
            }
            return uid;
        }

        /// <summary>
        /// Works from the IFileInfo's UID and NativePath directly and does not re-collect metadata,
        /// so the row must already exist for the update to land.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void CollectFileHash(IFileInfo file, HashType hash_type)
        {
            if (!WasHashCollected(file.UID, hash_type))
            {
                byte[] hash = ComputeFileHash(file.NativePath, hash_type, false);
                if (hash != null)
                    UpdateFileHash(file.UID, hash_type, hash);
            }
        }

        /// <summary>
        /// Selects just the column for the requested hash type from the row with this uid and
        /// treats any non-empty value as already collected. A DbException gives false, so the
        /// caller recomputes and tries to write the hash again.
        /// </summary>
        private bool WasHashCollected(long uid, HashType hash_type)
        {
            Sql<FsFiles> sql = new Sql<FsFiles>(_db);
            switch (hash_type)
            {
                case HashType.Md5:
                    sql.AddField(FsFiles.MD5_LTH);
                    break;
                case HashType.Sha1:
                    sql.AddField(FsFiles.SHA1_LTH);
                    break;
                case HashType.Sha256:
                    sql.AddField(FsFiles.SHA256_LTH);
                    break;
            }

            sql.Where.And(FsFiles.UID, SqlWhere.Operator.Equal, uid);

            bool ret;
            try { ret = String.IsNullOrEmpty(sql.ExecuteScalar<string>()) ? false : true; }
            catch (DbException) { return false; }

            return ret;
        }

        /// <summary>
        /// Every file is reported as NotSigned; nothing in the file is read.
        /// </summary>
        public SigStatusType CollectFileValidSig(IFileInfo file)
        {
            SigStatusType sigStatus;
            
            sigStatus = SigStatusType.NotSigned;

            return sigStatus;
        }


        /// <summary>
        /// Hashing runs when hash_if_sig_valid is true or the status is anything but Valid. If both
        /// MD5 and SHA256 are empty, one pass over the file computes both. Otherwise each empty
        /// hash is computed on its own. Hashes are stored as uppercase hex with the dashes removed,
        /// e.g. bytes 0x0A,0xFF give "0A-FF" and then "0AFF".
        /// </summary>
        public void CollectSigAndHash(IFileInfo file, bool hash_if_sig_valid = true, bool write_to_db = true)
        {
            if (hash_if_sig_valid || file.SigStatus != SigStatusType.Valid)
            {
                bool md5_empty = String.IsNullOrEmpty(file.MD5);
                bool sha256_empty = String.IsNullOrEmpty(file.SHA256);
                try
                {
                    if (md5_empty)
                    {
                        if (sha256_empty)
                        {
                            byte[] md5;
                            byte[] sha256;
                            ComputeFileHashes(file.NativePath, out md5, out sha256, false);
                            file.MD5 = BitConverter.ToString(md5).Replace("-", "");
                            file.SHA256 = BitConverter.ToString(sha256).Replace("-", "");

                            // Clearing both flags stops the single-hash fallbacks below from
                            // reading the file again. If ComputeFileHashes threw, the flags stay
                            // true and each hash gets its own retry.
                            md5_empty = sha256_empty = false;
                        }
                    }
                }
                catch
                {
                }

                // ComputeFileHash returns null when the file can't be read, and
                // BitConverter.ToString(null) then throws ArgumentNullException. The empty catch
                // absorbs it and MD5 stays empty.
                if (md5_empty)
                {
                    try
                    {
                        byte[] md5 = ComputeFileHash(file.NativePath, HashType.Md5, false);
                        file.MD5 = BitConverter.ToString(md5).Replace("-", "");
                    }
                    catch
                    {
                    }
                }
                if (sha256_empty)
                {
                    try
                    {
                        byte[] sha256 = ComputeFileHash(file.NativePath, HashType.Sha256, false);
                        file.SHA256 = BitConverter.ToString(sha256).Replace("-", "");
                    }
                    catch
                    {
                    }
                }
            }
            // The row is written with whatever MD5, SHA256 and SigStatus the object now holds,
            // even when no hashing ran, so those values replace the stored ones.
            if (write_to_db)
                UpdateCollectFile(file.UID, file.MD5, file.SHA256, file.SigStatus);
        }

        /// <summary>
        /// Writes both hashes plus the status as its integer value and as its enum name. A
        /// DbException is swallowed, so callers get no sign that the update failed.
        /// </summary>
        public void UpdateCollectFile(long uid, string md5, string sha256, SigStatusType sigStatus)
        {
            try
            {
                Sql<FsFiles> update = new Sql<FsFiles>(_db);
                update.Where.And(FsFiles.UID, SqlWhere.Operator.Equal, uid);
                update.AddField(FsFiles.MD5_LTH, md5);
                update.AddField(FsFiles.SHA256_LTH, sha256);
                update.AddField(FsFiles.SigStatusI, (int)sigStatus);
                update.AddField(FsFiles.SigStatus_LTH, sigStatus.ToString());
                update.Update(DbException.Throw.Yes);
            }
            catch (Alvovio.Diag.Framework.DbException) { }
        }

        /// <summary>
        /// Returns the same uid CollectFileInfo would; no separate permission record is written
        /// here.
        /// </summary>
        public long CollectFilePermissions(string file_path, SystemView view)
        {
            return this.CollectFileInfo(file_path, view);

        }

        public long CollectDirectoryPermissions(string dir_path, SystemView view)
        {
            // the unix permissions are part of the directory info
            return CollectDirectoryInfo(dir_path, view);
        }

        /// <summary>
        /// Linux has one view: the path is its own native path.
        /// </summary>
        public void GetNativePathsFromViews(string path, out string native_path_for_wow64, out string native_path)
        {
            native_path_for_wow64 = null;
            native_path = path;
        }

        /// <summary>
        /// A new file gets its contents read and stored while the row is created. An existing row
        /// is routed through CollectFileContents(uid, ...), which compares the new read against the
        /// stored part. With the defaults, the whole file is read unless it is larger than
        /// int.MaxValue bytes.
        /// </summary>
        public long CollectFileContents(string file_path, SystemView view, FormatType format = 0, uint size_limit = int.MaxValue, SizeExceededAction action_if_exceeded = SizeExceededAction.StoreHead)
        {
            if (string.IsNullOrEmpty(file_path))
                return 0;

            // if the file is not already in the database, then collection isn't done yet
            return this.CollectFileInfo(file_path, false, format, size_limit, action_if_exceeded);
        }

        /// <summary>
        /// Returns false when the uid has no row, when the action is DoNotStore, or when any step
        /// throws. It also returns false when the comparison yields a result with no matching case.
        /// With no blob yet, the data is inserted and linked to the row. Otherwise
        /// CompareContentParts decides whether the stored blob is kept, replaced by this read, or
        /// replaced by a full reread.
        /// </summary>
        public bool CollectFileContents(long file_uid, FormatType format = 0, uint size_limit = int.MaxValue, SizeExceededAction action_if_exceeded = SizeExceededAction.StoreHead)
        {
            IFileInfo info = FileUtils.Lookup(_db, file_uid);
            if (info == null)
                return false;

            if (action_if_exceeded != SizeExceededAction.DoNotStore)
            {
                try
                {
                    // determine how much of the file to collect
                    Blob.EncodingType encoding;
                    ContentPart part;
                    // part reports how the read went: EntireFile when the limit covered the file,
                    // otherwise StoreHead or StoreHeadTail according to the action.
                    byte[] data = ReadFileContents(info.NativePath, size_limit, action_if_exceeded, out part);
                    long blob_id;

                    if (info.ContentsID == 0)
                    {
                        // if the file had no contents in the database before
                        blob_id = Blob.InsertBlob(_db, data, out encoding);
                        UpdateFileInfo(file_uid, blob_id, part);
                        AddMBCSUnicode(blob_id, encoding);
                        return true;
                    }
                    else
                    {
                        // CompareContentParts receives the new part, the length just read, and
                        // BlockSize times BlocksAllocated from a fresh stat of the file as its
                        // total size.
                        UnixFileInfo fileinfo = new UnixFileInfo(info.NativePath);
                        switch (CompareContentParts(info, part, (uint)data.Length,
                                (ulong)(fileinfo.BlockSize * fileinfo.BlocksAllocated)))
                        {
                            // Both results keep the stored blob and the row as they are and report
                            // success.
                            case ContentPartComparison.NoChange:
                            case ContentPartComparison.DoNothing:
                                return true;

                            case ContentPartComparison.Replace:
                                // If UpdateBlob fails, false is returned and the row's part and
                                // the MBCS transform stay as they were.
                                if (Blob.UpdateBlob(_db, info.ContentsID, data, out encoding))
                                {
                                    // store how much of the file as part of whole file in database
                                    UpdateFileInfo(file_uid, info.ContentsID, part);
                                    AddMBCSUnicode(info.ContentsID, encoding);
                                    return true;
                                }
                                else
                                    return false;

                            case ContentPartComparison.Upgrade:
                                // The reread passes int.MaxValue as the limit, so for any file up
                                // to that size the limit covers the whole length and part becomes
                                // EntireFile. The action argument then has no effect.
                                data = ReadFileContents(info.NativePath, int.MaxValue, SizeExceededAction.StoreHead /*irrelevant*/, out part);
                                if (Blob.UpdateBlob(_db, info.ContentsID, data, out encoding))
                                {
                                    // store how much of the file as part of whole file in database
                                    UpdateFileInfo(file_uid, info.ContentsID, part);
                                    AddMBCSUnicode(info.ContentsID, encoding);
                                    return true;
                                }
                                else
                                    return false;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// The byte[] overloads wrap initial_data in CreateInitialDataExaminer, where null means no
        /// filter, and forward to the filter-based forms.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, byte[] initial_data)
        {
            return CollectWholeFile(out uid, file_path, view, null, CreateInitialDataExaminer(initial_data));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, string directory_in_archive, byte[] initial_data)
        {
            return CollectWholeFile(out uid, file_path, view, directory_in_archive, CreateInitialDataExaminer(initial_data));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, FileExaminerFn filter)
        {
            return CollectWholeFile(out uid, file_path, view, null, filter);
        }

        /// <summary>
        /// An empty path gives uid 0 and FailCollect. Otherwise the metadata row is collected
        /// without contents, and a non-zero uid is handed to the uid-based overload. A zero uid
        /// from collection also ends in FailCollect.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, string directory_in_archive = null, FileExaminerFn filter = null)
        {
            if (string.IsNullOrEmpty(file_path))
            {
                uid = 0;
                return CollectionResult.FailCollect;
            }

            uid = this.CollectFileInfo(file_path, view);
            if (uid != 0)
            {
                return CollectWholeFile(uid, directory_in_archive, filter);
            }

            return CollectionResult.FailCollect;
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, byte[] initial_data)
        {
            return CollectWholeFile(uid, null, CreateInitialDataExaminer(initial_data));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, string directory_in_archive, byte[] initial_data)
        {
            return CollectWholeFile(uid, directory_in_archive, CreateInitialDataExaminer(initial_data));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, FileExaminerFn filter = null)
        {
            return CollectWholeFile(uid, null, filter);
        }

        /// <summary>
        /// Returns DoNothing when the uid has no row or AddFile reports false. FailCollect is
        /// returned only when creating or writing the archive throws. Success is returned once the
        /// archive holds the file and AddFileMap has been called.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, string directory_in_archive, FileExaminerFn filter)
        {
            // lookup file info
            IFileInfo info = FileUtils.Lookup(_db, uid);
            if (info != null && FileIsAccepted(info, filter))
            {
                if (DisplayProgress)
                {
                    BrileRoProgress.Current.ProgressSubItem.Increment(info.NativePath);
                    if (this.ProgressController != null) this.ProgressController.Increment(info.NativePath);
                }

                bool success = false;

                // When GetPathInArchive returns a path, it is reused as is and no collision check
                // runs. Only a file without one gets a generated name that ResolveZipCollision
                // makes unique.
                string pathInZip = info.GetPathInArchive();

                // remove the path translation hack
                if (String.IsNullOrEmpty(pathInZip))
                {
                    // e.g. "/usr/bin/ls" with no directory_in_archive gives "Files/_usr_bin/ls".
                    // If that name is already taken, it becomes "Files/_usr_bin/ls (2)".
                    pathInZip = BuildPathInZip(directory_in_archive, info.NativePath);
                    bool collision;
                    pathInZip = ResolveZipCollision(pathInZip, out collision);
                }

                // The path is reserved in the in-memory set before adding to the archive so later
                // files in this run see it as taken; a recorded path skips ResolveZipCollision, which
                // builds the set.
                _BuildFs7zMap();
                // A null set means loading failed; the file is still archived but its name is not
                // reserved in memory.
                if (_Fs7zMap != null)
                    _Fs7zMap.Add(pathInZip.ToLowerInvariant());

                // attempt to add the file to the archive
                lock (files_zip_lock)
                {
                    IArchive files_7z;

                    try
                    {
                        // A new archive object is opened on PrivateTempDir/Files.7z inside the
                        // lock on every call, so each thread's write to that file is serialized.
                        files_7z = new ZipArchive(UnixPath.Combine(Globals.BrileRoProperties.Current.PrivateTempDir.Path, "Files.7z"));

                        if (files_7z.AddFile(info.NativePath, pathInZip, null, SystemView.Wow64))
                        {
                            success = true;
                            // The global archive-present flag is set only after a successful add,
                            // so a run where every add fails leaves it as it was.
                            Globals.BrileRoProperties.Current.IsArchivePresent = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Returning from inside the lock block still releases files_zip_lock.
                        return CollectionResult.FailCollect;
                    }
                }

                // store the path in ZIP to file instance mapping
                if (success)
                {
                    AddFileMap(uid, pathInZip);
                    return CollectionResult.Success;
                }
            }

            // failure category: success...do nothing means the file was not available to be collected, thus nothing to do
            return CollectionResult.DoNothing;
        }

        /// <summary>
        /// Loads only while the set is null, so the table is read once per instance unless loading
        /// throws. On an exception the set goes back to null, which makes the next call retry, and
        /// the stack trace is written to the debug log.
        /// </summary>
        private void _BuildFs7zMap()
        {
            if (_Fs7zMap == null)
            {
                try
                {
                    _Fs7zMap = new Set<string>();
                    Sql<FsFile7zMap> cmd = new Sql<FsFile7zMap>(_db);
                    cmd.AddField(FsFile7zMap.PathIn7z_LTH);
                    foreach (DataRow row in cmd.ExecuteRows().Rows)
                    {
                        _Fs7zMap.Add(row[0].ToString().ToLowerInvariant());
                    }
                }
                catch (Exception ex)
                {
                    _Fs7zMap = null;
                    DebugLog.Current.Log(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Tries the path itself, then " (2)", " (3)" and so on. Each candidate is built from the
        /// original path, never from the previous one, and compared lower-cased, so names differing
        /// only in case count as taken. collisionDetected is true whenever a suffix was needed.
        /// Numbering starts at 2 because number is incremented before its first use.
        /// </summary>
        private string ResolveZipCollision(string path, out bool collisionDetected)
        {
            collisionDetected = false;
            _BuildFs7zMap();
            string result = path;
            int number = 1;
            while (_Fs7zMap.Contains(result.ToLowerInvariant()))
            {
                result = ResolveCollision(path, ++number);
                collisionDetected = true;
            }
            return result;
        }

        /// <summary>
        /// The extension is taken only from the last path segment, so dots in directory names are
        /// ignored. e.g. ("Files/_etc/app.conf", 3) gives "Files/_etc/app (3).conf" and "a.tar.gz"
        /// with 2 gives "a.tar (2).gz". A name with no dot gets the suffix at the end, and a
        /// leading-dot name such as ".bashrc" is wholly treated as extension, giving " (2).bashrc".
        /// </summary>
        private static string ResolveCollision(string path, int number)
        {
            int end = path.LastIndexOf(UnixPath.DirectorySeparatorChar);
            string filename = end < 0 ? path : path.Substring(end + 1);
            int dot = filename.LastIndexOf('.');
            string ext = dot < 0 ? "" : filename.Substring(dot);
            return path.Substring(0, path.Length - ext.Length) + " (" + number + ")" + ext;
        }

        /// <summary>
        /// Keys are file uids and values are the requested directories in the archive. Paths are
        /// first gathered and reserved outside the lock. The files are then added to the archive in
        /// batches under the lock. Finally, only files that appear in the archive listing
        /// afterwards get an FsFile7zMap row. The return value sums what AddFiles reported for each
        /// batch, and a non-null fn turns on progress updates.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public int CollectWholeFiles(Dictionary<long, string> files, ProgressCallbackFn fn=null)
        {
            List<long> file_uids = new List<long>();
            List<string> file_paths = new List<string>();
            List<string> file_paths_in_zip = new List<string>();
            int total = 0;

            //Collect information for all files whose wholefiles need to be collected
            foreach (KeyValuePair<long, string> keyValue in files)
            {
                IFileInfo info = FileUtils.Lookup(_db, keyValue.Key);

                // The progress step is taken once per dictionary entry, before the existence
                // check, so skipped files still advance it.
                if (fn != null)
                {
                    BrileRoProgress.Current.ProgressSubItem.Increment();
                    if (ProgressController != null) this.ProgressController.Increment();
                }

                if ((info != null) && info.Exists)
                {

                    try
                    {
                        string path = info.NativePath;
                        string pathInZip = info.GetPathInArchive();

                        // remove the path translation hack
                        bool collision = false;
                        // A null or empty value in the dictionary makes BuildPathInZip fall back
                        // to the generated "Files/<dir>/<name>" form.
                        if (String.IsNullOrEmpty(pathInZip) || this.AllowMultipleArchivePaths)
                        {
                            pathInZip = BuildPathInZip(keyValue.Value, info.NativePath);
                            pathInZip = ResolveZipCollision(pathInZip, out collision);
                        }

                        // In this mode a collision does not lead to a renamed copy; the file is
                        // left out of the batch.
                        if (this.AllowMultipleArchivePaths)
                        {
                            // If we ran into a name collision, skip this one
                            if (collision)
                                continue;
                        }
                        
                        // As in the single-file path, the set is built and the name added lower-cased.
                        _BuildFs7zMap();
                        if (_Fs7zMap != null)
                            _Fs7zMap.Add(pathInZip.ToLowerInvariant());

                        // The three lists stay aligned by index; SplitLists and the final mapping
                        // loop both rely on entry i in each list describing the same file.
                        file_uids.Add(keyValue.Key);
                        file_paths.Add(path);
                        file_paths_in_zip.Add(pathInZip);
                    }
                    catch (Exception r)
                    {
                        // An exception for one file is reported to stderr and only that file is
                        // left out.
                        r.ReportTo(ReportException.To.StdErr);
                    }
                }
            }
            // Keys are the filenames that ListPackedFiles reports. They are matched against the
            // generated archive paths with exact, case-sensitive string keys.
            Dictionary<string, IZipFileInfo> map = new Dictionary<string, IZipFileInfo>();

            // Actual zipping of collected files
            lock (files_zip_lock)
            {
                try
                {
                    IArchive files_7z = new ZipArchive(UnixPath.Combine(Globals.BrileRoProperties.Current.PrivateTempDir.Path, "Files.7z"));

                    // e.g. 6000 files give batches of 2500, 2500 and 1000. The progress label then
                    // shows group 1, 2 and 3 of 3, while a single batch uses the plain
                    // "CompressingFiles_LT" label.
                    List<KeyValuePair<string[], string[]>> splitresult = SplitLists(file_paths, file_paths_in_zip, 2500);
                    int now = 0;

                    total = 0;

                    foreach (KeyValuePair<string[], string[]> segment in splitresult)
                    {
                        now++;

                        if (fn != null)
                        {
                            if (splitresult.Count == 1)
                            {
                               BrileRoProgress.Current.ProgressSubItem.Reset(ProgressModeType.Indeterminate,
                                    "CompressingFiles_LT", 0);
                               if (this.ProgressController != null) this.ProgressController.Reset(ProgressModeType.Indeterminate,
                                    "CompressingFiles_LT", 0);
                            }
                            else
                            {
                                BrileRoProgress.Current.ProgressSubItem.Reset(ProgressModeType.Indeterminate,
                                    LtString.Format("CompressingFilesGroups_LT", now, splitresult.Count), 0);
                                if (this.ProgressController != null) this.ProgressController.Reset(ProgressModeType.Indeterminate,
                                    LtString.Format("CompressingFilesGroups_LT", now, splitresult.Count), 0);
                            }
                        }

                        // AddFiles' return value is cast to int and summed into total.
                        total += (int)files_7z.AddFiles(segment.Key, segment.Value, fn, SystemView.Wow64);
                        // This increment runs for every batch whether or not fn was given, unlike
                        // the resets above.
                        BrileRoProgress.Current.ProgressSubItem.Increment("Add files to Zip",true);
                        if (this.ProgressController != null) ProgressController.Increment("Add files to Zip",true);
                    }

                    if (total > 0)
                        Globals.BrileRoProperties.Current.IsArchivePresent = true;
                    
                    List<IZipFileInfo> packed;
                    // The listing covers the whole archive, including entries added by earlier
                    // runs, and later duplicates of a filename overwrite earlier ones in map.
                    files_7z.ListPackedFiles(out packed);
                    foreach (IZipFileInfo zip_info in packed)
                        map[zip_info.filename] = zip_info;
                }
                catch (Exception)
                {
                }
            }            

            // Find bad zips
            for (int i = 0; i < file_paths.Count; i++)
            {
                // Files whose archive path is missing from the listing get no FsFile7zMap row. An
                // exception in the block above leaves map partial or empty, so fewer or no rows
                // are written.
                if (map.ContainsKey(file_paths_in_zip[i]))
                    AddFileMap(file_uids[i], file_paths_in_zip[i]);
            }
            return total;
        }

        /// <summary>
        /// Throws ArgumentException when the lists differ in length. Otherwise consecutive runs are
        /// copied into paired arrays, e.g. 5 items with segment_size 2 give runs of 2, 2 and 1.
        /// Empty input yields an empty list, so the archive loop runs zero times.
        /// </summary>
        private List<KeyValuePair<string[],string[]>> SplitLists(List<string> a, List<string> b, int segment_size)
        {
            if (a.Count != b.Count)
                throw new ArgumentException("Input lists must be the same size");
            List<KeyValuePair<string[], string[]>> result =
                new List<KeyValuePair<string[], string[]>>();
            for (int i = 0; i < a.Count; i += segment_size)
            {
                int amt = Math.Min(segment_size, a.Count - i);
                string[] a_result = new string[amt];
                string[] b_result = new string[amt];
                for (int j = 0; j < amt; j++)
                {
                    a_result[j] = a[i + j];
                    b_result[j] = b[i + j];
                }
                result.Add(new KeyValuePair<string[], string[]>(a_result, b_result));
            }

            return result;
        }

        #endregion

        #region CollectDirectoryInfo
        /// <summary>
        /// Each file's uid is added to out_uids when it is non-zero and a list was given.
        /// Subdirectories get rows of their own, and this directory's row is then marked complete.
        /// The result is the uid from MarkDirectoryEnumerated, which is 0 if that update throws.
        /// </summary>
        public long CollectAllFilesInDirectory(string directory_path,
            SystemView view, List<long> out_uids=null)
        {
            if (string.IsNullOrEmpty(directory_path))
                return 0;

            // collect uid+pathname for all subdirectories and files in the directory
            List<string> child_directories = GetSubdirectoryList(directory_path, false);
            // Only files directly in this directory are collected; each subdirectory is stored as
            // a directory row, without its contents.
            string[] file_list = Directory.GetFiles(
                        UnixPath.GetCanonicalPath(directory_path), "*");
            long file_uid;
            foreach (string filename in file_list)
            {
                // check to see if the call is being aborted then loop...
                if (BackgroundWorker != null && BackgroundWorker.CancellationPending)
                    break;

                file_uid = this.CollectFileInfo(filename, view);
                if (file_uid != 0 && out_uids != null)
                    out_uids.Add(file_uid);
            }

            foreach (string path in child_directories)
            {
                // check to see if the call is being aborted then loop...
                if (BackgroundWorker != null && BackgroundWorker.CancellationPending)
                    break;

                this.CollectDirectoryInfo(path, view);
            }

            return MarkDirectoryEnumerated(this.CollectDirectoryInfo(directory_path, view));
        }

        /// <summary>
        /// Recurses into every subdirectory with the same out_uids list. Each directory is marked
        /// enumerated after its whole subtree, so the deepest directories are marked first. Unlike
        /// CollectAllFilesInDirectory, BackgroundWorker is not polled here.
        /// </summary>
        public long CollectDirectoryTree(string directory_path,
            SystemView view, List<long> out_uids=null)
        {
            if (string.IsNullOrEmpty(directory_path))
                return 0;

            // collect uid+pathname for all subdirectories and files in the directory
            List<string> child_directories = GetSubdirectoryList(directory_path, false);
            string[] file_list = Directory.GetFiles(
                        UnixPath.GetCanonicalPath(directory_path), "*");
            long file_uid;
            foreach (string filename in file_list)
            {
                file_uid = this.CollectFileInfo(filename, view);
                if (file_uid != 0 && out_uids != null)
                    out_uids.Add(file_uid);
            }

            foreach (string path in child_directories)
            {
                CollectDirectoryTree(path, view, out_uids);
            }

            return MarkDirectoryEnumerated(this.CollectDirectoryInfo(directory_path, view));
        }
        #endregion

        /// <summary>
        /// A path with no wildcard and CollectType.Dir collects just that directory, adding its uid
        /// when non-zero to both the result and root_uids. A path with no wildcard and another
        /// collect type reaches SplitForWildcardMatch with index -1. That returns the whole path as
        /// base with no segments, so the recursive walk collects it as a single root.
        /// </summary>
        public List<long> CollectDirectoriesInfo(string wildcard_expr, SystemView view,
            List<string> exclude_subdirs,  CollectType collect, bool collect_file_info,
            List<long> root_uids)
        {
            // optimization case where path is just a path, then will still collect the directory
            List<long> results = new List<long>();

            // find the first wildcard char index
            int index = wildcard_expr.IndexOfAny(_Wildcards);
            if (index < 0 && collect == CollectType.Dir)
            {
                long dir_uid = CollectDirectoryInfo(wildcard_expr, view);
                if (dir_uid != 0)
                {
                    results.Add(dir_uid);
                }
                root_uids.AddRange(results);
                return results;
            }

            // split the wildcard expression -- <path w/out wildcard>\<wildcard remainder>
            string[] parts;
            string basepath = SplitForWildcardMatch(wildcard_expr, index, out parts);
            if (!String.IsNullOrEmpty(basepath))
                CollectDirectoriesInfoRecursive(basepath, parts, 0, view, exclude_subdirs,
                    collect, collect_file_info, results, root_uids);
            return results;
        }

        #region Recursive utility functions
        /// <summary>
        /// Leading literal segments are folded into basepath. Once every segment is consumed,
        /// basepath is collected by the other overload and its uid, which is 0 on failure, is added
        /// to root_uids. Any wildcard segment is matched against the subdirectories of basepath,
        /// and excluded directories are neither collected nor descended into.
        /// </summary>
        private void CollectDirectoriesInfoRecursive(string basepath, string[] parts,
            int start_at, SystemView view, List<string> exclude_subdirs, CollectType collect,
            bool collect_file_info, List<long> uids, List<long> root_uids)
        {
            // consolidate initial directories with no wildcards as quickly as possible
            if (start_at > parts.Length)
                return;
            while ((start_at < parts.Length) &&
                   (parts[start_at].IndexOfAny(_Wildcards) < 0))
            {
                basepath = UnixPath.Combine(basepath, parts[start_at]);
                start_at++;
            }
            if (start_at == parts.Length)
            {
                // rest of wildcard expression matches only one entry (case: c:\windows)
                root_uids.Add(CollectDirectoriesInfoRecursive(basepath, view,
                    exclude_subdirs, collect, collect_file_info, uids));
                CheckForCancel();
                return;
            }

            // check to see if add all subdirs ok or is a directory specified
            if (parts[start_at] == "**")
            {
                CollectDirectoriesInfoRecursive(basepath, parts, start_at + 1, view,
                    exclude_subdirs, collect, collect_file_info, uids, root_uids);
                foreach (string path in Directory.GetDirectories(basepath))
                {
                    if (!IsExcluded(path, exclude_subdirs))
                        CollectDirectoriesInfoRecursive(path, parts, start_at, view,
                            exclude_subdirs, collect, collect_file_info, uids, root_uids);
                }
                return;
            }
            // The segment is passed as the search pattern to Directory.GetDirectories, e.g. "lib*"
            // matches "lib" and "lib64" directly under basepath.
            foreach (string path in Directory.GetDirectories(basepath, parts[start_at]))
            {
                if (!IsExcluded(path, exclude_subdirs))
                    CollectDirectoriesInfoRecursive(path, parts, start_at + 1, view,
                        exclude_subdirs, collect, collect_file_info, uids, root_uids);
            }
        }

        // enabled exclusion of certain sub-directory paths
        private long CollectDirectoriesInfoRecursive(string basepath,
            SystemView view, List<string> exclude, CollectType collect,
            bool collect_file_info, List<long> uids)
        {
            // Files are collected first, then subdirectories, and the directory's own row last.
            // Tree passes itself down, while SubDirOnly and FilesOnly pass Dir, so only one level
            // below is expanded. With FilesOnly, only this directory's uid is left out of uids;
            // the subdirectories, visited as Dir, are added. Any exception is reported with the Db
            // and gives 0, including a cancel thrown by CheckForCancel, which the caller's own
            // check then raises again.
            long uid = 0;
            try
            {
                CheckForCancel();
                if (collect_file_info)
                {
                    CollectFilesInfo(basepath + "/*", view);
                }
                if (collect != CollectType.Dir)
                {
                    CollectType new_collect = (collect == CollectType.Tree) ?
                        collect : CollectType.Dir;
                    foreach (string subdirpath in GetSubdirectoryList(basepath, "*", false))
                    {
                        if (!IsExcluded(subdirpath, exclude))
                            CollectDirectoriesInfoRecursive(subdirpath, view, exclude, new_collect,
                                collect_file_info, uids);
                    }
                }

                uid = CollectDirectoryInfo(basepath, view);
                if (collect != CollectType.FilesOnly) uids.Add(uid);
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.StdErr, _db);
            }
            return uid;

        }
        #endregion

        public List<long> CollectFilesInfo(string wildcard_expr, SystemView view)
        {
            List<long> uids = new List<long>();
            try
            {
                if (!string.IsNullOrEmpty(wildcard_expr))
                {
                    // The part after the last '/' is the file-name pattern matched in the directory
                    // before it.
                    string filename = wildcard_expr.Substring(wildcard_expr.LastIndexOf('/') + 1);
                    string directory = wildcard_expr.Remove(wildcard_expr.LastIndexOf('/'));

                    if (Directory.Exists(directory))
                    {
                        string[] files = Directory.GetFiles(directory, filename);
                        foreach (string file in files)
                        {
                            uids.Add(CollectFileInfo(file, view));
                        }
                    }
                    else
                    {
                        new Exception().ReportTo(ReportException.To.StdErr, _db, "CollectFilesInfo() path not found: " + directory);
                    }
                }
            }
            catch (Exception r)
            {
                r.ReportTo(ReportException.To.StdErr, _db);
            }
            return uids;
        }

        /// <summary>
        /// Returns the text before the last separator that precedes the first wildcard, and puts
        /// the rest, split on '/', into parts. When no separator comes before the wildcard, null is
        /// returned. When first_wildcard_index is 0 or negative, the whole expression is the base
        /// path and parts is empty.
        /// </summary>
        private string SplitForWildcardMatch(string wildcard_expr, int first_wildcard_index, out string[] parts)
        {
            parts = null;

            if (first_wildcard_index > 0)
            {
                // avoid back-walking by finding where the path backup ends
                //       i.e. \some\path\somewhere\foo.txt -> pull into two parts:
                //            \some\path\ and somewhere\foo.txt
                int last_str_pos = wildcard_expr.LastIndexOf(UnixPath.DirectorySeparatorChar, first_wildcard_index - 1);
                
                if (last_str_pos >= 0)
                {
                    // create a list of paths to match against (the "somewhere" and "foo.txt")
                    parts = wildcard_expr.Substring(last_str_pos+1).Split(UnixPath.DirectorySeparatorChar);

                    // return the basepath for the match list (i.e. "\some\path\")
                    return(wildcard_expr.Substring(0, last_str_pos));
                }
                
                // matches lots of directories
                return(null);
            }
            else
            {
                parts = new string[0];

                return(wildcard_expr);
            }
        }

        /// <summary>
        /// A path with no wildcard is collected as one file and returned only if its uid is
        /// non-zero. Otherwise the walk fills the list and, when outRelativePathMap is given, maps
        /// each collected uid to a PathMap of its directory below the base and instancename.
        /// </summary>
        public List<long> CollectFilesInfo(string wildcard_expr, SystemView view,
            List<string> exclude_directories,
            Dictionary<long, PathMap> outRelativePathMap, string instancename,
            Set<string> file_extensions)
        {
            // optimization case where path is just a file path without the true wildcard criteria,
            // then will still collect the file
            List<long> files = new List<long>();

            // find the first wildcard char index
            int index = wildcard_expr.IndexOfAny(_Wildcards);

            if (index < 0)
            {
                long file_uid = this.CollectFileInfo(wildcard_expr, view);
                if (file_uid != 0)
                {
                    files.Add(file_uid);
                }
                return files;
            }

            // split the wildcard expression (/usr/lib/lib*.so -> basepath=/usr & 
            //    parts[0]=lib, parts[1]=lib*.so
            string[] parts;
            // Tracing "/usr/lib/lib*.so": the first '*' is at 12 and the last '/' before it at 8,
            // so basepath is "/usr/lib" and parts is the single segment "lib*.so".
            string basepath = SplitForWildcardMatch(wildcard_expr, index, out parts);
            if (!String.IsNullOrEmpty(basepath))
                CollectFilesInfoRecursive(basepath, parts, 0, view,
                    exclude_directories, files, "", outRelativePathMap, instancename,
                    file_extensions);
            return files;

        }

        #region Recursive utility functions

        private void CollectFilesInfoRecursive(string basepath, string[] parts,
            int start_at, SystemView view, List<string> exclude_directories,
            List<long> uids, string relativepath,
            Dictionary<long, PathMap> outRelativePathMap, string instancename,
            Set<string> file_extensions)
        {
            // consolidate initial directories with no wildcards as quickly as possible
            if (start_at >= parts.Length)
                return;
            while ((start_at < (parts.Length-1)) &&
                   (parts[start_at].IndexOfAny(_Wildcards) < 0))
            {
                basepath = UnixPath.Combine(basepath, parts[start_at]);
                start_at++;
            }
            if (start_at == parts.Length-1)
            {
                // rest of wildcard expression matches only one entry (case: c:\windows\*.exe)
                List<long> result = CollectFilesInfo(UnixPath.Combine(basepath,
                    parts[start_at]), view);
                uids.AddRange(result);
                if (outRelativePathMap != null)
                {
                    foreach (long uid in result)
                    {
                        // A uid reached more than once keeps the PathMap from the last visit.
                        outRelativePathMap[uid] = 
                            new PathMap(relativepath, instancename);
                    }
                }
                CheckForCancel();
                return;
            }

            // check to see if add all subdirs ok or is a directory specified
            if (parts[start_at] == "**")
            {
                // As in the directory walker, "**" first matches zero directories, then descends
                // into each non-excluded subdirectory keeping "**" and appending that
                // subdirectory's name to relativepath.
                CollectFilesInfoRecursive(basepath, parts, start_at+1, view,
                    exclude_directories, uids, relativepath, outRelativePathMap, instancename,
                    file_extensions);
                foreach (string path in Directory.GetDirectories(basepath))
                {
                    if (!IsExcluded(path, exclude_directories))
                        CollectFilesInfoRecursive(path, parts, start_at, view,
                            exclude_directories, uids,
                            UnixPath.Combine(relativepath, UnixPath.GetFileName(path)),
                            outRelativePathMap, instancename, file_extensions);
                }
            }
            else
            {
                // As in the directory variant, the segment is used as a search pattern so
                // wildcards in directory names are matched.
                foreach (string path in Directory.GetDirectories(basepath, parts[start_at]))
                {
                    if (!IsExcluded(path, exclude_directories))
                        CollectFilesInfoRecursive(path, parts, start_at+1, view,
                            exclude_directories, uids,
                            UnixPath.Combine(relativepath, UnixPath.GetFileName(path)),
                            outRelativePathMap, instancename, file_extensions);
                }
            }
        }

        /// <summary>
        /// A rooted exclusion must equal the whole path. A relative one matches when the path ends
        /// with "/" plus it, e.g. "cache" excludes "/var/cache" but not "/var/mycache". Both
        /// comparisons ignore case under the current culture.
        /// </summary>
        private bool IsExcluded(string dir, List<string> excluded_dirs)
        {
            // While parent directory is being skip currently do not skip subdirectories

            if (excluded_dirs.Count > 0)
            {
                foreach (string exclude_path in excluded_dirs)
                {
                    if (UnixPath.IsPathRooted(exclude_path))
                    {
                        if (dir.Equals(exclude_path, StringComparison.CurrentCultureIgnoreCase))
                            return true;
                    }
                    else
                    {
                        if (dir.EndsWith(UnixPath.DirectorySeparatorChar + exclude_path, StringComparison.CurrentCultureIgnoreCase))
                            return true;
                    }
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Walks every depth: each subdirectory's results come first, then this directory's
        /// matching files. An empty pattern yields an empty list without touching the disk.
        /// </summary>
        public List<long> CollectFilesInfo(string directory, string wildcard_expr, SystemView view)
        {
            List<long> uids = new List<long>();
            if (!String.IsNullOrEmpty(wildcard_expr))
            {
                foreach (string subdir in Directory.GetDirectories(directory))
                {
                    List<long> subuids = CollectFilesInfo(subdir, wildcard_expr, view);
                    foreach (long subuid in subuids)
                        uids.Add(subuid);
                }
                foreach (string filename in Directory.GetFiles(directory, wildcard_expr))
                {
                    uids.Add(CollectFileInfo(filename, view));
                }
            }
            return uids;
        }

        /// <summary>
        /// exclude_subdir must equal the full path string GetDirectories returns (ignoring case),
        /// e.g. "/data/tmp" for directory "/data". A bare name never matches.
        /// </summary>
        public List<long> CollectFilesInfo(string directory, string wildcard_expr,
            string exclude_subdir, SystemView view)
        {
            List<long> uids = new List<long>();
            if (!String.IsNullOrEmpty(wildcard_expr))
            {
                foreach (string subdir in Directory.GetDirectories(directory))
                {
                    if (!subdir.Equals(exclude_subdir, StringComparison.InvariantCultureIgnoreCase))
                    {
                        List<long> subuids = CollectFilesInfo(subdir, wildcard_expr, exclude_subdir, view);
                        foreach (long subuid in subuids)
                            uids.Add(subuid);
                    }
                }
                foreach (string filename in Directory.GetFiles(UnixPath.GetCanonicalPath(directory), wildcard_expr))
                {
                    uids.Add(CollectFileInfo(filename, view));
                }
            }
            return uids;
        }

        /// <summary>
        /// uid_wow64 is always -1 because there is no second view on Linux.
        /// </summary>
        public long CollectFileInfo(string path, out long uid_wow64)
        {
            uid_wow64 = -1;
            return this.CollectFileInfo(path, SystemView.Native);
        }

        public void CollectFileInfo(string path)
        {
            long uid_wow64;
            this.CollectFileInfo(path, out uid_wow64);
        }

        /// <summary>
        /// The Wow64 view passed by these convenience overloads is ignored further down, so they
        /// behave like the Native view.
        /// </summary>
        public void CollectFilesInfo(string wildcard_expr)
        {
            CollectFilesInfo(wildcard_expr, SystemView.Wow64);
        }

        public void CollectAllFilesInDirectory(string path)
        {
            CollectAllFilesInDirectory(path, SystemView.Wow64);
        }

        public void CollectDirectoryTree(string path)
        {
            CollectDirectoryTree(path, SystemView.Wow64);
        }

        #region CollectDirectoryInfo

        /// <summary>
        /// Returns 0 for a null or empty path. Otherwise the path is canonicalized and stored along
        /// with any ancestors that have no row yet; the view is not used.
        /// </summary>
        public long CollectDirectoryInfo(string directory_path, SystemView view)
        {
            if (string.IsNullOrEmpty(directory_path))
                return 0;

            return this.CollectDirectoryInfo(directory_path, false);
        }

        /// <summary>
        /// Does nothing for an empty path. Any collect value other than Dir is rejected further
        /// down with NotImplementedException.
        /// </summary>
        public void CollectDirectoryStats(string directory_path, SystemView view,
            CollectType collect, List<string> exclude)
        {
            if (string.IsNullOrEmpty(directory_path))
                return;

            this.CollectDirectoryStats(directory_path, false, collect, exclude);
        }

        /// <summary>
        /// Mirrors the file variant: uid_wow64 is -1 and the view passed on is ignored.
        /// </summary>
        public long CollectDirectoryInfo(string path, out long uid_wow64)
        {
            uid_wow64 = -1;
            return this.CollectDirectoryInfo(path, SystemView.Wow64);
        }

        public void CollectDirectoryInfo(string path)
        {
            long uid_wow64;
            this.CollectDirectoryInfo(path, out uid_wow64);
        }
        #endregion

        /// <summary>
        /// Sets IsComplete on the directory row and returns the same uid. A DbException turns the
        /// result into 0, which the enumerating callers then return.
        /// </summary>
        private long MarkDirectoryEnumerated(long uid)
        {
            try
            {
                Sql<FsDirectories> update = new Sql<FsDirectories>(_db);
                update.AddField(FsDirectories.IsComplete_LTHD, true);
                update.Where.And(Alvovio.Diag.Tables.FsDirectories.UID, SqlWhere.Operator.Equal, uid);
                update.Update(DbException.Throw.Yes);
                return uid;
            }
            catch (Alvovio.Diag.Framework.DbException) { return 0; }
        }

        #region Utility functions

        /// <summary>
        /// A null hash is a no-op. The bytes are written as dashless hex into the column for the
        /// type. An unsupported type throws ArgumentException, which is not a DbException and so
        /// reaches the caller.
        /// </summary>
        private void UpdateFileHash(long uid, HashType hash_type, byte[] hash)
        {
            if (hash != null)
            {
                string hash_string = BitConverter.ToString(hash).Replace("-", "");
                try
                {
                    Sql<FsFiles> update = new Sql<FsFiles>(_db);
                    update.Where.And(FsFiles.UID, SqlWhere.Operator.Equal, uid);
                    switch (hash_type)
                    {
                        case HashType.Md5:
                            update.AddField(FsFiles.MD5_LTH, hash_string);
                            break;
                        case HashType.Sha1:
                            update.AddField(FsFiles.SHA1_LTH, hash_string);
                            break;
                        case HashType.Sha256:
                            update.AddField(FsFiles.SHA256_LTH, hash_string);
                            break;
                        default:
                            throw new ArgumentException("Invalid hash type", "hash_type");
                    }

                    update.Update(DbException.Throw.Yes);
                }
                catch (DbException) { }
            }
        }

        /// <summary>
        /// The file row and its version row are written only when UnixFileInfo says the path
        /// exists; otherwise nothing is stored, yet the caller still returns the computed uid. If
        /// either Store throws, a row is written through the constructor that takes error_code.
        /// </summary>
        private void StoreFileInfo(long uid, long parent_uid, string path, long blob_id, FormatType format, ContentPart part, long error_code)
        {
            try
            {
                IFileInfo finfo = null;
                UnixFileVersion finfoVersion = null;
                UnixFileInfo fileinfo = new UnixFileInfo(path);

                if (fileinfo.Exists)
                {
                    finfo = new UnixFileInfoSd(path, uid, parent_uid);
                    finfo.ContentsID = blob_id;
                    finfo.ContentsPart = part;

                    finfoVersion = new UnixFileVersion(uid);

                    finfo.Store(_db);
                    finfoVersion.Store(_db);
                }
            }
            catch (Exception e)
            {
               string s = e.ToString();
               UnixFileInfoSd info = new UnixFileInfoSd(path, uid, parent_uid, error_code);
               // default failure mode
               info.Store(_db);
            }
        }

        /// <summary>
        /// Points the file row at blob_id and records the part as its integer value; a DbException
        /// is ignored.
        /// </summary>
        private void UpdateFileInfo(long uid, long blob_id, ContentPart part)
        {
            try
            {
                Sql<FsFiles> info = new Sql<FsFiles>(_db);
                info.AddField(FsFiles.Contents_LTH, blob_id);
                info.AddField(FsFiles.ContentsPart_LTHD, (int)part);
                info.Where.And(FsFiles.UID, SqlWhere.Operator.Equal, uid);
                info.Update(DbException.Throw.Yes);
            }
            catch (DbException) { }
        }

        /// <summary>
        ///   Don't create a TextFileTransform for UTF8, because it is never used.
        ///   Delete it, if the file goes back to being UTF8 encoded.
        /// </summary>
        /// <param name="blob_id">Blob id</param>
        /// <param name="encoding">The encoding of the new blob</param>
        private void AddMBCSUnicode(long blob_id, Blob.EncodingType encoding)
        {
            // A blob id of 0 means no blob was stored, so there is nothing to transform. A
            // MultiByte blob is decoded with Encoding.Default and re-encoded in whichever of UTF-8
            // or UTF-16 is smaller, with ties going to UTF-16. e.g. "abc" needs 3 UTF-8 bytes
            // against 6, so UTF-8 is chosen. Any other encoding removes an existing MBCS transform
            // and empties its blob.
            if (blob_id == 0)
                return;

            if (encoding == Blob.EncodingType.MultiByte)
            {
                Blob mbcs = Blob.GetBlob(_db, blob_id);
                string s = System.Text.Encoding.Default.GetString(mbcs.data);

                int utf8_size = System.Text.Encoding.UTF8.GetByteCount(s);
                int unicode_size = System.Text.Encoding.Unicode.GetByteCount(s);

                Blob.EncodingType enc;
                Encoding enc_class;
                if (utf8_size < unicode_size)
                {
                    enc = Blob.EncodingType.UTF8;
                    enc_class = Encoding.UTF8;
                }
                else
                {
                    enc = Blob.EncodingType.Unicode;
                    enc_class = Encoding.Unicode;
                }
                
                byte[] new_data = enc_class.GetBytes(s);
                AddTextFileTransform(_db, blob_id, TextFileTransform.Transform.MBCS, new_data, enc);
            }
            else
            {
                TextFileTransform mbcs = TextFileTransform.Lookup(_db, blob_id, TextFileTransform.Transform.MBCS);
                if (mbcs != null)
                {
                    mbcs.Remove(_db);
                    Blob.UpdateBlob(_db, mbcs.TransformedBlobId, new byte[0]);
                }
            }
        }

        /// <summary>
        /// At most one transform per blob and type. A new transform gets a blob only when new_data
        /// is non-empty, otherwise its TransformedBlobId is 0, and the new id is returned. An
        /// existing transform has its blob overwritten in place and its id returned.
        /// </summary>
        public static long AddTextFileTransform(Db _db, long blob_id, TextFileTransform.Transform type, byte[] new_data, Blob.EncodingType? encoding = null)
        {
            TextFileTransform trans = TextFileTransform.Lookup(_db, blob_id, type);
            if (trans == null)
            {
                long new_blobid=0;
                if (new_data != null && new_data.Length > 0)
                {
                    if (encoding == null)
                        new_blobid = Blob.InsertBlob(_db, new_data);
                    else
                        new_blobid = Blob.InsertBlob(_db, new_data, encoding.Value);
                }

                trans = new TextFileTransform()
                {
                     OriginalBlobId = blob_id,
                     Type = type,
                     TransformedBlobId = new_blobid
                };
                trans.Write(_db);
                return new_blobid;
            }
            else
            {
                if (encoding == null)
                    Blob.UpdateBlob(_db, trans.TransformedBlobId, new_data);
                else
                    Blob.UpdateBlob(_db, trans.TransformedBlobId, new_data, encoding.Value);
                
                return trans.TransformedBlobId;
            }
        }

        /// <summary>
        /// Returns true in every branch. A missing directory, or one whose UnixDirectoryInfo
        /// throws, is reported and stored through the constructor taking error code -1. A path that
        /// exists but whose FileType is not Directory stores nothing.
        /// </summary>
        private bool StoreDirectoryInfo(long uid, long parent_uid,
            string canonical_path)
        {
            if (Directory.Exists(canonical_path))
            {
                try
                {
                    UnixDirectoryInfo directory = new UnixDirectoryInfo(canonical_path);
                    if (directory.FileType == FileTypes.Directory)
                    {
                        UnixDirecoryInfoSd info = new UnixDirecoryInfoSd(uid, parent_uid, canonical_path);
                        info.Store(_db);
                    }
                }
                catch (Exception e)
                {
                    e.ReportTo(ReportException.To.StdErr, _db, "canonical_path :"+canonical_path);
                    UnixDirecoryInfoSd info = new UnixDirecoryInfoSd(canonical_path, uid, parent_uid, -1);
                    info.Store(_db);
                }
            }
            else
            {
                new Exception().ReportTo(ReportException.To.StdErr, _db, "Directory does not exist: " + canonical_path);
                // default failure mode
                UnixDirecoryInfoSd info = new UnixDirecoryInfoSd(canonical_path, uid, parent_uid, -1);
                info.Store(_db);
            }
            return true;
        }

        /// <summary>
        /// Linear probing from the hashed uid: each step reads the row at uid and compares its path
        /// exactly, case included. e.g. if SdGuid.Id gives 1000 and row 1000 holds another path
        /// while 1001 is empty, uid ends as 1001 and false is returned, so the caller stores the
        /// new file there. A match returns true with uid pointing at the existing row.
        /// </summary>
        private bool LookupFileUID(ref long uid, string expectedPath)
        {
            _count_lookup_file_uid++;
            while (true)
            {
                string path = LookupFileUID(_db, uid);
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }
                if (path == expectedPath)
                {
                    //success
                    _count_lookup_file_uid_hit++;
                    return true;
                }
                uid++; // most memory specific collisions are for the very next entry
                //continue collision search
            }
        }

        private string LookupFileUID(Db db, long uid)
        {
            if (db == null) throw new ArgumentNullException("db");
            if (uid == 0) return string.Empty;
            Sql<FsFiles> sql = new Sql<FsFiles>(db);
            sql.AddField(FsDirectories.Path_LTH);
            sql.AddField(FsFiles.Filename_LTH);
            sql.Join(SqlInst.JoinType.SourceTable, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
            sql.Where.And(FsFiles.UID, SqlWhere.Operator.Equal, uid);
            foreach (DataRow row in sql.ExecuteRows(1).Rows)
            {
                return string.Format("{0}/{1}", row.ItemArray[0], row.ItemArray[1]);
            }
            return string.Empty;
        }

        /// <summary>
        /// Same probing as LookupFileUID, but each step checks _dir_uid_cache before asking
        /// DirUtils.LookupPath. A cached path that differs from expected_path simply moves the
        /// probe to the next uid. A null path means no row, and uid is then the free slot for the
        /// caller to store into.
        /// </summary>
        private bool LookupDirectoryUID(ref long uid, string expected_path)
        {
            _count_lookup_directory_uid++;
            while (true)
            {
                string path = _dir_uid_cache[uid];
                if (path == null)
                {
                    _count_lookup_directory_uid_cache_miss++;
                    path = DirUtils.LookupPath(_db, uid);
                }
                else
                {
                    _count_lookup_directory_uid_cache_hit++;
                }
                if (path == null)
                {
                    //file not in DB, we are good to go
                    return false;
                }
                if (path == expected_path)
                {
                    //success
                    _count_lookup_directory_uid_hit++;
                    _dir_uid_cache[uid] = path;
                    return true;
                }
                uid++; // most memory specific collisions are for the very next entry
                //continue collision search
            }
        }

        /// <summary>
        /// Reserves the lower-cased path in the in-memory set when it is built, then inserts the
        /// uid-to-path row. Any exception gives false.
        /// </summary>
        private bool AddFileMap(long uid, string path_in_archive)
        {
            if (_Fs7zMap != null)
                _Fs7zMap.Add(path_in_archive.ToLowerInvariant());

            try
            {
                Sql<FsFile7zMap> info = new Sql<FsFile7zMap>(_db);
                info.AddField(FsFile7zMap.FileUID_LTH, uid);
                info.AddField(FsFile7zMap.PathIn7z_LTH, path_in_archive);
                info.Insert(DbException.Throw.Yes);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// The core of every file collection. A size_limit of 0 means metadata only. A new uid
        /// first collects the parent directory chain, then optionally reads and stores contents,
        /// then writes the row. An existing uid only refreshes contents when a limit is given. Any
        /// exception is rethrown to the caller.
        /// </summary>
        private long CollectFileInfo(string path, bool disable_wow64, FormatType format=0,
            uint size_limit = 0, SizeExceededAction action_if_exceeded = SizeExceededAction.StoreHead)
        {
            try
            {
                long the_error = 0;

                // always perform the canonical path conversion as some paths are not canonical
                path = UnixPath.GetCanonicalPath(path);
                new UnixSymbolicLinkInfo(path);

                // The uid is a hash of the canonical path and can collide; LookupFileUID walks
                // forward from it until it finds a row with this exact path or an empty slot, so
                // the final uid may differ from SdGuid.Id(path).
                long uid = SdGuid.Id(path);
                if (!LookupFileUID(ref uid, path))
                {
                    // The parent chain is stored first so the file row can refer to an existing
                    // directory uid.
                    long parent_uid = CollectCanonicalDirectoryInfo(UnixPath.GetDirectoryName(path));

                    // write file data to the database (collect the file contents)
                    long blob_id = 0;
                    ContentPart part = ContentPart.None;
                    // A Win32Exception while reading records its error code for the failure row.
                    // Other exceptions leave the whole call through the outer catch.
                    if (size_limit > 0 && action_if_exceeded != SizeExceededAction.DoNotStore)
                    {
                        try
                        {
                            // determine how much of the file to collect
                            Blob.EncodingType encoding;
                            byte[] data = this.ReadFileContents(path, size_limit, action_if_exceeded, out part);
                            blob_id = Blob.InsertBlob(_db, data, out encoding);
                            AddMBCSUnicode(blob_id, encoding);
                        }
                        catch (Win32Exception e)
                        {
                            blob_id = 0;
                            part = ContentPart.None;
                            the_error = e.ErrorCode;
                        }
                    }

                    // The Type of the file may have changed if it was locked. Re-test and create
                    // the correct object type
                    StoreFileInfo(uid, parent_uid, path, blob_id, format, part, the_error); 
                }
                else
                {
                    // The bool from CollectFileContents is not checked; the existing uid is
                    // returned whether or not the refresh succeeded.
                    if (size_limit > 0)
                    {
                        // update the file data in the database as needed
                        CollectFileContents(uid, format, size_limit, action_if_exceeded);
                    }
                }
                return uid;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// CollectDirectoryInfo
        /// </summary>
        /// <param name="path">Directory path to collect directory info from</param>
        /// <param name="disable_wow64">Disable wow64</param>
        private long CollectDirectoryInfo(string path, bool disable_wow64)
        {
            // always perform the canonical path conversion as some paths are not canonical
            path = UnixPath.GetCanonicalPath(path);

            return CollectCanonicalDirectoryInfo(path);
        }

        /// <summary>
        /// FilesOnly, SubDirOnly and Tree throw NotImplementedException. A path with a wildcard is
        /// walked like the directory collector. A path without one gets tree statistics for that
        /// path alone.
        /// </summary>
        private void CollectDirectoryStats(string orig_path, bool disable_wow64, CollectType collect, List<string> exclude)
        {
            switch (collect)
            {
                case CollectType.FilesOnly:
                case CollectType.SubDirOnly:
                case CollectType.Tree:
                    throw new NotImplementedException("Only Collect=\"Dir\" supported by ScDirStats at this time.");
            }

            // check if there are any wildcards and if so, parse and use the correct method
            int first_wildcard_index = orig_path.IndexOfAny(_Wildcards);

            // case where the path has a wildcard
            if (first_wildcard_index >= 0)
            {
                string[] parts;
                string basepath = SplitForWildcardMatch(orig_path, first_wildcard_index, out parts);
                if (!String.IsNullOrEmpty(basepath))
                    this.CollectDirectoryStatsRecursive(basepath, parts, 0, disable_wow64, exclude);
            }

            // case where the path does not have a wildcard
            else
            {
                this.CollectDirectoryTreeStats(orig_path, disable_wow64, exclude);
            }
        }

        /// <summary>
        /// Same segment walk as CollectDirectoriesInfoRecursive: literal segments are folded, "**"
        /// tries zero and then every depth, and other segments act as search patterns. Here the
        /// terminal step writes statistics instead of directory rows.
        /// </summary>
        private void CollectDirectoryStatsRecursive(string basepath, string[] parts,
            int start_at, bool disable_wow64, List<string> exclude_directories)
        {
            // consolidate initial directories with no wildcards as quickly as possible
            if (start_at > parts.Length)
                return;
            while ((start_at < parts.Length) &&
                   (parts[start_at].IndexOfAny(_Wildcards) < 0))
            {
                basepath = UnixPath.Combine(basepath, parts[start_at]);
                start_at++;
            }

            if (start_at == parts.Length)
            {
                // rest of wildcard expression matches only one entry (case: c:\windows)
                this.CollectDirectoryTreeStats(basepath, disable_wow64,
                            exclude_directories);
                CheckForCancel();
                return;
            }

            // check to see if add all subdirs ok or is a directory specified
            if (parts[start_at] == "**")
            {
                // Zero directories are matched first at the same base; each non-excluded
                // subdirectory is then revisited with "**" still at start_at.
                CollectDirectoryStatsRecursive(basepath, parts, start_at + 1, disable_wow64, exclude_directories);
                foreach (string path in Directory.GetDirectories(basepath))
                {
                    if (!IsExcluded(path, exclude_directories))
                        CollectDirectoryStatsRecursive(path, parts, start_at, disable_wow64, exclude_directories);
                }
                return;
            }
            // A non-"**" segment is the search pattern that subdirectories of the base path are
            // matched against.
            foreach (string path in Directory.GetDirectories(basepath, parts[start_at]))
            {
                if (!IsExcluded(path, exclude_directories))
                    CollectDirectoryStatsRecursive(path, parts, start_at + 1,
                        disable_wow64, exclude_directories);
            }
        }

        // reference implementation using recursion
        private void CollectDirectoryTreeStats(string orig_path, bool disable_wow64, List<string> exclude)
        {
            // always perform the canonical path conversion as some paths are not canonical
            string path = UnixPath.GetCanonicalPath(orig_path);

            // The same FsDirectoryStats object is written twice for the directory. First it is
            // written with Recursive=false, holding only the directory's own entries. Then it is
            // flagged Recursive=true, the subtree's counts are added on top, and it is written
            // again, so the recursive row includes the top level. The exclude list is not applied
            // to this subtree.
            long uid = this.CollectCanonicalDirectoryInfo(path);
            FsDirectoryStats stats = new FsDirectoryStats();
            stats.DirectoryUID = uid;

            // Recursive == false
            stats.Recursive = false;
            List<string> child_dirs = this.AddDirStats(orig_path, disable_wow64, stats);
            stats.Write(_db);

            // Recursive == true
            stats.Recursive = true;
            this.AddRecursiveDirStats(child_dirs, disable_wow64, stats);
            stats.Write(_db);
        }

        /// <summary>
        /// Recurses toward "/" until it reaches an ancestor that already has a row. e.g. with
        /// nothing stored, "/usr/lib" collects "/usr", which collects "/" with parent 0. The rows
        /// are then stored in the order "/", "/usr", "/usr/lib", each pointing to its parent's uid.
        /// The path must already be canonical, since it is both hashed and compared as given.
        /// </summary>
        private long CollectCanonicalDirectoryInfo(string canonical_path)
        {
            long uid = SdGuid.Id(canonical_path);
            if (!LookupDirectoryUID(ref uid, canonical_path))
            {
                string parent_path = String.Empty;
                parent_path = UnixPath.GetDirectoryName(canonical_path);
                long parent_uid = 0;
                if (canonical_path != "/")
                {
                    parent_uid= CollectCanonicalDirectoryInfo(parent_path);
                }

                if (!StoreDirectoryInfo(uid, parent_uid, canonical_path))
                    return 0;
                return uid;
            }
            return uid;
        }

        /// <summary>
        /// Adds to the counters with += so repeated calls sum into one stats object. Sizes count
        /// only regular files, e.g. a 1000-byte file with 8 blocks allocated adds 1000 to
        /// TotalFileSize and 4096 to TotalSizeOnDisk. Wildcards in the path throw
        /// ArgumentException. The returned list is the immediate subdirectories for the caller to
        /// descend into.
        /// </summary>
        private List<string> AddDirStats(string path, bool disable_wow64, FsDirectoryStats stats)
        {
            List<string> dirs = new List<string>();

            // sanity check for wildcards (not supposed to have any here)
            if (path.Contains("*") || path.Contains("?"))
                throw new ArgumentException("Wildcards appear too early in expression", "wildcard_expr");



            // track the directories in the specified path only
            dirs = new List<string>(Directory.GetDirectories(path, "*"));
            dirs.RemoveAll(s => s == "." || s == "..");
            stats.SubdirCount += dirs.Count;
            stats.FileCount += Directory.GetFiles(path, "*").Length;
            UnixDirectoryInfo dirinfo = new UnixDirectoryInfo(path);
            foreach (UnixFileSystemInfo fileinfo in dirinfo.GetFileSystemEntries())
            {
                if (fileinfo.IsRegularFile)
                {
                    stats.LargestFileSize = Math.Max(fileinfo.Length, stats.LargestFileSize);
                    stats.TotalFileSize += fileinfo.Length;
                    // the blocks allocated, in 512-byte units (stat's st_blocks)
                    stats.TotalSizeOnDisk += fileinfo.BlocksAllocated * 512;
                }
            }
            return dirs;
        }

        /// <summary>
        /// Depth-first: each directory's own subdirectory list is fed straight back in, so every
        /// directory below the starting list is counted once into the shared stats.
        /// </summary>
        private void AddRecursiveDirStats(List<string> dirs, bool disable_wow64, FsDirectoryStats stats,
            int level = 0)
        {
            foreach (string path in dirs)
            {
                AddRecursiveDirStats(AddDirStats(path, disable_wow64, stats), disable_wow64, stats,
                        level + 1);
            }
        }

        private List<string> GetSubdirectoryList(string directory, bool disable_wow64)
        {
            return GetSubdirectoryList(directory, "*", disable_wow64);
        }

        /// <summary>
        /// Lists only immediate subdirectories of the canonicalized directory that match
        /// wildcard_name, as full paths.
        /// </summary>
        private List<string> GetSubdirectoryList(string directory, string wildcard_name, bool disable_wow64)
        {
            // Note: SearchOption.TopLevelOnly is the default so omitted
            string[] dir_list = Directory.GetDirectories(UnixPath.GetCanonicalPath(directory), wildcard_name);
            List<string> dirs = new List<string>();
            foreach (string name in dir_list)
            {
                dirs.Add(name);
            }
            return dirs;
        }
        #endregion

        #region Dead functions

        /// <summary>
        /// Builds a collector through SdFactory in TestMode and forwards, so the result depends on
        /// the type the factory returns.
        /// </summary>
        public static void GetNativePathsFromViews(Db db, string path,
            out string native_path_for_wow64, out string native_path)
        {
            IFileInfoCollector collector =
                SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.TestMode, db);
            collector.GetNativePathsFromViews(path, out native_path_for_wow64, out native_path);
        }
        #endregion

        #region File functions

        /// <summary>
        /// Reads the content of a given file.
        /// </summary>
        /// <param name="native_path">The path of the file</param>
        /// <param name="size_limit">Maximum amount of the file to read in from File</param>
        /// <param name="action_if_exceeded">What to do if the file is not completely read in due to size limit</param>
        /// <param name="part">The part of the file that was read in. This will identify if and how much of the file was read in due to one of the ReadWhole___ parameters.</param>
        /// <returns>The raw data of the file in the content member, 
        /// and a property indicating how much of file was read in (if full file could not be read into memory.</returns>
        private byte[] ReadFileContents(string native_path, uint size_limit, SizeExceededAction action_if_exceeded, out ContentPart part)
        {
            part = ContentPart.None;

            UnixFileInfo fileinfo = new UnixFileInfo(UnixPath.GetCanonicalPath(native_path));

            // Linux specific folder whose contents are dynamically generated when read 
            // (thus reading and getting file size messes things up)
            if (!native_path.StartsWith("/proc/"))
            {
                //Determine file length and desired portion
                long flength = fileinfo.Length;
                // Example: with size_limit 100 and a 250-byte file, part becomes StoreHead and the
                // first 100 bytes are read. With StoreHeadTail, the stream is moved 100 bytes
                // before the end and those last 100 bytes are read. A limit equal to or above the
                // length reads the whole file as EntireFile, and an empty file gives a zero-length
                // array.
                long read_this_many = size_limit;
                if ((ulong)read_this_many >= (ulong)flength)
                {
                    part = ContentPart.EntireFile;
                    read_this_many = flength;
                }
                else
                {
                    part = (action_if_exceeded == SizeExceededAction.StoreHeadTail)
                        ? ContentPart.StoreHeadTail :
                        ContentPart.StoreHead;
                }

                // b. Read requested portion of file
                byte[] content = null;
                bool extract_tail = (action_if_exceeded == SizeExceededAction.StoreHeadTail) &&
                                    ((ulong)read_this_many < (ulong)flength);
                FileStream fs;
                fs = File.OpenRead(native_path);
                content = new byte[(int)read_this_many];
                if (fs.CanSeek)    // Can't use Length with stdin or pipes
                {
                    if (extract_tail)
                        fs.Seek(-read_this_many, SeekOrigin.End);     // Seek to offset from end
                }

                fs.Read(content, 0, (int)read_this_many);
                return content;
            }
            else
            {
                // Determine file length and desired portion
                byte[] buffer = new byte[1024];
                // For /proc files, size_limit and action are ignored and part stays None. The file
                // is read in 1024-byte chunks until Read returns 0 and all bytes read are
                // returned.
                using (MemoryStream writeStream = new MemoryStream())
                {
                    using (FileStream reader = File.OpenRead(native_path))
                    {
                        int offset = 0;
                        int returned_size = 0;
                        // Each read fills the buffer from its start; offset counts the bytes read.
                        while ((returned_size = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            writeStream.Write(buffer, 0, returned_size);
                            offset += returned_size;
                        }
                    }

                    return writeStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns null for an empty NativePath. Otherwise it returns a read-only stream that the
        /// caller must close.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        private FileStream OpenFileForReading(IFileInfo info)
        {
            if (!String.IsNullOrEmpty(info.NativePath))
                return new FileStream(info.NativePath, FileMode.Open, FileAccess.Read);

            return null;
        }

        /// <summary>
        /// The path is canonicalized before opening. An ArgumentException, which includes an
        /// unsupported hash type, is rethrown. Any other failure, such as a missing or unreadable
        /// file, yields null.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        private byte[] ComputeFileHash(string path, HashType hash_type, bool disable_wow64)
        {
            try
            {
                string path_to_open = UnixPath.GetCanonicalPath(path);

                UnixFileInfo fileinfo = new UnixFileInfo(path_to_open);
                if (!fileinfo.Exists && (int)fileinfo.FileAccessPermissions != 0x1ff)
                    return null;

                FileStream fs = new FileStream(path_to_open, FileMode.Open, FileAccess.Read);

                HashAlgorithm hasher;
                switch (hash_type)
                {
                    case HashType.Md5:
                        hasher = new MD5CryptoServiceProvider();
                        break;
                    case HashType.Sha1:
                        hasher = new SHA1CryptoServiceProvider();
                        break;
                    case HashType.Sha256:
                        hasher = new SHA256Managed();
                        break;
                    default:
                        throw new ArgumentException("Invalid hash algorithm", "hash_type");
                }

                byte[] ret = hasher.ComputeHash(fs);
                fs.Close();

                return ret;
            }
            catch (ArgumentException e)
            {
                throw e;
            }
            catch (Exception)
            {
                return null;
            }
        }



        /// <summary>
        /// Given a native path, computes the md5 and sha256 hash of the file. 
        /// </summary>
        /// <param name="native_path"></param>
        /// <param name="md5"></param>
        /// <param name="sha256"></param>
        public static void ComputeFileHashes(string native_path, out string md5, out string sha256)
        {
            byte[] md5_bytes;
            byte[] sha256_bytes;
            ComputeFileHashes(native_path, out md5_bytes, out sha256_bytes, false);
            md5 = null;
            if (md5_bytes != null)
                md5 = BitConverter.ToString(md5_bytes).Replace("-", "");
            sha256 = null;
            if (sha256_bytes != null)
                sha256 = BitConverter.ToString(sha256_bytes).Replace("-", "");
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        private static void ComputeFileHashes(string path, out byte[] md5, out byte[] sha256, bool disable_wow64)
        {
            string path_to_open = UnixPath.GetCanonicalPath(path);
            FileStream fs;
            fs = new FileStream(path_to_open, FileMode.Open, FileAccess.Read);

            
            HashAlgorithm hasher = new MD5CryptoServiceProvider();
            HashAlgorithm sha256_hasher = new SHA256Managed();
            byte[] buffer = new byte[1048576];
            int count = 0;
            count = fs.Read(buffer, 0, buffer.Length);
            while (count > 0)
            {
                hasher.TransformBlock(buffer, 0, count, null, 0);
                sha256_hasher.TransformBlock(buffer, 0, count, null, 0);
                count = fs.Read(buffer, 0, buffer.Length);
            }
            hasher.TransformFinalBlock(buffer, 0, 0);
            sha256_hasher.TransformFinalBlock(buffer, 0, 0);
            fs.Close();
            md5 = hasher.Hash;
            sha256 = sha256_hasher.Hash;
        }

        private bool IsFileCollectable(string path)
        {
            // Only collect executable files
            if (CollectOnlyExecutables)
            {
                UnixFileInfo fileinfo = new UnixFileInfo(path);
                if (fileinfo.FileAccessPermissions == FileAccessPermissions.UserExecute
                    || fileinfo.FileAccessPermissions == FileAccessPermissions.GroupExecute
                    || fileinfo.FileAccessPermissions == FileAccessPermissions.OtherExecute)
                    return true;
            }
            
            return true;
        }
        #endregion

        /// <summary>
        /// Reports every path as NonExecutableFile without looking at the file.
        /// </summary>
        public static ExecutableFileType GetExecutableFileType(string path, bool native = false)
        {
            return ExecutableFileType.NonExecutableFile;
        }

        #region Private helper functions

        /// <summary>
        /// The extension is lower-cased before the lookup, e.g. "Setup.EXE" gives ".exe" and so
        /// PeFile. "Makefile" has no extension and gives NonExecutableFile.
        /// </summary>
        private static ExecutableFileType IsPeExt(string path)
        {
            string ext = System.IO.Path.GetExtension(path).ToLower();
            if (string.IsNullOrEmpty(ext))
            {
                return ExecutableFileType.NonExecutableFile;
            }
            else if (_ExtList.Contains(ext))
            {
                return ExecutableFileType.PeFile;
            }
            return ExecutableFileType.NonExecutableFile;
        }

        /// <summary>
        /// Compares element by element over a's length; the only caller passes two arrays of the
        /// same length.
        /// </summary>
        private bool DataEquals(byte[] a, byte[] b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// A null initial_data gives a null filter. The delegate reads initial_data.Length bytes
        /// from the stream's current position and accepts the file only when that many bytes come
        /// back and all of them match. A short read or an exception rejects it.
        /// </summary>
        private FileExaminerFn CreateInitialDataExaminer(byte[] initial_data)
        {
            if (initial_data == null) return null;
            return delegate(IFileInfo info, FileStream contents_stream)
            {
                try
                {
                    byte[] data = new byte[initial_data.Length];
                    int read = contents_stream.Read(data, 0, data.Length);
                    if (read == data.Length)
                    {
                        return DataEquals(data, initial_data);
                    }
                }
                catch { }
                return false;
            };
        }

        /// <summary>
        /// Checks to see if the given file meet the filter criteria.
        /// </summary>
        /// <param name="info">The object representing the file.</param>
        /// <param name="filter">Callback function that asserts the filter criteria.</param>
        /// <returns>Always true; every file is accepted.</returns>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        private bool FileIsAccepted(IFileInfo info, FileExaminerFn filter)
        {
            return true;
        }

        private string BuildPathInZip(string requested_dir, string original_file_path)
        {
            // When the user supplies us a directory in the archive, use it plus the filename.
            if (!String.IsNullOrEmpty(requested_dir))
            {
                return requested_dir + UnixPath.DirectorySeparatorChar + UnixPath.GetFileName(original_file_path);
            }

            // otherwise use a sufficiently unique path
            string directory = System.IO.Path.GetDirectoryName(UnixPath.GetCanonicalPath(original_file_path));
            directory = directory.Replace(':', '_');

            directory = directory.Replace('/', '_');

            // here we need files with the same name to get a single folder...
            // because this is a 7z...
            return string.Format("Files/{0}/{1}", directory,
                System.IO.Path.GetFileName(original_file_path));
        }

        /// <summary>
        /// Stored EntireFile: a larger new read replaces it, a smaller one is ignored, and an equal
        /// one is NoChange only if the new read is also EntireFile. A head-only or head-tail blob
        /// meeting the other kind is upgraded when total_size &lt; (old + 3*new)/2 and is otherwise
        /// Merge. e.g. old 100, new 100: (100+300)/2 = 200, so a total of 180 gives Upgrade and 250
        /// gives Merge. Any other stored part gives Replace.
        /// </summary>
        private ContentPartComparison CompareContentParts(IFileInfo old_info, 
            ContentPart new_part, uint new_size, ulong total_size)
        {
            ulong old_size = (ulong)Blob.GetBlobSize(_db, old_info.ContentsID);
            switch (old_info.ContentsPart)
            {
                case ContentPart.EntireFile:
                    if (old_size < new_size)
                        return ContentPartComparison.Replace;
                    else if (old_size > new_size)
                        return ContentPartComparison.DoNothing;
                    else if (new_part == ContentPart.EntireFile)
                        return ContentPartComparison.NoChange;
                    else
                        return ContentPartComparison.DoNothing;

                case ContentPart.StoreHead:
                    if (new_part == ContentPart.StoreHeadTail)
                    {
                        if (total_size < (old_size + new_size * 3) / 2)
                            return ContentPartComparison.Upgrade;
                        else
                            return ContentPartComparison.Merge;
                    }
                    else if (old_size < new_size)
                        return ContentPartComparison.Replace;
                    else if (old_size > new_size)
                        return ContentPartComparison.DoNothing;
                    else
                        return ContentPartComparison.NoChange;

                case ContentPart.StoreHeadTail:
                    if (new_part == ContentPart.StoreHead)
                    {
                        if (total_size < (old_size + new_size * 3) / 2)
                            return ContentPartComparison.Upgrade;
                        else
                            return ContentPartComparison.Merge;
                    }
                    else if (old_size < new_size)
                        return ContentPartComparison.Replace;
                    else if (old_size > new_size)
                        return ContentPartComparison.DoNothing;
                    else
                        return ContentPartComparison.NoChange;
            }
            return ContentPartComparison.Replace;
        }

        /// <summary>
        /// This function is the equivalent of regularly calling Thread.Sleep(0) in a multithreaded app.
        /// It does nothing of use other than to allow things such as abort messages to be processed.
        /// </summary>
        private void CheckForCancel()
        {
            // The recursive walkers call this after each terminal match, so the exception unwinds
            // the whole walk back to the public caller.
            if (this.ScriptCmd != null && this.ScriptCmd.IsCanceled)
                throw new OperationCanceledException();
        }
        #endregion

        internal void ShowStats()
        {
            string msg = "Statistics:\n";
            msg += $"  Lookup file by UID: {_count_lookup_file_uid_hit} of {_count_lookup_file_uid}\n";
            msg += $"  Lookup directory by UID: {_count_lookup_directory_uid_hit} of {_count_lookup_directory_uid} (Cache: {_count_lookup_directory_uid_cache_hit} hits, {_count_lookup_directory_uid_cache_miss} misses)\n";
            msg += $"  Get canonical directory: {_count_get_canonical_directory_path_hit} of {_count_get_canonical_directory_path} ({_count_get_canonical_directory_path_cache_hit} cached)\n";
        }

        /// <summary>
        /// Nothing to release: each archive, file stream and query is created inside the call that
        /// uses it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
