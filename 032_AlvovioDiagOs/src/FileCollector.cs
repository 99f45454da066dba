/*
 * Walks one directory level, or a whole tree, through the Win32 find API, handing each entry to
 * caller callbacks. Either callback can return false to stop the listing of the directory it was
 * called for. Public Enumerate uses the Dir and File callbacks directly. EnumerateAll first stores
 * the WOW64 flag in a field, because RecursiveDir reads it when it descends into each accepted
 * subdirectory.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Serialization;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;

using Alvovio.Help;
using Alvovio.Help.DC;

using FileSystemApi = Alvovio.Diag.Framework.WinApi.FileSystem;

namespace Alvovio.Diag.Os
{
	class FileCollectorException : System.Exception
	{
		public FileCollectorException( string path, bool is_directory, string task, string reason, System.Exception cause )
			: base( reason, cause )
			{
			this.path = path;
			this.task = task;
			this.directory = is_directory;
			}

		public string path { get; private set; }
		public string task { get; private set; }
		public bool directory { get; private set; }
	}
}

namespace Alvovio.Diag
{
	using Alvovio.Diag.Framework.WinApi;

public class FileSystem
{
	public delegate bool Found( string path, FileSystemApi.WIN32_FIND_DATA fileInfo );

	public virtual Found Dir { get; set; }

	public virtual Found File { get; set; }

	bool _DisableWow64;

	public FileSystem()
		{
		Dir = null;
		File = null;
		}

	public FileSystem( Found dir, Found file )
		{
		Dir = dir;
		File = file;
		}

	public void Enumerate( string path, bool disable_wow64 )
		{
		Enumerate( path, disable_wow64, Dir, File );
		}

	public void EnumerateAll( string path, bool disable_wow64 )
		{
		// This must be set before the walk starts, because nested calls get the flag only from
		// this field.
		_DisableWow64 = disable_wow64;
		Enumerate( path, disable_wow64, RecursiveDir, RecursiveFile );
		}

	void Enumerate( string path, bool disable_wow64, Found dir, Found file )
		{
		FileSystemApi.WIN32_FIND_DATA fileInfo;
		var wildcard_expr = path + @"\*";

		// "\*" is appended below, so a wildcard in the path itself is rejected before any handle
		// is opened.
		if (path.Contains( "*" ) || path.Contains( "?" ))
			throw new System.ArgumentException( "Wildcards appear too early in expression", "wildcard_expr" );

		var hfind = System.IntPtr.Zero;
		try
			{
			if (FileSystemApi.TryFindFirstFile( wildcard_expr, out fileInfo, disable_wow64, out hfind ) == WinError.Success)
				{
				do
					{
					// Directory entries end in continue or break, so they never reach the file
					// callback.
					if (fileInfo.dwFileAttributes.HasFlag( FileAttributes.Directory ))
						{
						// skip '.' and '..'
						if (fileInfo.cFileName == "." || fileInfo.cFileName == "..")
							continue;

						// A null dir callback means subdirectories are skipped without stopping;
						// a null file callback likewise skips files without stopping.
						if (dir == null || dir.Invoke( path, fileInfo ))
							continue;

						break;
						}

					// A null file callback lets files pass; a false return ends this directory's
					// listing.
					if (file != null && !file.Invoke( path, fileInfo ))
						break;
					} while (FileSystemApi.FindNextFile( hfind, out fileInfo, disable_wow64 ));
				}

			// Any exception here, including one thrown by a callback, ends this level quietly: the
			// handle is closed and nothing is rethrown.
			FileSystemApi.FindClose( hfind );
			}
		catch (Exception e)
			{
			// enumeration error
			FileSystemApi.FindClose( hfind );
			}

		}

	/// <summary>
	/// The user's Dir callback can veto the descent. For example, path C:\A with entry B recurses
	/// into C:\A\B. A false result also ends the parent's listing, but a stop inside a nested level
	/// does not reach its parents.
	/// </summary>
	bool RecursiveDir( string path, FileSystemApi.WIN32_FIND_DATA fileInfo )
		{
		bool ok = true;
		if (Dir != null)
			ok = Dir( path, fileInfo );

		if (ok)
			Enumerate( System.IO.Path.Combine( path, fileInfo.cFileName ), _DisableWow64, RecursiveDir, RecursiveFile );

		return ok;
		}

	bool RecursiveFile( string path, FileSystemApi.WIN32_FIND_DATA fileInfo )
		{
		return File == null || File( path, fileInfo );
		}
	}
}
