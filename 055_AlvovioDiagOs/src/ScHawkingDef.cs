/*
 * Collects definition-folder data for one definition type into the database. Run refuses the
 * ForSupport mode and resets progress. Then, inside one transaction, it builds the HawkingDef
 * subclass for DefType and hands it Db and a shared FileInfoCollector. Only if that definition is
 * installed does it collect the base folder and then the current definitions. OnDeleteFromDb
 * removes the same type's data through SyvenorDefDelete.
 */
using System;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Os
{
	public class ScHawkingDef : Collector
	{
		private HawkingDef _HawkingDef;
		private FileInfoCollector _FileCollect;

		#region public properties
		protected override bool AddNameToSource { get { return true; } }

		public enum Type { Quick, ForSupport }

		public SyvenorDefTbl.Type DefType { get; set; }
		public Type CollectionType { get; set; }
		#endregion

		#region public methods

		/// <summary>
		/// Only Run assigns this field, so a Run that finishes returns SUCCESS.
		/// </summary>
		private SdCmdTbl.Status _CmdStatus = SdCmdTbl.Status.INPROGRESS;

		/// <summary>
		/// Run method - runs the script and gathers register keys, directory structure and files
		/// </summary>
		/// <returns>.Status</returns>
		public override SdCmdTbl.Status Run()
    {
      if (CollectionType == Type.ForSupport)
      {
        throw new Exception("As of 4/1/2015 no code/xaml is using ForSupport.  Before using ForSupport, this and SyvenorDefDelete must be refactored to support Quick and ForSupport for supporting the Autofix code.");
      }

			ResetProgress(ProgressModeType.SpecificTotal, (LtStringEx)"CollectingDefinitionFileHashes_LT", 100, 1);

			Sql.TransactionBegin(Db);

			// Get sha1 on all def folders
			FileInfoCollector dirSigCollect = new FileInfoCollector(Db);
			_FileCollect = new FileInfoCollector(Db);

			// Db, FileCollect and Type are set before IsDefInstalled and the Collect calls because
			// those calls read them; SyvenorDataVirusDefs32.IsDefInstalled, for one, reads Db.
			_HawkingDef = HawkingDef.Create(DefType);
			_HawkingDef.Db = Db;
			_HawkingDef.FileCollect = _FileCollect;
			_HawkingDef.Type = DefType;

			// A definition that is not installed writes nothing here, yet Run still ends with
			// SUCCESS.
			if (_HawkingDef.IsDefInstalled())
			{
				_HawkingDef.CollectBaseDefFolder();

				_HawkingDef.CollectCurrentDefs(ScriptProgress);
			}

			Sql.TransactionEnd(Db);

			if (_CmdStatus == SdCmdTbl.Status.INPROGRESS)
				_CmdStatus = SdCmdTbl.Status.SUCCESS;

			return _CmdStatus;
		}

    public override SdCmdTbl.Status OnDeleteFromDb()
    {
      if (CollectionType == Type.ForSupport)
        throw new Exception("As of 4/1/2015 no code/xaml is using ForSupport.  Before using ForSupport, this and SyvenorDefDelete must be refactored to support Quick and ForSupport for supporting the Autofix code.");

      // Deletion is handed to SyvenorDefDelete, which runs its own transaction.
      return new Alvovio.Diag.Os.SyvenorDefDelete(Db).Delete(DefType);
    }

		#endregion
	}
}
