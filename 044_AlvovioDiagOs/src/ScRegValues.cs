/*
 * Collects, re-registers or deletes a list of registry values. Run opens a transaction and shares
 * one RegistryCollector that reports value progress. It appends the command-level Groups to each
 * ScRegValue's own Groups, then has each value expand its path and collect it. OnDuplicateCmd
 * reads values that are already stored instead of collecting them. OnDeleteFromDb removes stored
 * entries for every expanded path. Each of these walks Values in list order.
 */
using System.Collections.Generic;
using System.Windows.Markup;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;

using Alvovio.Diag.Tables;

using Alvovio.Help;
using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;


namespace Alvovio.Diag.Os
{
    [ContentProperty("Values")]
    public class ScRegValues : Collector
    {
        protected override bool AddNameToSource { get { return true; } }

        /// <summary>
        /// a list of Registry Values
        /// Required 
        /// </summary>
        public List<ScRegValue> Values { get; private set; } //1), B  / required
        /// <summary>
        /// see undefined order of operation in ScRegValue
        /// </summary>
        public List<string> Groups { get; set; } // 2), C

        /// <summary>
        /// DO_NOT_EDIT
        /// </summary>
        public List<ViewRegKeyList> Views { get; set; } // 3), F

        Status _CmdStatus = Status.Prepared;

        #region constructors

        /// <summary>
        /// used by Deserializer to create a default  object before setting fields
        /// </summary>
        public ScRegValues()
        {
            Groups = new List<string>();
            Values = new List<ScRegValue>();
        }
        #endregion

        protected override void OnDuplicateCmd(Db db)
        {
            foreach (ScRegValue value in Values)
            {
                // No RegistryCollector is used here: ReadAndRegister looks values up by path in db
                // and registers them with status DataCollected.
                value.ReadAndRegister(db, this);
            }
        }

        public override Status Run()
        {
            Sql.TransactionBegin(Db); //related to bug 334929

            RegistryCollector reg = new RegistryCollector(Db);
            reg.DisplayProgress = RegistryCollector.ProgressType.Values;
            reg.ProgressController = ScriptProgress;
            ResetProgress(ProgressModeType.Percent, "GetReg_LT", 100, 1);

            foreach (ScRegValue value in Values)
            {
                // The groups must be appended before CollectValue, because the value tags every
                // uid it gathers with its Groups list during collection.
                value.Groups.AddRange(Groups);
                value.CollectValue(reg as RegistryCollector, this);
            }

            Sql.TransactionEnd(Db);

            if (_CmdStatus == Status.Prepared)
            {
                _CmdStatus = Status.Completed_OK;
            }

            return Status.Completed_OK;
        }

        public override Status OnDeleteFromDb()
        {
            Sql.TransactionBegin(Db);
            {
                foreach (ScRegValue value in Values)
                {
                    // Each value expands its own path with the same % wildcards used in collection
                    // and deletes every match in its SystemView.
                    value.DeleteValueFromDb(this);
                }
            }
            Sql.TransactionEnd(Db);
            return Status.Completed_OK;
        }
    }
}
