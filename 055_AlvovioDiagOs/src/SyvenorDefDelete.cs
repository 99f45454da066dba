using System;
using System.Collections.Generic;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.DataCollector.FileSys;

namespace Alvovio.Diag.Os
{
	/// <summary>
	/// Deletes def folder and herirarchy.
	/// </summary>
	public class SyvenorDefDelete
	{
		#region private vars

		private readonly Db _Db;
		private HawkingDef _Def = null;
		private SdCmdTbl.Status _Status = SdCmdTbl.Status.SUCCESS;

		#endregion

		/// <summary>
		/// Instantiates the object
		/// </summary>
		/// <param name="db">Database object</param>
		public SyvenorDefDelete(Db db)
		{
			this._Db = db;
		}

		/// <summary>
		/// Deletes Def folder and all it subfolders/files
		/// </summary>
		/// <param name="defType">Definition type</param>
		/// <returns>Command status</returns>
		public SdCmdTbl.Status Delete(SyvenorDefTbl.Type defType)
		{
			Sql.TransactionBegin(_Db);
			try
			{

			this._Def = HawkingDef.Create(defType);
			this._Def.Db = _Db;
			this._Def.Type = defType;

			// Returns early when no stored definition exists.
			if (!this._Def.Read(_Db, defType))
				return SdCmdTbl.Status.SUCCESS;  // Nothing to delete.

			var subDirList = new List<SyvenorDefDir>();
			// Only subdirectories of the requested type are removed.
			subDirList = this._Def.SubDirList.FindAll(p => p.DefType == defType);

			new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Debug, "_Def.Dir for " + defType + " is " + this._Def.Dir.NativePath);

			if (subDirList.Count > 0)
			{
				foreach (var subDir in subDirList)
				{
          subDir.DeleteFromDb(_Db);
				}
			}
			else
			{
				// With no matching subdirectories, registry rows for this type are deleted
				// directly; the result is only logged.
				bool deleted = new Sql<SyvenorDefRegTbl>(_Db).TryDelete(new SqlWhere().And(SyvenorDefRegTbl.DefTypeIFK, SqlWhere.Operator.EQ, (int)this._Def.Type));
				new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Debug, "Delete from SyvenorDefRegTbl for " + defType + "  " + deleted + " ");
			}

			// Runs in both branches, so the folder tree and its SyvenorDefTbl row go whether or
			// not subdirectories existed.
			DeleteDefDir();

			return _Status;
			}
			finally
			{
				Sql.TransactionEnd(_Db);
			}
		}

		private void DeleteDefDir()
		{
			if (this._Def.Dir == null)
				return;

			var defDirDelete = new DirDelete(_Db);
			defDirDelete.Delete(this._Def.Dir);
		
			var defFolder = new Sql<SyvenorDefTbl>(_Db);
			// Removes only the row matching both this folder and this definition type.
			defFolder.TryDelete(new SqlWhere()
				.And(SyvenorDefTbl.DirUidFK, SqlWhere.Operator.EQ, _Def.Dir.UID)
        .And(SyvenorDefTbl.DefTypeI, SqlWhere.Operator.EQ, (int)this._Def.Type));
		}
	}
}
