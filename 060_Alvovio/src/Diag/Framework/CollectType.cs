namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// How far a directory collection reaches below the directory it is given.
	/// </summary>
	public enum CollectType
	{
		/// <summary>The directory alone.</summary>
		Dir,
		/// <summary>One level of subdirectories; the directory itself is not returned.</summary>
		DirOnly,
		FilesOnly = DirOnly,
		Files = DirOnly,
		/// <summary>One level of subdirectories and the directory.</summary>
		DirAndSubdirNoRoot,
		SubDirOnly = DirAndSubdirNoRoot,
		/// <summary>The whole tree.</summary>
		DirAndSubdir,
		Tree = DirAndSubdir,
		CollectFilesAndDirs = DirAndSubdir
	}
}
