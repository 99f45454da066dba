using Alvovio.Diag.Framework;
using System.Collections.Generic;
using System;
using System.IO;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework.Win;
using System.ComponentModel;

namespace Alvovio.Diag.Os
{
	/// <summary>
	/// This class deals with file names that may or may not be in canonical format. This involves
	/// a certain amount of parsing and path manipulation without actually fetching file or directory info.
	/// It is not intended to provide any functionality that deals with access to the file system -
	/// actual file system queries are handled by the WinApi FileSystem class.
	/// This class does provide some tolerance for non-standard paths that are commonly returned by
	/// interop functions such as GetFinalPathnameByHandle.
	/// </summary>
	public class LongPath
	{
		//#############################################################################################################
		#region _wow64 private declarations
		//#############################################################################################################

		// Saved value of the %windir% environment variable, as returned by GetCanonicalPath
		private static string _windir = null;

		// Path to the logical (pre Wow64 redirection) %windir%\system32, as returned by GetCanonicalPath
		private static string _system32 = null;

		// Path to the native (post Wow64 redirection) %windir%\syswow64, as returned by GetCanonicalPath
		private static string _syswow64 = null;

		// Whether sysnative paths are resolved by ResolveSysnative
		private static bool _sysnative_valid = false;

		// synchronization object
		private static object _lock = new object();

		#endregion

		//#############################################################################################################
		#region perf private declarations
		//#############################################################################################################

		// Count usage of public functions
		internal static class __count
		{
			public static long GetPrefix = 0;
			public static long GetVolume = 0;
			public static long GetDirectory = 0;
			public static long GetDirectory_NoPrefix = 0;
			public static long GetFilename = 0;
			public static long GetFileTitle = 0;
			public static long GetFileExtension = 0;
			public static long GetPathParts = 0;
			public static long NormalizeSeparators = 0;
			public static long IsRoot = 0;
			public static long IsRootOrShare = 0;
			public static long Prefix = 0;
			public static long TrimPrefix = 0;
			public static long HasPrefix = 0;
			public static long HasVolume = 0;
			public static long Wow64Redirect = 0;
			public static long Wow64RedirectCandidate = 0;
			public static long ReverseWow64Redirect = 0;
			public static long ReverseWow64RedirectCandidate = 0;
			public static long ResolveSysnative = 0;
			public static long GetCanonicalPath_1 = 0;
			public static long GetCanonicalPath_2 = 0;
			public static long GetCanonicalPath_3 = 0;
			public static long GetCanonicalPath_4 = 0;
			public static long GetFileInfo = 0;
			public static long GetDirectoryInfo = 0;
			public static long GetShortFilename = 0;
			public static long IsInSystem32 = 0;
			public static long IsInSysWow64 = 0;
			public static long IsDirectChildOfSysWow64 = 0;
			public static long GetSystem32Path = 0;
			public static long ReadFileContents = 0;

			// counts usage of private (helper) functions
			public static long _GetVolume = 0;
			public static long _GetDirectory = 0;
			public static long _HasVolume = 0;
			public static long _NormalizeSeparators = 0;
			public static long _IsUncRooted = 0;
			public static long _IsUncRoot = 0;
			public static long _IsUncShare = 0;
			public static long _GetPathParts = 0;
			public static long _IsVolumeRooted = 0;
			public static long _IsVolumeRoot = 0;
			public static long _TrimPrefix = 0;
			public static long _GetFileInfo = 0;
			public static long _Canonicalize = 0;
			public static long _InitWindir = 0;
			public static long _InitWow64RedirectTable = 0;
			public static long _AddWow64Redirect = 0;

			/// <summary>
			/// Show counts of all public and private functions.
			/// </summary>
			public static void ShowStats()
			{
				string txt = "LongPath performance (public methods):";
				txt += "\n GetPrefix: " + LongPath.__count.GetPrefix;
				txt += "\n GetVolume: " + LongPath.__count.GetVolume;
				txt += "\n GetDirectory: " + LongPath.__count.GetDirectory;
				txt += "\n GetDirectory_NoPrefix: " + LongPath.__count.GetDirectory_NoPrefix;
				txt += "\n GetFilename: " + LongPath.__count.GetFilename;
				txt += "\n GetFileTitle: " + LongPath.__count.GetFileTitle;
				txt += "\n GetFileExtension: " + LongPath.__count.GetFileExtension;
				txt += "\n GetPathParts: " + LongPath.__count.GetPathParts;
				txt += "\n NormalizeSeparators: " + LongPath.__count.NormalizeSeparators;
				txt += "\n IsRoot: " + LongPath.__count.IsRoot;
				txt += "\n IsRootOrShare: " + LongPath.__count.IsRootOrShare;
				txt += "\n Prefix: " + LongPath.__count.Prefix;
				txt += "\n TrimPrefix: " + LongPath.__count.TrimPrefix;
				txt += "\n HasPrefix: " + LongPath.__count.HasPrefix;
				txt += "\n HasVolume: " + LongPath.__count.HasVolume;
				txt += "\n Wow64Redirect: " + LongPath.__count.Wow64Redirect;
				txt += "\n Wow64RedirectCandidate: " + LongPath.__count.Wow64RedirectCandidate;
				txt += "\n ReverseWow64Redirect: " + LongPath.__count.ReverseWow64Redirect;
				txt += "\n ReverseWow64RedirectCandidate: " + LongPath.__count.ReverseWow64RedirectCandidate;
				txt += "\n ResolveSysnative: " + LongPath.__count.ResolveSysnative;
				txt += "\n GetCanonicalPath_1: " + LongPath.__count.GetCanonicalPath_1;
				txt += "\n GetCanonicalPath_2: " + LongPath.__count.GetCanonicalPath_2;
				txt += "\n GetCanonicalPath_3: " + LongPath.__count.GetCanonicalPath_3;
				txt += "\n GetCanonicalPath_4: " + LongPath.__count.GetCanonicalPath_4;
				txt += "\n GetFileInfo: " + LongPath.__count.GetFileInfo;
				txt += "\n GetDirectoryInfo: " + LongPath.__count.GetDirectoryInfo;
				txt += "\n GetShortFilename: " + LongPath.__count.GetShortFilename;
				txt += "\n IsInSystem32: " + LongPath.__count.IsInSystem32;
				txt += "\n IsInSysWow64: " + LongPath.__count.IsInSysWow64;
				txt += "\n IsDirectChildOfSysWow64: " + LongPath.__count.IsDirectChildOfSysWow64;
				txt += "\n GetSystem32Path: " + LongPath.__count.GetSystem32Path;
				txt += "\n ReadFileContents: " + LongPath.__count.ReadFileContents;
				Framework.SdMessageBox.Show(txt);

				txt = "LongPath performance (private methods):";
				txt += "\n _GetVolume: " + LongPath.__count._GetVolume;
				txt += "\n _GetDirectory: " + LongPath.__count._GetDirectory;
				txt += "\n _HasVolume: " + LongPath.__count._HasVolume;
				txt += "\n _NormalizeSeparators: " + LongPath.__count._NormalizeSeparators;
				txt += "\n _IsUncRooted: " + LongPath.__count._IsUncRooted;
				txt += "\n _IsUncRoot: " + LongPath.__count._IsUncRoot;
				txt += "\n _IsUncShare: " + LongPath.__count._IsUncShare;
				txt += "\n _GetPathParts: " + LongPath.__count._GetPathParts;
				txt += "\n _IsVolumeRooted: " + LongPath.__count._IsVolumeRooted;
				txt += "\n _IsVolumeRoot: " + LongPath.__count._IsVolumeRoot;
				txt += "\n _TrimPrefix: " + LongPath.__count._TrimPrefix;
				txt += "\n _GetFileInfo: " + LongPath.__count._GetFileInfo;
				txt += "\n _Canonicalize: " + LongPath.__count._Canonicalize;
				txt += "\n _InitWindir: " + LongPath.__count._InitWindir;
				txt += "\n _InitWow64RedirectTable: " + LongPath.__count._InitWow64RedirectTable;
				txt += "\n _AddWow64Redirect: " + LongPath.__count._AddWow64Redirect;
				Framework.SdMessageBox.Show(txt);
			}
		}

		#endregion

		//#############################################################################################################
		#region public member functions
		//#############################################################################################################

		static List<KeyValuePair<string, string>> _wow64_table = null;

		/// <summary>
		/// Returns the \\?\ or \\?\UNC\ prefix of the path passed in, if it has one followed by more path text
		/// </summary>
		/// <param name="path"> Any path which follows the format of the normal file system </param>
		/// <returns> The \\?\ or \\?\UNC\ tag, as appropriate, or an empty string</returns>
		public static string GetPrefix(string path)
		{
			__count.GetPrefix++;
			if (HasPrefix(path))
			{
				// Order matters: the UNC form is tested before the plain form, since "\\?\UNC\srv"
				// also starts with "\\?\" and would otherwise get the shorter tag.
				if (path.Length >= 8 && path.Substring(4, 4).Equals(@"UNC\", StringComparison.OrdinalIgnoreCase))
				{
					if (path.Length == 8)
					{
						// "\\?\UNC\"
						return "";
					}
					return @"\\?\UNC\";
				}
				if (path.Length == 7 && path.Equals(@"\\?\UNC", StringComparison.OrdinalIgnoreCase))
				{
					// "\\?\UNC"
					return "";
				}
				// A prefix with nothing after it ("\\?\" alone) is not reported, so callers never
				// get a tag for an empty path.
				if (path.Length > 4)
				{
					return @"\\?\";
				}
			}
			return "";
		}


		/// <summary>
		/// Return the volume part of the string, if it is there.
		/// </summary>
		/// <param name="path"> Input Path </param>
		/// <returns> The volume part of the string, or empty string if there is no volume in the string
		/// </returns>
		public static string GetVolume(string path)
		{
			__count.GetVolume++;
			return _GetVolume(TrimPrefix(path));
		}

		/// <summary>
		/// Strips out the file name/File name from any absolute path if a trailing \\ not included.
		/// If trailing \\ is included, it will return fully qualified absolute path of directory.
		/// </summary>
		/// <param name="path"> Absolute path to file </param>
		/// <returns> Absolute path of Directory </returns>
		public static string GetDirectory(string path)
		{
			__count.GetDirectory++;
			if (HasPrefix(path))
			{
				// The directory is computed on the bare form and then prefixed again. A UNC path
				// keeps the "\\?\UNC\" form because Prefix checks for UNC rooting.
				return Prefix(_GetDirectory(_TrimPrefix(path)));
			}
			else
			{
				return _GetDirectory(_NormalizeSeparators(path));
			}
		}

		/// <summary>
		/// Gets the directory from a bare filename (no prefix, and only backslashes)
		/// </summary>
		/// <param name="bare_path"> Absolute path to file, with only backslashes</param>
		/// <returns> Absolute path of Directory </returns>
		internal static string GetDirectory_NoPrefix(string bare_path)
		{
			__count.GetDirectory_NoPrefix++;
		    return _GetDirectory(bare_path);
		}

		/// <summary>
		/// Strips off everything before the last '\' in the file and returns the stripped off part.
		/// </summary>
		/// <param name="path"> Absolute path of a file (with or without prefixes) </param>
		/// <returns> File name </returns>
		public static string GetFilename(string path)
		{
			__count.GetFilename++;
            if (path == null)
            {
                return null;
            }
			int last_backslash = path.LastIndexOf(Path.DirectorySeparatorChar);
			if (last_backslash >= 0)
			{
				return path.Substring(last_backslash + 1);
			}
			else
			{
				return path;
			}
		}

		/// <summary>
		/// Strips out the extension part of the absolute path and returns the path without extension.
		/// </summary>
		/// <param name="path"> Absolute path to a file </param>
		/// <returns> Filename without extension </returns>
		public static string GetFileTitle(string path)
		{
			__count.GetFileTitle++;
			string filename = GetFilename(path);
			int last_period = filename.LastIndexOf('.');
			// A leading dot (".profile") or a trailing dot ("a.") is not treated as an extension.
			// Unlike GetFileExtension, a null path throws here.
			if (last_period > 0 && last_period < filename.Length - 1)
			{
				return filename.Substring(0, last_period);
			}
			else
			{
				return filename;
			}
		}

		/// <summary>
		/// Return the file extension of the filename
		/// </summary>
		/// <param name="path"> The complete path of the file</param>
		/// <returns> Returns the Extension part of the filename</returns>
		public static string GetFileExtension(string path)
		{
			__count.GetFileExtension++;
            string filename = GetFilename(path);
            if (filename == null) //Validating the file name
            {
                return string.Empty;    //return an empty string
            }

			int last_period = filename.LastIndexOf('.');
			if (last_period > 0 && last_period < filename.Length - 1)
			{
				return filename.Substring(last_period);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Computes the parts of a file path as a list of strings, without prefix, volume, or directory separators.
		/// </summary>
		/// <param name="path"> The absolute path of a file </param>
		/// <remarks>
		/// For absolute paths beginning with \\, the result for the path is not necessarily the same
		/// as the OS return value for computing the parts of a file path. This function always returns
		/// the parts of the path preceded by \\, which is kind of a shorthand way to indicate that the first
		/// part of a UNC or device name is a server or device name.
		/// </remarks>
		/// <returns> A list of the various parts of a file name</returns>
		public static List<string> GetPathParts(string path)
		{
			__count.GetPathParts++;
			return _GetPathParts(TrimPrefix(path));
		}

		/// <summary>
		/// Converts / to \
		/// </summary>
		/// <param name="path">Path to change from / to \. May include \\?\ prefix, which is simply passed through if so.</param>
		/// <returns>Path with separators replaced</returns>
		public static string NormalizeSeparators(string path)
		{
			__count.NormalizeSeparators++;
			if (HasPrefix(path))
			{
				return path;
			}
			return path.Replace('/', '\\');
		}

		/// <summary>
		/// Returns whether the path provided is a volume root or uncroot (\\unc).
		/// </summary>
		/// <param name="path"> Absolute path of file </param>
		/// <returns> TRUE if the path provided is a volume root, FALSE otherwise</returns>
		public static bool IsRoot(string path)
		{
			__count.IsRoot++;
			path = TrimPrefix(path);
			return (_IsVolumeRoot(path) || _IsUncRoot(path));
		}

		/// <summary>
		/// Returns whether the path provided is a volume root, uncroot (\\unc), unc share (\\unc\share).
		/// </summary>
		/// <param name="path"> Absolute path of file </param>
		/// <returns> TRUE if the path provided is a volume root, FALSE otherwise</returns>
		public static bool IsRootOrShare(string path)
		{
			__count.IsRootOrShare++;
			path = TrimPrefix( path );
			return (_IsVolumeRoot(path) || _IsUncRoot(path) || _IsUncShare(path));
		}

		/// <summary>
		/// Returns whether the path provided contains a full volume or UNC server\share name.
		/// </summary>
		/// <param name="path"> Absolute path of file </param>
		/// <returns> TRUE if the path contains a full volume or UNC server\share name, FALSE otherwise</returns>
		public static bool IsAbsolute(string path)
		{
			path = TrimPrefix( path );
			return (_IsVolumeRooted(path) || _IsUncRooted(path));
		}

		/// <summary>
		/// Create complete path name from bare_path, filename
		/// </summary>
		public static string Combine(string bare_path, string filename)
		{
			// Only a drive root like "C:\" already ends in a separator. All other bases get one,
			// so a base that ends in "\" will double it.
			if (_IsVolumeRoot(bare_path) && bare_path.Length == 3)
			{
				return bare_path + filename;
			}
			else // Adding backslash for relative and fully qualified path
			{
				return bare_path + @"\" + filename;
			}
		}

		/// <summary>
		/// Add long file path prefix to path name if appropriate.
		/// </summary>
		public static string Prefix(string bare_path)
		{
			__count.Prefix++;
			if (string.IsNullOrEmpty(bare_path))
			{
				return "";
			}

			// This relies on bare input: "\\srv\sh" becomes "\\?\UNC\srv\sh". A path that is
			// already prefixed would be prefixed again.
			if (_IsUncRooted(bare_path))
			{
				// \\server\share -> \\?\UNC\server\share
				return @"\\?\UNC" + bare_path.Substring(1);
			}
			else
			{
				// prepend \\?\
				return @"\\?\" + bare_path;
			}
		}

		/// <summary>
		/// Remove long file path prefix from path name, if it exists.
		/// </summary>
		public static string TrimPrefix(string path)
		{
			__count.TrimPrefix++;
			if (HasPrefix(path))
			{
				return _TrimPrefix(path);
			}
			return path;
		}

		/// <summary>
		/// Tells you whether the path provided has a prefix of \\?\ or \??\
		/// </summary>
		public static bool HasPrefix(string path)
		{
			__count.HasPrefix++;
			// The comparisons are culture sensitive but are safe in practice for these punctuation
			// characters. A null path throws here, as it does for every public method that calls
			// this.
			return (path.StartsWith(@"\??\") || path.StartsWith(@"\\?\"));
		}

		/// <summary>
		/// Tells you whether the path provided begins with a drive letter and colon
		/// </summary>
		public static bool HasVolume(string path)
		{
			__count.HasVolume++;
			return _HasVolume(TrimPrefix(path));
		}

		/// <summary>
		/// Converts the path from the point of view of 32-bit app to 64-bit app if there is redirection.
		/// </summary>
		/// <param name="path"> The 32-bit app specific absolute path of a file. Do NOT include the \\?\ prefix. </param>
		/// <returns>
		/// TRUE if file is in a directory where WOW64 redirection occurs, and the directory has been replaced
		/// with the absolute path from the point of view of a 64-bit app; FALSE otherwise
		/// </returns>
		public static bool Wow64Redirect(ref string path)
		{
			__count.Wow64Redirect++;
			lock (_lock)
			{
				if (_wow64_table == null)
				{
					_InitWow64RedirectTable();
				}

				// Check if path has any redirection
				foreach (KeyValuePair<string,string> pair in _wow64_table)
				{
					// A backslash is appended so that a folder given without its trailing
					// separator still matches its own table key, e.g. "C:\Windows\system32"
					// matches "C:\Windows\system32\". Keys are compared case sensitively, so the
					// path must be spelled as GetCanonicalPath returns it.
					if ( (path+"\\").StartsWith( pair.Key ) )
					{
						if (pair.Value == null)
						{
							// Logical path is in a protected folder, so return the original path unmodified
							return false;
						}

						// Redirect path
						if (path.Length >= pair.Key.Length)
						{
							path = pair.Value + path.Substring(pair.Key.Length);
						}
						else
						{
							// Redirected to root of path
							path = pair.Value.Substring(0, pair.Value.Length - 1);
						}

						return true;
					}
				}

				// No redirection, so return the original path unmodified
				return false;
			}
		}

		/// <summary>
		/// Converts the path from the point of view of 32-bit app to 64-bit app without
		/// checking whether there is a redirection.
		/// </summary>
		/// <param name="canonical_path"> The 32-bit app specific full path of a file </param>
		/// <returns>
		/// Absolute path from the point of view of a 64-bit app
		/// </returns>
		public static string Wow64RedirectCandidate(string canonical_path)
		{
			__count.Wow64RedirectCandidate++;
			if (IsInSystem32(canonical_path))
			{
				// This relies on IsInSystem32 having called _InitWindir, so _system32 is set
				// before its length is used. The result is a plain prefix swap, e.g.
				// "C:\Windows\System32\a.dll" becomes the syswow64 path + "\a.dll".
				return _syswow64 + canonical_path.Substring(_system32.Length);
			}
			return canonical_path;
		}

		/// <summary>
		/// Converts the path from the point of view of 64-bit app to 32-bit app if there is reverse redirection.
		/// </summary>
		/// <param name="path"> The 64-bit app specific absolute path of a file. Do NOT include the \\?\ prefix. </param>
		/// <returns>
		/// TRUE if file is in a directory where WOW64 redirection occurs, and the directory has been replaced
		/// with the absolute path from the point of view of a 32-bit app; FALSE otherwise
		/// </returns>
		public static bool ReverseWow64Redirect(ref string path)
		{
			__count.ReverseWow64Redirect++;
			lock (_lock)
			{
				if (_wow64_table == null)
				{
					_InitWow64RedirectTable();
				}

				// Check if path has any reverse redirection
				string logical = null;
				foreach (KeyValuePair<string, string> pair in _wow64_table)
				{
					// Entries whose value is null are excluded folders with no native counterpart,
					// so they are skipped here.
					if ( pair.Value != null && (path+"\\").StartsWith( pair.Value ) )
					{
						// reverse redirect path
						if (path.Length >= pair.Value.Length)
						{
							logical = pair.Key + path.Substring( pair.Value.Length );
						}
						else
						{
							// Redirected to root of path
							logical = pair.Key.Substring( 0, pair.Key.Length - 1 );
						}

						// Sanity check to make sure Wow64Redirect would generate the same path.
						// If not, then this is a path that cannot be logically redirected.
						string phys = logical;
						// The candidate logical path is sent back through Wow64Redirect. A native
						// path under syswow64 that maps back into an excluded folder such as
						// system32\drivers\etc is refused, because a 32-bit app opening that
						// logical path would not be redirected to it. This call takes _lock again,
						// which is allowed because C# lock is reentrant on the same thread.
						if ( Wow64Redirect( ref phys ) )
						{
							path = logical;
							return true;
						}

						// The logical path would not be redirected, so the physical path
						// is not available to the 32-bit app.
						return false;
					}
				}

				// No reverse redirection, so return the original path unmodified
				return false;
			}
		}

		/// <summary>
		/// Converts the path from the point of view of 64-bit app to 32-bit app without
		/// checking that there is a reverse redirection.
		/// </summary>
		/// <param name="canonical_path"> The 64-bit app specific full path of a file </param>
		/// <returns>
		/// Absolute path from the point of view of a 32-bit app
		/// </returns>
		public static string ReverseWow64RedirectCandidate(string canonical_path)
		{
			__count.ReverseWow64RedirectCandidate++;
			if (IsInSysWow64(canonical_path))
			{
				// IsInSysWow64 has already initialised _syswow64 and _system32, so both lengths
				// are valid here.
				return _system32 + canonical_path.Substring(_syswow64.Length);
			}
			return canonical_path;
		}

		/// <summary>
		/// Replaces a path under %windir%\sysnative with the canonical path of the same item under %windir%\system32.
		/// </summary>
		/// <param name="path">Path to resolve; replaced when it is under sysnative</param>
		/// <returns>true if the path was replaced, false otherwise</returns>
		public static bool ResolveSysnative(ref string path)
		{
			__count.ResolveSysnative++;
			lock (_lock)
			{
				if (_windir == null)
				{
					_InitWindir();

					// The probe runs only on the first call, while _windir is still null. A 64-bit
					// process has no sysnative entry, so the probe fails and resolution is turned
					// on. In a 32-bit process the alias can be queried, and sysnative paths are
					// left for the OS to resolve.
					if (!LongPath.GetFileInfo(_windir + @"\sysnative", out FsData info))
					{
						// sysnative cannot be queried as a file system entry, so sysnative paths are resolved
						_sysnative_valid = true;
					}
				}

				if (_sysnative_valid)
				{
					// The value 11 is the length of "\sysnative\". The comparison is case
					// insensitive because only the folder name is lowered, and _windir must
					// already match in canonical spelling.
					if (path.StartsWith(_windir + @"\") && path.Length >= (_windir.Length + 11)
						&& (path.Substring(_windir.Length, 11).ToLowerInvariant() == @"\sysnative\"))
					{
						// Canonicalize with wow64 on to follow any more wow64 redirects that may apply to system32,
						// since the actual desired path may be logically sys32 but physically redirected elsewhere.
						path = LongPath.GetCanonicalPath(_windir + @"\system32\" + path.Substring(_windir.Length + 11));
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Converts a given system path to a canonical path in which the existing parts of the path
		/// are spelled as the file system returns them.
		/// </summary>
		/// <param name="path"> Input Path </param>
		/// <returns> Path of the supplied file in the canonical form</returns>
		public static string GetCanonicalPath(string path)
		{
			__count.GetCanonicalPath_1++;
			Framework.WinApi.FileSystem.WIN32_FIND_DATA info = new Framework.WinApi.FileSystem.WIN32_FIND_DATA();
			WinError error;
			GetCanonicalPath(ref path, ref info, out error, false);
			return path;
		}

		/// <summary>
		/// Converts a given system path to a canonical path in which the existing parts of the path
		/// are spelled as the file system returns them.
		/// Also returns info about the file or folder the path refers to.
		/// </summary>
		/// <param name="path"> Input Path </param>
		/// <param name="info"> File/Folder Information </param>
		/// <param name="disable_wow64">True to disable Wow64 redirection when performing file system operations</param>
		/// <returns> Path of the supplied file in the canonical form</returns>
		internal static string GetCanonicalPath(string path, out FsData info, bool disable_wow64 = false)
		{
			__count.GetCanonicalPath_2++;
			info = null;

			Framework.WinApi.FileSystem.WIN32_FIND_DATA tmp_info = new Framework.WinApi.FileSystem.WIN32_FIND_DATA();
			WinError error;
			GetCanonicalPath(ref path, ref tmp_info, out error, disable_wow64);

			if (error == WinError.SUCCESS)
			{
				info = new FsData(tmp_info);
			}
			else
			{
				info = new FsData(path, error);
			}

			return path;
		}

		/// <summary>
		/// Converts a given system path to a canonical path in which the existing parts of the path
		/// are spelled as the file system returns them.
		/// Also returns info about the last part of the path.
		/// </summary>
		/// <param name="path"> Input Path </param>
		/// <param name="info"> File/Folder Information </param>
		/// <param name="error"> Holds the error if function return is false</param>
		/// <param name="disable_wow64">True to disable Wow64 redirection when performing file system operations</param>
		/// <returns> Whether the last part of the path was found. Parts that cannot be queried because of
		///  errors other than "not found" are kept as given and count as found.</returns>
		internal static bool GetCanonicalPath(ref string path, ref Framework.WinApi.FileSystem.WIN32_FIND_DATA info, out WinError error, bool disable_wow64)
		{
			__count.GetCanonicalPath_4++;
			bool found_last_part = false;
			error = WinError.SUCCESS;

			// After this step the path has no prefix, only backslashes, and no "." or ".." parts.
			// It can throw ArgumentException when ".." climbs past the root.
			path = LongPath._Canonicalize(path);

			List<string> parts = LongPath._GetPathParts(path);

			if (parts.Count > 0)
			{
				// For paths that are in a volume verify if that path actually exists
				bool first_time = true;
				string canonical_path = "";
				string temp_path;
				// A volume path is probed through a "\\?\" prefix so that long paths work, and the
				// drive is upper-cased. The name of each part that exists is taken from cFileName,
				// so its case comes from the file system.
				if (LongPath._IsVolumeRooted(path))
				{
					temp_path = "";
					foreach (string p in parts)
					{
						// The drive part is never queried, because the volume itself has no find
						// data. For "C:\" alone the loop sees only "C:", leaving found_last_part
						// false and info unchanged.
						if (first_time)
						{
							first_time = false;
							canonical_path = p.ToUpperInvariant();
							temp_path = @"\\?\" + p;
						}
						else
						{
							temp_path += @"\" + p;
							// error is reset for each part, so after the loop it reflects only the
							// last part that was queried.
							error = WinError.SUCCESS;

							WinError status = _GetFileInfo(temp_path, ref info, disable_wow64);

							if (status == WinError.SUCCESS)
							{
								canonical_path += @"\" + info.cFileName;
								found_last_part = true;
							}
							else if (status == WinError.ERROR_PATH_NOT_FOUND || status == WinError.ERROR_FILE_NOT_FOUND)
							{
								error = status;
								// A part that is not found is lowered to give a stable spelling.
								// Later parts are still probed and will usually fail too, so
								// found_last_part ends up describing only the final part.
								canonical_path += @"\" + p.ToLowerInvariant();
								found_last_part = false;
							}
							else
							{
                                // For errors other than "not found", such as access denied, the
                                // part is kept as given in lower case and counted as found. info
                                // is reset so the caller gets the name and zeroed attributes
                                // instead of stale data from an earlier part.
                                error = status;

								info.cFileName = p;
                                info.cAlternate = "";
                                info.dwFileAttributes = 0;
                                info.dwReserved0 = 0;
                                info.dwReserved1 = 0;
                                info.ftCreationTime.dwHighDateTime = 0;
                                info.ftCreationTime.dwLowDateTime = 0;
                                info.ftLastAccessTime.dwHighDateTime = 0;
                                info.ftLastAccessTime.dwLowDateTime = 0;
                                info.ftLastWriteTime.dwHighDateTime = 0;
                                info.ftLastWriteTime.dwLowDateTime = 0;
                                info.nFileSizeHigh = info.nFileSizeLow = 0;

								canonical_path += @"\" + p.ToLowerInvariant();
								found_last_part = true;
							}
						}
					}

					path = canonical_path;

					// Check for root of volume case
					if (LongPath._IsVolumeRoot(path + @"\"))
					{
						path = path + @"\";
					}

					return found_last_part;
				}
				// For UNC paths that are in a network path verify if that UNC actually exists
				else if (LongPath._IsUncRooted(path))
				{
					temp_path = "";

					// The part after the server is the share name, which is taken as given
					bool uncPath = true;

					foreach (string p in parts)
					{
						if (first_time)
						{
							first_time = false;
							canonical_path = p.ToLowerInvariant();
							// The first part is "\\server", so Substring(1) gives "\server", and
							// the prefixed form becomes "\\?\UNC\server".
							temp_path = @"\\?\UNC" + p.Substring(1);
						}
						else if ( uncPath )
						{
							uncPath = false;

							canonical_path += @"\" + p.ToLowerInvariant();
							temp_path += @"\" + p;
						}
						else
						{
							temp_path += @"\" + p;
							error = WinError.SUCCESS;

							WinError status = _GetFileInfo(temp_path, ref info, disable_wow64);

							if (status == WinError.SUCCESS)
							{
								canonical_path += @"\" + info.cFileName;
								found_last_part = true;
							}
							else if (status == WinError.ERROR_PATH_NOT_FOUND || status == WinError.ERROR_FILE_NOT_FOUND)
							{
								error = status;
								canonical_path += @"\" + p.ToLowerInvariant();
								found_last_part = false;
							}
							else
							{
								error = status;

                                info.cFileName = p;
                                info.cAlternate = "";
                                info.dwFileAttributes = 0;
                                info.dwReserved0 = 0;
                                info.dwReserved1 = 0;
                                info.ftCreationTime.dwHighDateTime = 0;
                                info.ftCreationTime.dwLowDateTime = 0;
                                info.ftLastAccessTime.dwHighDateTime = 0;
                                info.ftLastAccessTime.dwLowDateTime = 0;
                                info.ftLastWriteTime.dwHighDateTime = 0;
                                info.ftLastWriteTime.dwLowDateTime = 0;
                                info.nFileSizeHigh = info.nFileSizeLow = 0;

								canonical_path += @"\" + p.ToLowerInvariant();
								found_last_part = true;
							}
						}
					}

					path = canonical_path;

					return found_last_part;
				}
				else
				{
					// A relative path, or a "\\" device path that is not UNC rooted, is rejected
					// here and not resolved against the current directory.
					throw new ArgumentException(@"The path """ + path + @""" is not fully qualified.");
				}
			}
			else
			{
				// An empty or separator-only path canonicalizes to "" and counts as not found.
				path = "";
				return false;
			}
		}

		/// <summary>
		/// Gets file information for the canonical path provided
		/// </summary>
		/// <param name="canonical_path"> The canonical path of a full fully specified file or directory. Don't include \\?\ prefix. </param>
		/// <param name="info"> The info for the canonical path provided</param>
		/// <param name="disable_wow64">True to disable Wow64 redirection when performing file system operations</param>
		/// <returns> True if the file information was found </returns>
		public static bool GetFileInfo(string canonical_path, out FsData info, bool disable_wow64 = false)
		{
			__count.GetFileInfo++;
			Framework.WinApi.FileSystem.WIN32_FIND_DATA data = new Framework.WinApi.FileSystem.WIN32_FIND_DATA();
			// Prefixing lets FindFirstFile take paths longer than MAX_PATH. A root like "C:\" has
			// no find data and fails.
			WinError error = _GetFileInfo(Prefix(canonical_path), ref data, disable_wow64);
			if (error == WinError.SUCCESS)
			{
				info = new FsData(data);
				return true;
			}
			else
			{
				info = new FsData(canonical_path, error);
				return false;
			}
		}

		/// <summary>
		/// Gets directory information for the canonical path provided
		/// </summary>
		/// <param name="canonical_path"> The canonical path of a full fully specified file </param>
		/// <param name="info"> The info for the canonical path provided</param>
		/// <param name="disable_wow64">True to disable Wow64 redirection when performing file system operations</param>
		/// <returns> True if the directory information was found </returns>
		public static bool GetDirectoryInfo(string canonical_path, out FsData info, bool disable_wow64)
		{
			__count.GetDirectoryInfo++;
			Framework.WinApi.FileSystem.WIN32_FIND_DATA data = new Framework.WinApi.FileSystem.WIN32_FIND_DATA();
			WinError error = _GetFileInfo(Prefix(canonical_path), ref data, disable_wow64);
			if (error == 0)
			{
				info = new FsData(data);
				return true;
			}
			else
			{
				info = new FsData(canonical_path, error);
				return false;
			}
		}

		/// <summary>
		/// Returns the 8.3 alternate name of a particular file (given the long name). This function will return an
		/// empty string if no short name exists.
		/// </summary>
		/// <param name="path"> Full path of a particular file </param>
		/// <returns> The short name alternate 8.3 based name of the particular file. If there is failure or no
		/// short file name exists, then it will return "".
		/// </returns>
		public static string GetShortFilename(string path)
		{
			__count.GetShortFilename++;
			path = NormalizeSeparators(path);
			path = TrimPrefix(path);
			try
			{
				IntPtr hFind;
				Framework.WinApi.FileSystem.WIN32_FIND_DATA data;
				// A nonzero return means failure, and the handle is closed only on success. The
				// NTFS short name can be empty when 8.3 names are turned off.
				if (Framework.WinApi.FileSystem.TryFindFirstFile(path, out data, out hFind) != 0)
				{
					return "";
				}
				Framework.WinApi.FileSystem.FindClose(hFind);
				return data.cAlternate;
			}
			catch (Win32Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// Returns whether or not the canonical path is in system32
		/// </summary>
		/// <param name="canonical_path">Path in canonical form, assumed to be generated by GetFinalPathnameByHandle</param>
		/// <returns>true if path is under windows\system32 path</returns>
		public static bool IsInSystem32(string canonical_path)
		{
			__count.IsInSystem32++;
			bool ret;
			lock (_lock)
			{
				if (_windir == null)
				{
					_InitWindir();
				}
				// The backslash is appended so that only paths inside system32 match, and the
				// folder itself does not. The comparison is culture sensitive and case sensitive
				// against the canonical spelling.
				ret = canonical_path.StartsWith(_system32 + @"\");
			}
			return ret;
		}

		/// <summary>
		/// Returns whether or not the canonical path is in syswow64
		/// </summary>
		/// <param name="canonical_path">Path in canonical form, assumed to be generated by GetFinalPathnameByHandle</param>
		/// <returns>true if path is under windows\syswow64 path</returns>
		public static bool IsInSysWow64(string canonical_path)
		{
			__count.IsInSysWow64++;
			bool ret;
			lock (_lock)
			{
				if (_windir == null)
				{
					_InitWindir();
				}
				ret = canonical_path.StartsWith(_syswow64 + @"\");
			}
			return ret;
		}

		/// <summary>
		/// Returns whether or not the canonical path is directly in syswow64, i.e. does not contain any
		/// subfolders between it and syswow64 folder.
		/// </summary>
		/// <param name="canonical_path">Path in canonical form, assumed to be generated by GetCanonicalPath</param>
		/// <returns>true if path is directly under windows\syswow64 path</returns>
		public static bool IsDirectChildOfSysWow64(string canonical_path)
		{
			__count.IsDirectChildOfSysWow64++;
			bool ret;
			lock (_lock)
			{
				if (_windir == null)
				{
					_InitWindir();
				}
				// The search for another backslash starts just past the separator that follows
				// syswow64. Finding one means the path has a subfolder, so "...\SysWOW64\a.dll" is
				// true and "...\SysWOW64\x\a.dll" is false.
				ret = canonical_path.StartsWith(_syswow64 + @"\") && canonical_path.IndexOf('\\', _syswow64.Length+1) < 0;
			}
			return ret;
		}

		/// <summary>
		/// Get system32 directory path
		/// </summary>
		/// <returns> The path to the system32 directory</returns>
		/// <exception cref="System.Exception"> Thrown if the windir environment variable cannot be read </exception>
		public static string GetSystem32Path()
		{
			__count.GetSystem32Path++;
			string ret;
			lock( _lock )
			{
				if (_windir == null)
				{
					_InitWindir();
				}

				ret = _system32;
			}
			return ret;
		}

		/// <summary>
		/// Reads data from the beginning or the end of a file.
		/// </summary>
		/// <param name="canonical_path">Path in canonical format</param>
		/// <param name="bytes_to_read">Number of bytes to read from 0 to end of desired range</param>
		/// <param name="read_tail">true to read from the end of the file, false to read from beginning</param>
		/// <param name="data">Returns the data that was read</param>
		/// <param name="disable_wow64">True to disable Wow64 redirection when performing file system operations</param>
		///<returns> The number of bytes actually read from the file data</returns>
		public static uint ReadFileContents( string canonical_path, uint bytes_to_read, bool read_tail, out byte[] data, bool disable_wow64 )
		{
			__count.ReadFileContents++;
			// The buffer is always bytes_to_read long. When the file is shorter, only the first
			// ret bytes are valid.
			data = new byte[bytes_to_read];

			// Open file for reading:
			// http://msdn2.microsoft.com/en-us/library/aa363874.aspx
			IntPtr hFile = Framework.WinApi.FileSystem.OpenFileForReading(canonical_path, disable_wow64);

			if (read_tail)
			{
				// Seek to last N bytes of the file
				Framework.WinApi.FileSystem.SeekFile(hFile, -((long)bytes_to_read), Framework.WinApi.FileSystem.SeekFrom.FILE_END);
			}

			// attempt to read the specified amount of data that does not exceed EOF
			uint ret = Framework.WinApi.FileSystem.ReadFile(hFile, bytes_to_read, data);

			// close the file handle so other processes can modify it as soon as possible
			Framework.WinApi.FileSystem.CloseHandle(hFile);

			return ret;
		}

		#endregion

		//#############################################################################################################
		#region private member functions
		//#############################################################################################################

		/// <summary>
		/// This function returns the volume part of the string, if it is there. Otherwise returns an empty string.
		/// </summary>
		/// <param name="bare_path"> Input Path </param>
		/// <returns> The volume part of the string, or empty string if there is no volume in the string
		/// </returns>
		static string _GetVolume(string bare_path)
		{
			__count._GetVolume++;
			if (_HasVolume(bare_path))
			{
				return bare_path.Substring(0, 2).ToUpperInvariant();
			}
			return "";
		}

		/// <summary>
		/// Strips out the directory part of the absolute path and returns it without trailing \\ (unless volume root or unc root).
		/// </summary>
		/// <param name="bare_path"> Absolute path of file </param>
		/// <returns> Absolute path of Directory </returns>
		static string _GetDirectory(string bare_path)
		{
			__count._GetDirectory++;
			// Remove trailing slashes
			while (bare_path.EndsWith(@"\"))
			{
				bare_path = bare_path.Substring(0, bare_path.Length - 1);
			}

			// Roots have no directory above them
			if (_IsVolumeRoot(bare_path) || _IsUncRoot(bare_path))
			{
				return "";
			}

			// Strip off everything before the last '\' in the file
			// Exceptions: \\server\share -> \\server\share
			//             c:\file        -> c:\
			string fname = GetFilename(bare_path);
			// GetFilename splits on the last backslash. bare_path must use backslashes only, or a
			// "/" tail is treated as part of the name.
			int size = bare_path.Length - fname.Length;

			// If there was a slash or two, move before them, unless we're at the root
			if (size > 0 && bare_path[size - 1] == '\\')
			{
				--size;
			}

			// Don't remove the slash after the volume
			var dirname = bare_path.Substring(0, size);
			// "C:\file" trims to "C:", and the root backslash is put back. "C:file" gives "C:\" as
			// well.
			if (dirname.Length == 2 && _HasVolume(dirname))
			{
				return dirname + '\\';
			}

			return dirname;
		}

		/// <summary>
		/// Returns whether the path provided begins with a drive letter and colon
		/// </summary>
		/// <param name="bare_path"> Absolute path of file </param>
		/// <returns> True if the path provided begins with a drive letter and colon; False otherwise. </returns>
		static bool _HasVolume(string bare_path)
		{
			__count._HasVolume++;
			if (bare_path.Length < 2)
			{
				return false;
			}

			// Check first character for a volume. If found, then verify that the colon exists too
			if ( (bare_path[0] >= 'A' && bare_path[0] <= 'Z') || (bare_path[0] >= 'a' && bare_path[0] <= 'z') )
			{
				if (bare_path[1] == ':')
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Converts / to \
		/// </summary>
		/// <param name="bare_path">Path to change from / to \. May not include \\?\ prefix.</param>
		/// <returns>Path with separators replaced</returns>
		static string _NormalizeSeparators(string bare_path)
		{
			__count._NormalizeSeparators++;
			return bare_path.Replace('/', '\\');
		}

		/// <summary>
		/// Returns whether the path provided begins with a \\server\share tag
		/// </summary>
		/// <param name="bare_path"> Absolute path of file. Bare path means no prefix, and Normalized to use \ rather than /. </param>
		/// <returns> True if the path provided has a \\server\share; False otherwise. </returns>
		static bool _IsUncRooted(string bare_path)
		{
			__count._IsUncRooted++;
			// Check for the server\share
			if (bare_path.StartsWith(@"\\") && bare_path.Length > 2 && bare_path.IndexOf('\\', 2) != 2)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns whether the path provided is atlease (no more than) \\?\UNC\server
		/// </summary>
		/// <param name="bare_path"> Absolute path of file. Bare path means no prefix, and Normalized to use \ rather than /. </param>
		/// <returns> True if the path provided is atleast (no more than) \\?\UNC\server; False otherwise.</returns>
		static bool _IsUncRoot(string bare_path)
		{
			__count._IsUncRoot++;
			// Check for the server
			if (bare_path.StartsWith(@"\\"))
			{
				if (bare_path.Length > 2)
				{
					// "\\?" device paths are not judged here and return false. With the prefix
					// already trimmed, they should not reach this point.
					if (bare_path[2] != '?') // Ignore \\?\UNC paths, and assume everything beyond it is unc too
					{
						int s = bare_path.IndexOf('\\', 2);
						// No more than than?
						return (s < 0 || s == bare_path.Length - 1);
					}
				}
				else
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns whether the path provided is at least a UNC share (more than \\?\UNC\server)
		/// </summary>
		/// <param name="bare_path"> Absolute path of file. Bare path means no prefix, and Normalized to use \ rather than /. </param>
		/// <returns> True if the path provided is atleast a UNC share (more than \\?\UNC\server); False otherwise.</returns>
		static bool _IsUncShare(string bare_path)
		{
			__count._IsUncShare++;
			// Check for the server
			if (bare_path.StartsWith(@"\\"))
			{
				if (bare_path.Length > 2)
				{
					if (bare_path[2] != '?') // Ignore \\?\UNC paths, and assume everything beyond it is unc too
					{
						// Beyond the first \ for the server
						int s = bare_path.IndexOf('\\', 2);
						if (s < 0 || s == bare_path.Length - 1)
						{
							return false; // no more than than?
						}

						// Beyond the second \ for the share
						s = bare_path.IndexOf('\\', s + 1);
						// This is true only for exactly a server and share, with an optional
						// trailing backslash. Any deeper path is false, in spite of the "at least"
						// wording above.
						return (s < 0 || s == bare_path.Length - 1);
					}
				}
				else
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the parts of a path without prefix, volume, or directory separators
		/// </summary>
		/// <param name="bare_path">The absolute path of a file without prefix</param>
		/// <remarks>
		/// For absolute paths beginning with \\, the result for the path is not necessarily the same
		/// as the OS return value for computing the parts of a file path. This function always returns
		/// the parts of the path preceded by \\, which is kind of a shorthand way to indicate that the first
		/// part of a UNC or device name is a server or device name.
		/// </remarks>
		/// <returns> List of the various parts of given file name</returns>
		static List<string> _GetPathParts(string bare_path)
		{
			__count._GetPathParts++;
			List<string> parts = new List<string>();
			bool has_slash_slash = false;
			int pos = -1;
			// pos points one past the last separator seen. Empty runs between adjacent backslashes
			// are skipped, so "C:\\a" gives "C:", "a".
			while (true)
			{
				++pos;
				int nextpos = bare_path.IndexOf('\\', pos);
				if (nextpos < 0)
				{
					// We're at the end - \server and trailing \path cannot occur on their own.
					if (bare_path.Length > pos)
					{
						parts.Add((has_slash_slash ? @"\\" : "") + bare_path.Substring(pos));
					}
					return parts;
				}

				if (nextpos != pos)
				{
					parts.Add((has_slash_slash ? @"\\" : "")
							+ bare_path.Substring(pos, nextpos - pos));
					pos = nextpos;
					has_slash_slash = false;
				}
				else
				{
					// Only leading backslashes mark a server. "\\srv\sh\f" gives "\\srv", "sh",
					// "f", and a single leading backslash also produces "\\", which is allowed
					// because it is a shorthand.
					if (parts.Count == 0)
					{
						has_slash_slash = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns whether the path provided begins with a full drive letter and colon, followed by a backslash
		/// </summary>
		/// <param name="bare_path"> Absolute path of file </param>
		/// <returns> True if full path contains a drive letter and ":" and "\" ; False otherwise. </returns>
		static bool _IsVolumeRooted(string bare_path)
		{
			__count._IsVolumeRooted++;
			return bare_path.Length > 2 && bare_path[2] == '\\' && _HasVolume(bare_path);
		}

		/// <summary>
		/// Returns whether the path provided is a volume root
		/// </summary>
		/// <param name="bare_path"> Absolute path of file </param>
		/// <returns> True if the path provided is a volume root, FALSE otherwise</returns>
		static bool _IsVolumeRoot(string bare_path)
		{
			__count._IsVolumeRoot++;
			return bare_path.Length == 3 && bare_path[2] == '\\' && _HasVolume(bare_path);
		}

		/// <summary>
		/// Returns the provided path with the prefix removed (if present)
		/// </summary>
		/// <param name="prefixed_path"> Absolute path to a file </param>
		/// <returns> The provided path without a prefix </returns>
		static string _TrimPrefix(string prefixed_path)
		{
			__count._TrimPrefix++;
			// Handle UNC Case
			if (prefixed_path.Length >= 8 && prefixed_path.Substring(4, 4).Equals(@"UNC\", StringComparison.OrdinalIgnoreCase))
			{
				if (prefixed_path.Length == 8)
				{
					return "";
				}
				// Keeps one backslash of "UNC\" so the result starts with two: "\\?\UNC\srv\sh"
				// (length 14) becomes "\" + "\srv\sh" = "\\srv\sh".
				return @"\" + prefixed_path.Substring(7);
			}
			// A bare "\\?\UNC" with nothing after it has no server, so it trims to an empty path
			// rather than to "UNC".
			if (prefixed_path.Length == 7 && prefixed_path.Substring(4, 3).Equals(@"UNC", StringComparison.OrdinalIgnoreCase))
			{
				return "";
			}
			// Every other prefixed form, "\\?\" or "\??\", is exactly four characters, so
			// "\\?\C:\x" becomes "C:\x".
			return prefixed_path.Substring(4);
		}

		/// <summary>
		/// Tries to get information about a particular file, returns the error on failure.
		/// </summary>
		/// <param name="prefixed_path"> Absolute path of the file </param>
		/// <param name="data"> Information regarding the file </param>
		/// <param name="disable_wow64">True to disable Wow64 redirection when performing file system operations</param>
		/// <returns> If there is failure then it returns specific error </returns>
		static WinError _GetFileInfo(string prefixed_path, ref Framework.WinApi.FileSystem.WIN32_FIND_DATA data, bool disable_wow64)
		{
			__count._GetFileInfo++;
			try
			{
				IntPtr hFind;
				WinError ret = Framework.WinApi.FileSystem.TryFindFirstFile(prefixed_path, out data, disable_wow64, out hFind);
				// The find handle is opened only on success, and every successful handle is closed
				// here.
				if (ret == WinError.SUCCESS)
				{
					Framework.WinApi.FileSystem.FindClose(hFind);
				}
				return ret;
			}
			catch (Win32Exception e)
			{
				return (WinError) e.NativeErrorCode;
			}
		}

		/// <summary>Converts any absolute path that may contain "." and ".." to a path
		/// that has no "." or ".." components and no redundant "\" characters.
		/// Paths with a \\?\ or \??\ prefix are only stripped of the prefix.
		/// </summary>
		/// <exception cref="ArgumentException">If the path backtracks beyond the root.</exception>
		/// <param name="path">The source path to convert.</param>
		/// <returns>The converted path.</returns>
		static string _Canonicalize(string path)
		{
			__count._Canonicalize++;
			if (HasPrefix(path))
			{
				// Don't add \ to a volume root like \\?\Volume{b865e5e0-c053-11e7-b778-806e6f6e6963}\, as that will turn
				// into 2 slashes \\?\Volume{b865e5e0-c053-11e7-b778-806e6f6e6963}\\ which is not a fully qualified path
				// that we can open
				return _TrimPrefix(path);
			} 
			else
			{
				path = _NormalizeSeparators(path);
			}

			List<string> parts = _GetPathParts(path);

			// Create a stack of all valid non-trivial path components
			//  \\unc\share is one element, and server\share with incorrect \\prefix
			// is not accepted
			Stack<string> s = new Stack<string>();
			foreach (string part in parts)
			{
				if (part.Equals("."))
				{
					// Ignore current directory
					continue;
				}
				else if (part.Equals(".."))
				{
					// Backtrack if possible
					if (s.Count < 2)
					{
						throw new ArgumentException(@"Path """ + path + @""" backtracks beyond the root.");
					}
					s.Pop();
				}
				else
				{
					s.Push(part);
				}
			}

			// We now have a stack with the last directness first - reverse it
			string finalpath = "";
			while (s.Count >= 1)
			{
				finalpath = @"\" + s.Pop() + finalpath;
			}
			// Removes the separator added in front of the first element. An empty or
			// separator-only path throws here, because Substring(1) on "" is out of range.
			finalpath = finalpath.Substring(1);

			// Don't remove the slash after the volume
			if ( LongPath._IsVolumeRoot( finalpath + @"\" ) )
			{
				finalpath = finalpath + @"\";
			}

			return finalpath;
		}

		/// <summary>
		/// Initialize string windir, string system32, and string syswow64.
		/// </summary>
		static void _InitWindir()
		{
			__count._InitWindir++;
			// Get windir environment variable
			_windir = System.Environment.GetEnvironmentVariable( "windir" );
			if (string.IsNullOrEmpty(_windir))
			{
				throw new System.Exception("Cannot get windir environment variable");
			}

			// All three values are canonical, so they carry the on-disk spelling, and prefix tests
			// against paths from GetCanonicalPath compare case for case. GetCanonicalPath does not
			// call _InitWindir, so this cannot recurse.
			_windir = LongPath.GetCanonicalPath( _windir );
			_system32 = LongPath.GetCanonicalPath( _windir + @"\System32" );
			_syswow64 = LongPath.GetCanonicalPath( _windir + @"\SysWOW64" );
		}

		/// <summary>
		/// Initialize the _wow64_table member.
		/// 
		/// See http://msdn.microsoft.com/en-us/library/aa384187(VS.85).aspx. Some redirection is not
		/// currently handled because it does not pertain to this program.
		/// </summary>
		static void _InitWow64RedirectTable()
		{
			__count._InitWow64RedirectTable++;
			if (_windir == null)
			{
				_InitWindir();
			}

			// Callers hold _lock. _InitWindir must run first because every key is built from
			// _windir.
			_wow64_table = new List<KeyValuePair<string, string>>();

			// No WoW64 redirection is done on the following folders:
			_AddWow64Redirect(_windir + @"\system32\catroot\", null);
			_AddWow64Redirect(_windir + @"\system32\catroot2\", null);
			_AddWow64Redirect(_windir + @"\system32\drivers\etc\", null);
			_AddWow64Redirect(_windir + @"\system32\logfiles\", null);
			_AddWow64Redirect(_windir + @"\system32\spool\", null);

			// The following are all the folders from the point of view
			// of a 32-bit application.
			_AddWow64Redirect(_windir + @"\system32\", _windir + @"\syswow64\");
			
			// The sysnative alias is mapped to the native system32 folder.
			_AddWow64Redirect(_windir + @"\sysnative\", _windir + @"\system32\");

			// The same logic applies to _windir\lastgood\system32\ and
			// _windir\lastgood\syswow64
			_AddWow64Redirect(_windir + @"\lastgood\system32\", _windir + @"\lastgood\syswow64\");
			
			// In addition to 32-bit redirection, the regedit.exe app is also redirected.
			_AddWow64Redirect(_windir + @"\regedit.exe", _windir + @"\syswow64\regedit.exe");
		}

		/// <summary>
		/// Canonicalize two strings and add it as a pair to the _wow64_table member.
		/// </summary>
		/// <param name="logical">The path that ends with a file or folder name. A filename cannot end with a backslash, only a folder can.</param>
		/// <param name="native">null if folder should not have any redirection applied. Otherwise path that ends with a file or folder name. A filename cannot end with a backslash, only a folder can.</param>
		static void _AddWow64Redirect( string logical, string native)
		{
			__count._AddWow64Redirect++;
			// Logical paths should exist so GetCanonicalPath will normally return a
			// valid path; if not, just use the input path.
			string l = LongPath.GetCanonicalPath(logical);
			if (logical.EndsWith(@"\"))
			{
				l += @"\";
			}

			// Give native path to return from Wow64Redirect
			string n = native;
			if (native != null)
			{
				// Native paths may easily not exist if they are optional - don't want them to
				// revert to old path if that is the case
				n = LongPath.GetCanonicalPath(native);
				if (native.EndsWith(@"\"))
				{
					n += @"\";
				}
			}

			_wow64_table.Add(new KeyValuePair<string, string>(l, n));
		}

		#endregion
	}
}
