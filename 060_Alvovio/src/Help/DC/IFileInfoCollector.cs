using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// The old NGS file info collector class
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
    public interface IFileInfoCollector : System.IDisposable
    {
        /// <summary>
        /// Collector that records file and directory facts in the report database and copies files
        /// into the report archive; dispose it when done.
        /// </summary>
        bool AllowMultipleArchivePaths { get; set; }
        /// <summary>
        /// Write-only options, so they must be set before collecting starts and cannot be read
        /// back.
        /// </summary>
        bool CollectOnlyExecutables { set; }

        /// <summary>
        /// Display a progress bar for these collections?
        /// </summary>
        bool DisplayProgress { set; }

        /// <summary>
        /// The controller to the ui, can specify separate progress bars for collecting directory
        /// tree stats and for collection the whole files.
        /// </summary>
        ProgressController ProgressController { set; }

        /// <summary>
        /// Worker whose cancellation and progress a long collection can use.
        /// </summary>
        BackgroundWorker BackgroundWorker { get; set; }

        /// <summary>
        /// When set, IsCanceled on this command can be used to stop a collection part way.
        /// </summary>
        Alvovio.Help.ScriptEngine.IScriptCmd ScriptCmd { get; set; }

        /// <summary>
        /// Collect a single file's info
        /// </summary>
        /// <param name="file_path">The path of the file</param>
        /// <param name="view">What view, Normal or Wow64.</param>
        /// <returns>Its File.UID</returns>
        long CollectFileInfo(string file_path, SystemView view);

        /// <summary>
        /// Calculate hashes for the given file.
        /// </summary>
        /// <param name="path">Path to file to get hashes for.</param>
        /// <param name="hash_type">Which hash(es) as FileHashTypeEnum.</param>
        /// <param name="view"></param>
        /// <returns>File.uid</returns>
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode=true)]
        long CollectFileHash (string path, HashType hash_type, SystemView view);

        /// <summary>
        /// Compute hashes for Pfe File object.
        /// </summary>
        /// <param name="file">The File in the NGS file object</param>
        /// <param name="hash_type">The type of hash (MD5, SHA256, or MD5+SHA256)</param>
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode=true)]  
        void CollectFileHash (IFileInfo file, HashType hash_type);

        /// <summary>
        /// Check the signature of a file.
        /// </summary>
        SigStatusType CollectFileValidSig (IFileInfo file);

        /// <summary>
        /// By default the hash is taken even when the signature is valid and the result is written
        /// to the database; pass false to skip either.
        /// </summary>
        void CollectSigAndHash (IFileInfo file, bool hash_if_sig_valid = true, bool write_to_db = true);

        /// <summary>
        /// Changes the hashes and signature state of a file row that already exists, by uid.
        /// </summary>
        void UpdateCollectFile (long uid, string md5, string sha256, SigStatusType sigStatus);

        /// <summary>
        /// Collect a file's unix permissions
        /// </summary>
        /// <param name="file_path">path of the file</param>
        /// <param name="view">What view, Normal or Wow64.</param>
        /// <returns>Its File.UID</returns>
        long CollectFilePermissions(string file_path, SystemView view);

        /// <summary>
        /// Collect up to size_limit bytes of a file.
        /// </summary>
        /// <param name="file_path">Path of the file we are collecting contents for</param>
        /// <param name="format">Format of the file in the database</param>
        /// <param name="size_limit">Max number of bytes to collect.</param>
        /// <param name="action_if_exceeded"></param>
        /// <returns>uid for the file object</returns>
        long CollectFileContents (string file_path, SystemView view, FormatType format = FormatType.Binary, uint size_limit = int.MaxValue, SizeExceededAction action_if_exceeded = SizeExceededAction.Head);

        /// <summary>
        /// Collect up to size_limit bytes of a file.
        /// </summary>
        /// <param name="file_uid">File ID of the file we are collecting contents for</param>
        /// <param name="format">Format of the file in the database</param>
        /// <param name="size_limit">Max number of bytes to collect.</param>
        /// <param name="action_if_exceeded"></param>
        /// <returns></returns>
        bool CollectFileContents (long file_uid, FormatType format = FormatType.Binary, uint size_limit = int.MaxValue, SizeExceededAction action_if_exceeded = SizeExceededAction.Head);

		/// <summary>
		/// 1) If table File does not have entry for this file, created new entry and sets Entry uid.
		/// 2) Copy this file into the report.  The file corresponds to file_path in the current local file system or wow64 view
		/// (depending on what is passed in the view parameter).
		/// Note: This is an NGS-private method used to support PFE-style directory collection.
		/// </summary>
        /// <param name="uid"></param>
		/// <param name="file_path"></param>
        /// <param name="view">Local or Wow64</param>
        /// <param name="initial_data">Bytes read out from the file (sdtrace)</param>
		/// <returns>CollectionResultEnum if the file was successfully collected</returns>
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode=true)]
        CollectionResult CollectWholeFile (out long uid, string file_path, SystemView view, byte [] initial_data);

		/// <summary>
		/// 1) If table File does not have entry for this file, created new entry and sets Entry uid.
		/// 2) Copy this file into the report.  The file corresponds to file_path in the current local file system or wow64 view
		/// (depending on what is passed in the view parameter).
		///Note: This is an NGS-private method used to support PFE-style directory collection.
		/// </summary>
        /// <param name="uid"></param>
		/// <param name="file_path"></param>
        /// <param name="view">Local or Wow64</param>
        /// <param name="directory_in_archive">The path of the directory containing the file that will appear in the archive</param>
        /// <param name="initial_data">Bytes read out from the file (sdtrace)</param>
		/// <returns>CollectionResultEnum if the file was successfully collected</returns>
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode=true)]
        CollectionResult CollectWholeFile (out long uid, string file_path, SystemView view, string directory_in_archive, byte [] initial_data);

        /// <summary>
        /// The filter is called with the file's info and stream, and only a true result lets the
        /// copy go ahead.
        /// </summary>
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode=true)]
        CollectionResult CollectWholeFile (out long uid, string file_path, SystemView view, FileExaminerFn filter);
        /// <summary>
        /// 1) If table File does not have entry for this file, created new entry, and sets Entry uid.
        /// 2) Copy this file into the report.  The file corresponds to file_path in the current local file system or wow64 view
        /// (depending on what is passed in the view parameter).
        /// </summary>
        /// <param name="uid"></param>
		///<param name="file_path"></param>
		/// <param name="view">Local or Wow64</param>
		/// <param name="directory_in_archive">The path of the directory containing the file that will appear in the archive (file path
        /// will be directory_in_archive\[filename]).  If null, will always use the file name.  If not null, the directory is placed
        /// under the OS/File system (i.e. local/PD or WoW64/PD)</param>
		/// <returns>CollectionResultEnum if the file was successfully collected</returns>
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode=true)]
        CollectionResult CollectWholeFile (out long uid, string file_path, SystemView view, string directory_in_archive = null, FileExaminerFn filter = null);

		/// <summary>
		/// Copy this file into the report.  Version used when uid is already known (usually assigned by a prior call made in
		/// preview mode).
		/// </summary>
        /// <param name="uid"></param>
		/// <param name="initial_data">Bytes collected by before final collection request - we already have these collected.  This
        /// is read from the head of the file (see BlobProcessor.ThreadProc()). Must be null if head is not being collected.</param>
		/// <returns>CollectionResultEnum if the file was successfully collected</returns>        
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode=true)]
        CollectionResult CollectWholeFile (long uid, byte [] initial_data);

		/// <summary>
		/// Copy this file into the report.  Version used when uid is already known (usually assigned by a prior call made in
		/// preview mode).
		/// </summary>
        /// <param name="uid"></param>
        /// <param name="directory_in_archive"></param>
		/// <param name="initial_data">Bytes collected by before final collection request - we already have these collected.  This
		/// is read from the head of the file (see BlobProcessor.ThreadProc()). Must be null if head is not being collected.</param>
		/// <returns>CollectionResultEnum if the file was successfully collected</returns>
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode=true)]
        CollectionResult CollectWholeFile (long uid, string directory_in_archive, byte [] initial_data);

        /// <summary>
        /// Works on a uid assigned earlier, so the File row must already exist.
        /// </summary>
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode=true)]
        CollectionResult CollectWholeFile (long uid, FileExaminerFn filter = null);

        /// <summary>
        /// Same as above, but the file is placed under directory_in_archive in the report.
        /// </summary>
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode=true)]
        CollectionResult CollectWholeFile (long uid, string directory_in_archive, FileExaminerFn filter);
        /// <summary>
        /// Takes uid to path pairs; fn receives the position and range while it runs.
        /// </summary>
        [SecurityPermission (SecurityAction.LinkDemand, UnmanagedCode = true)]
        int CollectWholeFiles (Dictionary<long, string> files, ProgressCallbackFn fn = null);

        /// <summary>
        /// Adds all the files in a directory to the database and copies the directory
        /// into the report.
        /// </summary>
        /// <param name="directory_path"></param>
        /// <param name="view">Local or Wow64</param>
        /// <param name="out_uids">Out param for the file UIDs</param>
        /// <returns>UID of the root directory</returns>
        long CollectAllFilesInDirectory (string directory_path, SystemView view, List<long> out_uids = null);

        /// <summary>
        /// Adds all the files in a directory and its subdirs to the database and copies the entire directory
        /// into the report.
        /// </summary>
        /// <param name="directory_path"></param>
        /// <param name="view">Local or Wow64</param>
        /// <param name="out_uids">Out param for the file UIDs</param>
        /// <returns>UID of the root directory</returns>
        long CollectDirectoryTree (string directory_path, SystemView view, List<long> out_uids = null);

        /// <summary>
        /// Adds the directory and all of its contents (not files or subdirectories) to the database without collecting
        /// files.  File stats (version, date info, attributes) are collected if specified,
        /// file hashes are not.  The loaded UID is set for the directory after the method completes.
        /// </summary>
        /// <param name="wildcard_expr">Optional wild card expression used to limit the set of directories retrieved.
        /// If none specified, retrieves all directories (except for symbolic links or directories hidden by symbolic links).</param>
        /// <param name="view">Local or Wow64</param>
        /// <param name="exclude_subdirs">Exclude list of subdirectories which will not have their information collected as a result of recursion.</param>
        /// <param name="collect">Should the directory, its contents and all parent directories be collected</param>
        /// <param name="collect_file_info">Collect file_info? was set to "don't care" in NGS</param>
        /// <param name="root_uids">Specify all roots in one call if collecting stats, specify a subdirectory list (NULL is subdirs are not included in stats) </param>
        /// <returns></returns>
        List<long> CollectDirectoriesInfo (string wildcard_expr, SystemView view, List<string> exclude_subdirs, CollectType collect, bool collect_file_info, List<long> root_uids);

        /// <summary>
        /// Adds the files satisfying the wildcard/regular expression to the database but does not copy them to the
        /// report.  File hash and file stats are collected.  The loaded UID is set for all such directories after the method completes.
        /// </summary>
        /// <param name="wildcard_expr">Wild card expression used to specify the set of files.</param>
        /// <param name="view">Local or Wow64</param>
        /// <returns>Set of file UIDs for all files in the wild card set.</returns>
        List<long> CollectFilesInfo (string wildcard_expr, SystemView view);

        /// <summary>
        /// Adds the files satisfying the wildcard/regular expression to the database but does not copy them to the
        /// report.  File hash and file stats are collected.  The loaded UID is set for all such directories after the method completes.
        /// </summary>
        /// <param name="wildcard_expr">Wild card expression used to specify the set of files.</param>
        /// <param name="view">Local or Wow64</param>
        List<long> CollectFilesInfo(string wildcard_expr, SystemView view, List<string> exclude_directories, Dictionary<long,PathMap> outRelativePathMap, string instancename, Set<string> file_extensions);
        
        /// <summary>
        /// Adds the files satisfying the wildcard/regular expression to the database but does not copy them to the
        /// report.  File hash and file stats are collected.  The loaded UID is set for all such directories after the method completes.
        /// </summary>
        /// <param name="directory">The directory where the search is started.</param>
        /// <param name="wildcard_expr">Wild card expression used to specify the set of files.</param>
        /// <param name="view">Local or Wow64</param>
        /// <returns>Set of file UIDs for all files in the wild card set.</returns>
        List<long> CollectFilesInfo(string directory, string wildcard_expr, SystemView view);

        /// <summary>
        /// Collects files definite path. Adds the files satisfying the wildcard/regular expression to the database but does not
        /// copy them to the report.  File hash and file stats are collected.  The loaded UID is set for all such directories after the method completes.
        /// </summary>
        /// <param name="directory">The directory where the search is started.</param>
        /// <param name="wildcard_expr">Wild card expression used to specify the set of files.</param>
        /// <param name="exclude_subdir"></param>
        /// <param name="view">Local or Wow64</param>
        /// <returns>Set of file UIDs for all files in the wild card set.</returns>
        List<long> CollectFilesInfo(string directory, string wildcard_expr, string exclude_subdir, SystemView view);

        /// <summary>
        /// Wrapper for CollectFileInfoFunction, uses in NGS and never pattern:1.
        /// </summary>
        /// <param name="path">Path of the file</param>
        long CollectFileInfo (string path, out long uid_wow64);
        /// <summary>
        /// Used in pattern:1, returns UID in FileInfoCollector object
        /// </summary>
        /// <param name="path"></param>
        void CollectFileInfo (string path);

        /// <summary>
        /// Uses the form that stores the UID in the collector instead of returning it.
        /// </summary>
        void CollectFilesInfo (string wildcard_expr);

        /// <summary>
        /// Collects all files in the database but does not copy them to the report.
        /// File hash and file stats are collected.  UID is not returned - caller
        /// must query directory to find out the returned file UID.
        /// Sets directory loaded UID in the collector.
        /// </summary>
        /// <param name="path"></param>
        void CollectAllFilesInDirectory (string path);
        
        /// <summary>
        /// Collects all files and subdirectories, recursively, from the given directory.
        /// File hash and file stats are collected.
        /// Sets directory loaded UID in the collector.
        /// </summary>
        /// <param name="path"></param>
        void CollectDirectoryTree (string path);

        /// <summary>
        /// Collects directory stats (start, file count, size, etc), does not collect directory contents.
        /// Sets directory loaded UID in the collector.
        /// </summary>
        /// <param name="directory_path"></param>
        /// <param name="view">Which view (local or WoW64) to use.</param>
        /// <returns>The loaded UID</returns>
        long CollectDirectoryInfo (string directory_path, SystemView view);

        /// <summary>
        /// Collects directory stats (start, file count, size, etc), does not collect directory contents.
        /// Internally calls non-stat collection form of method followed by CollectDirStatsFunction.
        /// </summary>
        /// <param name="directory_path"></param>
        /// <param name="view">Which view (local or WoW64) to use.</param>
        /// <param name="collect">What directories stats to collect (directory only, directory only, etc)</param>
        /// <param name="exclude">List of directory names to exclude in stats computation (ex/ no need to collect stats on 127.0.0.1 folder under \\host dir)</param>
        void CollectDirectoryStats(string directory_path, SystemView view, CollectType collect, List<string> exclude);

        /// <summary>
        /// Wrapper for CollectDirectoryInfoFunction, used in NGS and never used in PFE.
        /// </summary>
        /// <param name="path"></param>
        long CollectDirectoryInfo (string path, out long uid_wow64);

        /// <summary>
        /// Used in pattern:1
        /// </summary>
        /// <param name="path"></param>
        void CollectDirectoryInfo (string path);
        /// <summary>
        /// Collect Unix permissions for a directory
        /// </summary>
        /// <param name="dir_path"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        long CollectDirectoryPermissions(string dir_path, SystemView view);

        /// <summary>
        /// If a path doesn't start with @\\ then a @\\Local or @\\WoW64 will be prepended to the path for Local
        /// or WoW64 views by this implementation of SdBlob.ICollector.  For example, @\c:\foo would become
        /// @\Local\c:\foo.  This method converts paths with @\\Local or @\\WoW64 in them to native paths (without
        /// the \\Local or \\WoW64.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="native_path_for_wow64"></param>
        /// <param name="native_path"></param>
        void GetNativePathsFromViews (string path, out string native_path_for_wow64, out string native_path);
    }
}
