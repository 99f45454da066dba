using System.Collections.Generic;
using System.Windows.Markup;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;

using Alvovio.Diag.Tables;

using Alvovio.Help;
using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;


namespace Alvovio.Diag.Os
{
    [ContentProperty("Keys")]
    public class ScRegKeys : Collector
    {
        protected override bool AddNameToSource { get { return true; } }

        /// <summary>
        /// A list of registry keys
        /// </summary>
        public List<ScRegKey> Keys { get; private set; }
        /// <summary>
        /// adds groups to only this function
        /// of no use in the context of duplicate command
        ///  also implemented in ScRegKey, ScRegValues etc
        /// </summary>
        public List<string> Groups { get; set; }

        /// <summary>
        /// DO_NOT _EDIT
        /// </summary>
        public List<ViewRegKeyList> Views { get; set; } // 3), F

        Status _CmdStatus = Status.Prepared;

        #region constructors

        /// <summary>
        /// used by Deserializer to create a default  object before setting fields
        /// </summary>
        public ScRegKeys()
        {
            Groups = new List<string>();
            Keys = new List<ScRegKey>();
            Views = new List<ViewRegKeyList>();
        }
        #endregion

        /// <summary>
        /// All reads and group rows for this command are written inside one transaction.
        /// </summary>
        public override Status Run()
        {
            Sql.TransactionBegin(Db); //related to bug 334929

            RegistryCollector reg = new RegistryCollector(Db);
            reg.DisplayProgress = RegistryCollector.ProgressType.All;
            reg.ProgressController = ScriptProgress;
            ResetProgress(ProgressModeType.Percent, "GetReg_LT", 100, 1);

            foreach (ScRegKey item in Keys)
            {
                // The command's Groups are appended to each key's own Groups, so running Run twice
                // on the same object adds them twice.
                item.Groups.AddRange(Groups);
                item.CollectKey(reg);
            }

            ObjectName on = new ObjectName(this);
            foreach (ViewRegKeyList item in Views)
            {
                item.Write(Db);
            } // end foreach (ViewRegKeyList item in Views)

            Sql.TransactionEnd(Db);

            if (_CmdStatus == Status.Prepared)
            {
                _CmdStatus = Status.Completed_OK;
            }

            // Always reports Completed_OK; failures in single keys are swallowed in ScRegKey and
            // never reach this status.
            return Status.Completed_OK;
        }
    }

}
