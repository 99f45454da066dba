using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products.BEDB {
    /// <summary>
    /// Lets markup place BEDbCmd child elements straight into BEDB_Commands without naming the
    /// property.
    /// </summary>
    [System.Windows.Markup.ContentProperty("BEDB_Commands")]
    public class ScBEDB : Collector {

        private SdCmdTbl.Status _CmdStatus = SdCmdTbl.Status.Idle;

        private BEDB_Common BE_Database;
        protected override bool AddNameToSource { get { return true; } }

        /// <summary>
        /// List of Backup Exec Database commands
        /// </summary>
        public List<BEDbCmd> BEDB_Commands { get; private set;}

        /// <summary>
        /// Constructor
        /// </summary>
        public ScBEDB() {
            // Starts empty so markup can add commands; with no commands, Run still ends as Passed.
            BEDB_Commands  = new List<BEDbCmd>();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ScBEDB() {

        }

        /// <summary>
        /// Command execution
        /// </summary>
        public override SdCmdTbl.Status Run() {
            try {
                // Put everything inside a transaction so that we can speed up insertions
                Sql.TransactionBegin(Db);
                CmdLogEntry cle;

                // One connection object is shared by every command and disposed once the loop
                // ends, so it lives only for this Run.
                using (BE_Database = new BEDB_Common()) {
                    // Run all BE db commands
                    foreach (BEDbCmd bedbCmd in BEDB_Commands) {
                        // Each command is caught on its own, so one failure is logged and the
                        // remaining commands still run.
                        try {
                            bedbCmd.Run(Db, BE_Database);
                        } catch (Exception e) {
                            cle = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + e.ToString());
                            Log(cle);
                        }
                    }
                }

                // If command status idle -> passed
                if (this._CmdStatus == SdCmdTbl.Status.Idle) this._CmdStatus = SdCmdTbl.Status.Passed;

                Sql.TransactionEnd(Db);
            } catch (Exception e) {
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + e.ToString()));
            }

            // Per-command errors are only logged and never change the status, so a run with failed
            // commands still returns Passed.
            return _CmdStatus;
        }
    }
}
