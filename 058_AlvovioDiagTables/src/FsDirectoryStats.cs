/*
 * Holds one row of FsDirectoryStatsTbl: file and subdirectory counts and size totals for one
 * directory. A row is found by the directory UID together with the Recursive flag. Lookup builds
 * that two-part filter and passes it to the base lookup.
 */
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class FsDirectoryStats
		: TableRow<FsDirectoryStats, FsDirectoryStatsTbl>
	{
		[FieldProperty(typeof(FsDirectoryStatsTbl), FsDirectoryStatsTbl.Fields.DirectoryUID)]
		public long DirectoryUID { get; set; }

		/// <summary>
		/// Part of the row's identity with DirectoryUID, so one directory can have a row for each
		/// flag value.
		/// </summary>
		[FieldProperty(typeof(FsDirectoryStatsTbl), FsDirectoryStatsTbl.Fields.Recursive_LTH)]
		public bool Recursive { get; set; }

		[FieldProperty(typeof(FsDirectoryStatsTbl), FsDirectoryStatsTbl.Fields.FileCount_LTH)]
		public int FileCount { get; set; }

		[FieldProperty(typeof(FsDirectoryStatsTbl), FsDirectoryStatsTbl.Fields.SubdirCount_LTH)]
		public int SubdirCount { get; set; }

		[FieldProperty(typeof(FsDirectoryStatsTbl), FsDirectoryStatsTbl.Fields.LargestFileSize_LTH)]
		public long LargestFileSize { get; set; }

		[FieldProperty(typeof(FsDirectoryStatsTbl), FsDirectoryStatsTbl.Fields.TotalFileSize_LTH)]
		public long TotalFileSize { get; set; }

		[FieldProperty(typeof(FsDirectoryStatsTbl), FsDirectoryStatsTbl.Fields.TotalSizeOnDisk_LTH)]
		public long TotalSizeOnDisk { get; set; }

		/// <summary>
		/// Both conditions are joined with And, so a match needs the same directory UID and the
		/// same Recursive value.
		/// </summary>
		public static FsDirectoryStats Lookup(Db db, long directory_uid, bool recursive)
		{
			var where = new SqlWhere();
			where.And(FsDirectoryStatsTbl.DirectoryUID, SqlWhere.Operator.Equal, directory_uid);
			where.And(FsDirectoryStatsTbl.Recursive_LTH, SqlWhere.Operator.Equal, recursive);

			return Lookup(db, where);
		}
	}
}
