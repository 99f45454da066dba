/*
 * Collects registry key permissions for each listed key inside one database transaction. Run
 * builds a single RegistryCollector and passes it to each ScRegKeyPerm in list order. Each
 * ScRegKeyPerm expands its path with % wildcards and records permissions in the native view, the
 * WOW6432 view, or both. Run returns Completed_OK unconditionally, because each key catches its
 * own exceptions.
 */
using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;


namespace Alvovio.Diag.Os
{
    // ScRegKeys --> ScRegKeyPermissions
    #region type ScRegKeysPerm
    /// <summary>
    /// Collect registry key permissions
    /// </summary>
    [ContentProperty("Keys")]
    public class ScRegKeysPerm : Collector
    {
        protected override bool AddNameToSource { get { return true; } }

        /// <summary>
        /// list of registry keys
        /// </summary>
        public List<ScRegKeyPerm> Keys 
        { 
            get; 
            private set; 
        } // 1), D / required
        
        Status _CmdStatus = Status.Prepared;

        #region constructors

        // constructors

        public ScRegKeysPerm()
        {
            Keys = new List<ScRegKeyPerm>();
        }

        #endregion

        public override Status Run()
        {
            Sql.TransactionBegin(Db); //related to bug 334929

            RegistryCollector reg = new RegistryCollector(Db);
            // Keys, unlike the All used by ScRegKeys and the Values used by ScRegValues, selects
            // key-level progress reporting for this collector.
            reg.DisplayProgress = RegistryCollector.ProgressType.Keys;
            reg.ProgressController = ScriptProgress;

            foreach (ScRegKeyPerm item in Keys)
            {
                item.CollectKey(reg);
            }

            Sql.TransactionEnd(Db);

            if (_CmdStatus == Status.Prepared)
            {
                _CmdStatus = Status.Completed_OK;
            }

            return Status.Completed_OK;
        }
    }
    #endregion
} // end ns
