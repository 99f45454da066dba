/*
 * Stores one tracked path per row, inserting it or updating the existing row that has the same
 * Path, and orders items by Path through IComparable.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class SelsarexCleanupItem : TableRow<SelsarexCleanupItem, SelsarexCleanupTbl>, IComparable
	{
		/* FIELDS & PROPERTIES */

		[FieldProperty(typeof(SelsarexCleanupTbl), SelsarexCleanupTbl.Fields.Path)]
		public string Path { get; set; }

		[FieldProperty(typeof(SelsarexCleanupTbl), SelsarexCleanupTbl.Fields.Status)]
		public SelsarexDeletionStatus Status { get; set; }

		[FieldProperty(typeof(SelsarexCleanupTbl), SelsarexCleanupTbl.Fields.Type)]
        public SelsarexItemType Type { get; set; }

		[FieldProperty(typeof(SelsarexCleanupTbl), SelsarexCleanupTbl.Fields.IsMarkedForDeletion)]
		public bool IsMarkedForDeletion { get; set; }

		[FieldProperty(typeof(SelsarexCleanupTbl), SelsarexCleanupTbl.Fields.ModifiedOn)]
		public DateTime ModifiedOn { get; set; }

		/* METHODS */

		public bool Save(Db db)
		{
			// Save first selects only the Path column for rows whose Path equals this item's Path.
			// It reuses that same where clause for the update, so the write targets the matching
			// rows.
			Sql sql = new Sql(db, SelsarexCleanupTbl.ToString());
			sql.AddField(SelsarexCleanupTbl.Path);
			sql.Where.And(SelsarexCleanupTbl.Path, SqlWhere.Operator.Equal, Path);
			
			try
			{
	             // add new entry
				if (sql.ExecuteRows().Rows.Count == 0)
				{
					Write(db);
				}
	             // update existing entry
				else
				{
					// Path is rewritten with its own value, while the four other listed fields
					// take the item's current Status, Type, IsMarkedForDeletion and ModifiedOn.
					Update(db, new List<Field>
						{
						SelsarexCleanupTbl.Path,
						SelsarexCleanupTbl.Status,
						SelsarexCleanupTbl.Type,
						SelsarexCleanupTbl.IsMarkedForDeletion,
						SelsarexCleanupTbl.ModifiedOn
						}, 
						sql.Where);
				}
				// Returns true after either branch. A DbException from the select, insert or
				// update yields false, while other exception types still propagate.
				return true;
			}
			catch (DbException)
			{                
				return false;
			}
		}

		/// <summary>
		/// Orders items by path with the culture-sensitive string compare. Throws if other is not a
		/// SelsarexCleanupItem, or if either Path is null.
		/// </summary>
		public int CompareTo(object other)
		{
			return Path.CompareTo(((SelsarexCleanupItem)other).Path);
		}
	}
}
