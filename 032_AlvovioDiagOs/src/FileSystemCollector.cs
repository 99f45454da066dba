using System;
using System.Collections.Generic;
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

namespace Alvovio.Diag.Os
{
/// <summary>
/// This class provides the common functionality for the
/// DirCollector and FileCollector.
/// </summary>
public abstract class FsCollectorBase<T, U, V> : Collector<T, U>
	where T : FsScriptItem<V>
	where U : SdvView
	where V : SdvView
	{
	protected override bool AddNameToSource { get { return true; } }

	/// <summary>
	/// May be used to append items to the Groups table.
	/// </summary>
	public List<string> Groups { get; set; }

	/// <summary>
	/// May be used to reference items in the Groups table.
	/// </summary>
	public List<long> ItemUIDs { get; set; }

	protected FsCollectorBase()
		{
		Groups = new List<string>();
		ItemUIDs = new List<long>();
		}

	// To be called at the beginning of the Run method before the main processing
	protected virtual void SetCollectorProperties( IFileInfoCollector collector )
		{
		}

	public override SdCmdTbl.Status Run()
		{
		try
			{

			// The whole collection and view writing run in a single transaction. A cancel commits
			// what has been done so far and rethrows, while any other exception resets the
			// transaction.
			Sql.TransactionBegin( Db );
			// prepare for collection
			using (IFileInfoCollector collector = SdFactory.CreateArgs<IFileInfoCollector>( TranslationContext.SharedDiagnostics, Db ))
				{
				try
					{
					SetCollectorProperties( collector );

					collector.DisplayProgress = true;
					collector.ProgressController = ScriptProgress;
					collector.ScriptCmd = this;
					ResetProgress( ProgressModeType.Determinate, ProgressText, 100 );

					// Cleared on every run, so the UID properties reflect only this run.
					ItemUIDs.Clear();

					// collect
					foreach (var item in Items)
						{
						item.ProgressController = ScriptProgress;
						CheckForCancel();
						// Groups are appended to each item on every run, so the same group names
						// will be added again if Run is called twice.
						item.Groups.AddRange( Groups );
						ExpandPath( item );
						item.CollectItem( collector, this );
						ItemUIDs.AddRange( item.ItemUIDs );
						}

					// allow script to adjust anything collected before
					// processing each item's views
					PostCollect( collector );

					// process each item's views
					foreach (var item in Items)
						{
						CheckForCancel();
						item.ResultCheck( this );
						item.WriteViews( Db );
						}

					// process the whole script item collection
					WriteViews();
					}
				catch (OperationCanceledException)
					{
					Sql.TransactionEnd( Db );
					throw;
					}
				}

			Sql.TransactionEnd( Db );
			return SdCmdTbl.Status.Ok;
			}
		catch (Exception)
			{
			Sql.TransactionReset( Db );
			throw;
			}
		}

	protected virtual void ExpandPath( T item )
		{
		}

	protected virtual string ProgressText
		{
		get { return "CollectFileSystem_LT"; }
		}

	protected virtual void PostCollect( IFileInfoCollector collector )
		{
		}
	}


/// <summary>
/// This class collects the requested directory using the IFileInfoCollector,
/// which gathers file and directory information and also collects
/// file signing results and file versioning information.
/// </summary>
public abstract class DirCollectorBase<T, U, V> : FsCollectorBase<T, U, V>
	where T : DirScriptItem<V>
	where U : ViewFiles
	where V : ViewFiles
	{
	/// <summary>
	/// May be used to reference items in the Directory_t table using the UID tag.
	/// </summary>
	public long DirUID
		{
		get
			{
			// A single UID is returned only when exactly one object was collected; 0 means none or
			// several.
			if (ItemUIDs.Count != 1)
				return 0;
			else
				return ItemUIDs[0];
			}
		}

	/// <summary>
	///   Constructor for the DirCollectorBase class.
	/// </summary>
	protected DirCollectorBase()
		: base()
		{
		}
	}

/// <summary>
/// This class collects the requested files using the IFileInfoCollector,
/// which gathers file and directory information and also collects
/// file signing results and file versioning information.
/// </summary>
/// <typeparam name="T">The type of the FileScriptItem</typeparam>
/// <typeparam name="U">The type of the ViewFiles</typeparam>
/// <typeparam name="V">The type of the ViewFiles of the FileScriptItem</typeparam>
public abstract class FileCollectorBase<T, U, V> : FsCollectorBase<T, U, V>
	where T : FileScriptItem<V>
	where U : ViewFiles
	where V : ViewFiles
	{
	/// <summary>
	/// May be used to reference the collected file using the UID tag.
	/// </summary>
	public long FileUID
		{
		get
			{
			if (ItemUIDs.Count != 1)
				return 0;
			else
				return ItemUIDs[0];
			}
		}

	protected FileCollectorBase()
		: base()
		{
		}
	}


/// <summary>
/// This class is the base class for the DirScriptItem and FileScriptItem classes.
/// </summary>
[ContentProperty( "Views" )]
public abstract class FsScriptItem<T> : ScriptItem
	where T : SdvView
	{
	private string _Path;

	protected SdCmdTbl.Status _CmdStatus;

	/// <summary>
	/// Determines whether to call PathMap.ConvertDirectorySeparatorChar on the directory path.
	/// </summary>
	public bool IsPathBackslashConverted { get; set; }

	/// <summary>
	///   Gets or sets path to be collected.
	/// </summary>
	/// <returns></returns>
	public string Path
		{
		get { return _Path; }
		// IsPathBackslashConverted is read when the value is set, so it must be assigned before
		// Path.
		set { _Path = SdPath.ConvertDirectorySeparatorChar( value, IsPathBackslashConverted ); }
		}

	/// <summary>
	///   Gets or sets method used to convert path to absolute file system path.
	/// </summary>
	/// <returns>Value of ExpandBy enumeration.</returns>
	public ExpandBy ExpandBy { get; set; }

	/// <summary>
	///   Gets or sets scope of Collector, i.e user or machine file system.
	/// </summary>
	/// <returns>Value of SystemView enumeration.</returns>
	public SystemView SystemView { get; set; }

	/// <summary>
	///   Gets or sets user defined groups file's data will be associated with.
	/// </summary>
	/// <returns>List of string group names entered in Groups table.</returns>
	public List<string> Groups { get; set; }

	/// <summary>
	///   Gets or sets list of Views to be processed by the Collector.
	/// </summary>
	/// <returns>List of Views defined by user in script.</returns>
	public List<T> Views { get; set; }

	/// <summary>
	/// Set this property to add exclude directories to the exclude list.
	/// This provides the same interface that XML works with.
	/// </summary>
	public string ExcludeSubdir
		{
		// Acts as a write-only alias: each assignment appends to the list rather than replacing
		// it.
		get { return null; }
		set { ExcludeSubdirs.Add( value ); }
		}


	/// <summary>
	/// May be used to append items to the ExcludedSubdir list.  Subdirectories specified here
	/// are ABSOLUTE syste paths using Windows conventions (backslash)
	/// </summary>
	public List<string> ExcludeSubdirs { get; set; }

	/// <summary>
	/// May be used to reference objects collected by this scriptitem.  Valid only after CollectItem has been called.
	/// </summary>
	public List<long> ItemUIDs { get; set; }
	
	protected List<PathMap> _ExpandedPaths = new List<PathMap>();

	Set<string> _FileExtensions;
	
	/// <summary>
	/// A semi-colon delimited list of file extentions.
	/// </summary>
	public Set<string> FileExtensions 
		{
		get { return _FileExtensions; }
		set { _FileExtensions = value; }
		}

	protected abstract Tables.SdGroupsTbl.ItemType ItemType { get; }

	public abstract void CollectItem( IFileInfoCollector collector, Collector scriptCmd, Dictionary<long, PathMap> outRelativePathMap = null );

	public abstract void WriteViews( Db db );

	protected FsScriptItem()
		{
		Groups = new List<string>();
		Views = new List<T>();
		ExcludeSubdirs = new List<string>();
		ItemUIDs = new List<long>();
		}

	public List<PathMap> ExpandPath( ScriptCmd scriptCmd, bool hasFilename )
		{
		_ExpandedPaths = ExpandPath( Path, scriptCmd, hasFilename );

		if (ExcludeSubdirs.Count > 0)
			{
			var expandedExcludeds = new List<PathMap>();
			foreach (var exclude_subdir in ExcludeSubdirs)
				expandedExcludeds.AddRange( ExpandPath( exclude_subdir, scriptCmd, false ) );

			// ExcludeSubdirs is replaced by its expanded form, so calling this a second time would
			// expand paths that are already expanded.
			ExcludeSubdirs =
				    expandedExcludeds.ConvertAll<string>( (PathMap p) => { return p.Path; } );
			}

		return _ExpandedPaths;
		}

	/// <summary>
	/// Expand a pointer to a file or directory into
	/// a list of PathMaps of absolute file system paths.
	/// </summary>
	/// <param name="Path">The path string</param>
	/// <returns>List of absolute file system paths</returns>
	List<PathMap> ExpandPath( string Path, ScriptCmd scriptCmd, bool hasFilename )
		{
		List<PathMap> paths;

		// expand the pathname to zero or more expanded pathnames

		if (ExpandBy == ExpandBy.RegForFile || ExpandBy == ExpandBy.RegForFileWow6432Node)
			{
			paths = new List<PathMap>()
				{
				new PathMap( ExpandFromReg.Value(
					 scriptCmd.Db, ExpandBy, Path, scriptCmd.RowId, new ObjectName() ) )
					};
            }
		else
			{
			// For methods other than the registry ones, the result is returned without resolving
			// dot-dot terms, and null becomes an empty list.
			paths = Expand.ValueMapSet(
				    scriptCmd.Db, ExpandBy, Path, scriptCmd.RowId, new ObjectName() ) ?? new List<PathMap>();
			return paths;
			}

		var syspaths = new List<PathMap>();

		// correct each pathname
		//   see if we can remove dot-dot words

		foreach (PathMap pm in paths)
			{
			string fixedpath = ParseDotDotTerms( pm.Path, hasFilename );
			// A path whose ".." terms cannot be resolved is dropped rather than kept as it is.
			if (!String.IsNullOrEmpty( fixedpath ))
				syspaths.Add( new PathMap( fixedpath, pm.InstanceName ) );
			}

		return syspaths;
		}

	/// <summary>
	/// Given a path string and a starting position, returns the index of the
	/// preceding directory separator in the path.
	/// </summary>
	/// <param name="path">The string path</param>
	/// <param name="starting_position">Starting scan position</param>
	/// <returns>The position of the preceding directory separator, or 0 if none found</returns>
	int FindLastDirSep( string path, int starting_position )
		{
		var i = starting_position;
		// Steps back over any run of separators first, then looks for a single separator that is
		// not doubled. For example, "C:\A\B" from 5 returns 4, and 0 means nothing was found.
		for (; i > 0 && path[i] == '\\'; i--)
			;

		for (; i > 0 && !(path[i] == '\\' && path[i - 1] != '\\'); i--)
			;

		return i;
		}

	/// <summary>
	/// Remove all dot-dot words in the pathname that can be resolved.
	///   example:  C:\A\..\B => C:\B
	/// </summary>
	/// <param name="path">String path expression</param>
	/// <returns>Path with dot-dot terms resolved</returns>
	string ParseDotDotTerms( string path, bool hasFilename )
		{
		if (String.IsNullOrEmpty( path ))
			return path;

		path = path.Replace( '/', '\\' );

		// find the leftmost ...\..\ term
		var dd = path.IndexOf( "\\..\\" );
		// The loop continues only while dd is greater than 0, so a "\..\" at the very start of the
		// path is left as it is.
		while (dd > 0) // found dot-dot term        
			{
			// find such term 
			var i = FindLastDirSep( path, dd - 1 );
			if (i <= 0) // dotdots not resolvable
				{
				return null;
				}

			// Removes "\dir\.." together with its separator. For example, in "C:\A\..\B" with i=2
			// and dd=4, 5 characters are removed, giving "C:\B".
			path = path.Remove( i, dd - i + 3 ); // replace with /directory/

			// The search starts again from i, because removing a term can create a new "\..\" at
			// that position.
			dd = path.IndexOf( "\\..\\", i );    // find next dotdot term 
			}


		if (!hasFilename)
			{
			// A trailing "\.." is resolved only for directory paths, so a file path ending in ".."
			// is kept unchanged.
			if (path.EndsWith( @"\.." ))
				{
				var j = FindLastDirSep( path, path.Length - 4 );
				if (j <= 0) // dotdots not resolvable
					return null;

				path = path.Substring( 0, j );
				}
			}

		return path;
		}

	/// <summary>
	/// This function sorts and then removes duplicate UIDs from the passed list.
	/// This function also calls the OnItemCollected virtual method for each unique, valid entry.
	/// Called from the Item class.
	///
	/// Returns a unique sorted, non-zero list of UIDs.
	/// </summary>
	protected List<long> GetUniqueUIDs( List<long> uids )
		{
		var uniq = new List<long>();

		// Sorts the caller's list in place, which makes duplicates adjacent so that comparing with
		// the previous value removes them.
		uids.Sort();

		long pv = 0;    // NOTE: zero is not allowed; used as a proxy for null

		foreach (long uid in uids)
			{
			if (uid != pv)
				{
				pv = uid;
				if (uid != 0)
					{
					uniq.Add( uid );
					OnItemCollected( uid );
					}
				}
			}

		return uniq;
		}

	protected virtual void OnItemCollected( long uid )
		{
		}

	protected virtual List<long> ApplyFilter( Db db, List<long> uids )
		{
		return uids;
		}

	protected void LogCmd()
		{
		if (LogCmds != null)
			LogCmds.Write( this );
		}

	public virtual SdCmdTbl.Status ResultCheck( Collector scriptCmd )
		{
		return _CmdStatus;
		}
	}

/// <summary>
/// This class is the building block of a Directory ScriptCmd; 
/// it is responsible for outputting the requested information.
/// </summary>
public abstract class DirScriptItem<T> : FsScriptItem<T>
	where T : ViewFiles
	{
	private List<long> _RootUIDs = new List<long>();

	public CollectType Collect { get; set; }

	public bool CollectFiles { get; set; }

	/// <summary>
	/// May be used to reference scripts using the UID tag (optional).
	/// </summary>
	public long DirUID
		{
		get
			{
			if (ItemUIDs.Count != 1)
				return 0;
			else
				return ItemUIDs[0];
			}
		}

	/// <summary>
	/// May be used to match views in an assoc script to directories in a collect script
	/// </summary>
	/// <returns>List of UIDs, one per each directory collected in the CollectXXX method, 
	/// empty otherwise.</returns>
	public List<long> RootUIDs
		{
		get { return _RootUIDs; }
		}

	protected override Tables.SdGroupsTbl.ItemType ItemType { get { return Tables.SdGroupsTbl.ItemType.Directory; } }

	protected virtual bool CollectDir( ScriptCmd scriptCmd, IFileInfoCollector collector, long uid )
		{
		return true;
		}

	public override void CollectItem( IFileInfoCollector collector, Collector scriptCmd, Dictionary<long, PathMap> outRelativePathMap = null )
		{
		LogCmd();
		// If registration fails, the item is marked as an error and nothing is collected.
		if (Register( scriptCmd, new ObjectName(), _CmdStatus ) == SdCmdTbl.Status.Error)
			{
			_CmdStatus = SdCmdTbl.Status.Error;
			return;
			}

		var fileUIDList = new List<long>();
		var root_uids = new List<long>();

		foreach (PathMap p in ExpandPath( scriptCmd, true ))
			fileUIDList.AddRange( collector.CollectDirectoriesInfo( p.Path, SystemView, ExcludeSubdirs,
				Collect, CollectFiles, root_uids ) );

		// remove duplicate and zero uids
		fileUIDList = ApplyFilter( scriptCmd.Db, GetUniqueUIDs( fileUIDList ) );
		// RootUIDs are taken as the collector filled them, without the filtering or duplicate
		// removal applied to fileUIDList.
		_RootUIDs = root_uids;


		foreach (long uid in fileUIDList)
			{
			if (CollectDir( scriptCmd, collector, uid ))
				{
				this.ItemUIDs.Add( uid );
				if (Groups.Count > 0)
					SdGroupsTbl.AddGroupsForItem( scriptCmd.Db, ItemType, uid, Groups );
				}
			}
		}

	public override void WriteViews( Db db )
		{
		var dircache = new AutofillCache<long, IDirectoryInfo>( (long uid) => { return DirectoryInfo.Lookup( db, uid ); } );

		foreach (T v in Views)
			{
			var view = (ViewFiles) v;

			var viewDirectory = view as ViewDirectory;
			var viewMultiDir = view as ViewMultiDir;

			if (viewDirectory != null)
				{
				// Directory views only work for RootUIDs
				foreach (long uid in RootUIDs)
					{
					if (uid != 0)
						{
						bool ok =
									viewDirectory.DisplayIfNotPresent ||
									!dircache[uid].IsError; // if receiving error value, we know this to be false
						if (!ok)
							break;

						viewDirectory.DirPath = dircache[uid].NativePath;
						viewDirectory.Write( db );
						break;
						}
					}
				}
			else if (viewMultiDir != null)
				{
				// Multi-directory views take this item's groups, because they select their content
				// by group and not by UID.
				viewMultiDir.Groups = Groups;
				viewMultiDir.Write( db );
				}
			}
		}
	}

/// <summary>
/// This class is the building block of a File ScriptCmd; 
/// it is responsible for outputting the requested information.
/// </summary>
public abstract class FileScriptItem<T> : FsScriptItem<T>
	where T : ViewFiles
	{
	public long FileUID
		{
		get
			{
			if (ItemUIDs.Count != 1)
				return 0;
			else
				return ItemUIDs[0];
			}
		}

	protected override Tables.SdGroupsTbl.ItemType ItemType { get { return Tables.SdGroupsTbl.ItemType.File; } }

	protected string ScriptCmdInfo { get; set; }

	protected virtual bool CollectFile( ScriptCmd scriptCmd, IFileInfoCollector collector, long uid )
		{
		return true;
		}

	public override void CollectItem( IFileInfoCollector collector, Collector scriptCmd, Dictionary<long, PathMap> outRelativePathMap = null )
		{
		LogCmd();
		if (Register( scriptCmd, new ObjectName(), _CmdStatus ) == SdCmdTbl.Status.Error)
			{
			_CmdStatus = SdCmdTbl.Status.Error;
			return;
			}

		var fileUIDList = new List<long>();
		foreach (PathMap p in ExpandPath( scriptCmd, true ))
			{
			// Special handling for Exceptions so we can add context
			try
				{
				// A failure on one expanded path is reported with context and the remaining paths
				// are still collected.
				fileUIDList.AddRange( collector.CollectFilesInfo(
							p.Path, SystemView, ExcludeSubdirs, outRelativePathMap, p.InstanceName, FileExtensions ) );
			            }
			catch (Exception e)
				{
				string restrictInfo = String.Format( "PathMap.Path='{0}', SystemView='{1}', PathMap.InstanceName='{2}, ScriptCmdInfo='{3}'",
				    p.Path, SystemView, p.InstanceName, ScriptCmdInfo==null ? "NULL" : ScriptCmdInfo );

				e.ReportTo( ReportException.To.ContextString, scriptCmd.Db, restrictInfo );
				}
			}

		// remove duplicate and zero uids
		fileUIDList = ApplyFilter( scriptCmd.Db, GetUniqueUIDs( fileUIDList ) );

		foreach (long uid in fileUIDList)
			{
			if (CollectFile( scriptCmd, collector, uid ))
				{
				this.ItemUIDs.Add( uid );
				if (Groups.Count > 0)
					SdGroupsTbl.AddGroupsForItem( scriptCmd.Db, ItemType, uid, Groups );
				}
			}
		}

	public override void WriteViews( Db db )
		{
		var filecache = new AutofillCache<long, IFileInfo>( (long uid) => { return FileInfo.Lookup( db, uid ); } );
                                                            
		foreach (T v in Views)
			{
			var view = (ViewFiles) v;

			var viewSingleFile = view as ViewSingleFile;
			var viewList = view as ViewFileList;

			if (viewSingleFile != null)
				{
	                               // Single file views only work for the first matching file
				foreach (long uid in ItemUIDs)
					{
					if (uid != 0)
						{
						bool matched = viewSingleFile.Matches( filecache, uid );
						if (matched)
							{
							viewSingleFile.FileId = uid;
							viewSingleFile.Write( db );
							break;          // Don't continue processing the single-file views
							}
						}
					}
				}
			else if (viewList != null)
				{
				viewList.Groups = Groups;
				viewList.Write( db );
				}
			}
		}

	}
}
