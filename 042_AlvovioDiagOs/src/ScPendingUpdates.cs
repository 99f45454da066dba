/*
 * Records pending file operations and reboot flags into PendingUpdatesTbl inside one database
 * transaction, then defines two grid views over that table. Run creates the table, reads the
 * Session Manager PendingFileRenameOperations multi-string and the values under the Windows Update
 * RebootRequired key, and sends every row through CreatePendingUpdate. WriteView splits the rows
 * by whether Destination is empty, so the empty and not-present placeholder rows are listed with
 * pending deletions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvovio.Diag.Os
{
    public class ScPendingUpdates : Alvovio.Diag.Framework.Collector
    {
        /// <summary>
        /// Run
        /// </summary>
        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            // Table creation, every row write and both view definitions share this transaction, so
            // any exception that escapes them rolls all of it back and Run returns Failure.
            Framework.Sql.TransactionBegin(Db);
            try
            {
                PendingUpdatesTbl PendingUpdatesTblvar = new PendingUpdatesTbl();
                new Alvovio.Diag.Framework.CreateDb(Db).TableCreate(PendingUpdatesTblvar);

                ParseFileRenameRegistry();
                ParseAutoUpdate();

                WriteView();
                Framework.Sql.TransactionEnd(Db);
                return Alvovio.Diag.Tables.SdCmdTbl.Status.Success;
            }
            catch
            {
                Framework.Sql.TransactionRollBack(Db);
            }
            return Alvovio.Diag.Tables.SdCmdTbl.Status.Failure;
        }

        /// <summary>
        /// Get The PendingFileRenameOperations Value from Registry, parse it and continue.
        /// </summary>
        private void ParseFileRenameRegistry()
        {
            Alvovio.Diag.Os.RegistryCollector rc = new RegistryCollector(Db);
            try
            {
                // The value is read from the native HKLM view. When IsPresent is false no row is
                // written at all; an exception anywhere in this block is recorded by the catch
                // below as a not-present row instead.
                Alvovio.Diag.Os.StRegValue stVal = StRegValue.Lookup(Db, rc.CollectValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Session Manager", "PendingFileRenameOperations", Framework.SystemView.HklmNative));
                if (Alvovio.Diag.Os.StRegValueExtension.IsPresent(stVal))
                {
                    System.String[] stValItems = stVal.MultiString;
                    if (stValItems == null || stValItems.Length <= 0)
                    {
                        //Report Empty Data
                        CreatePendingUpdate("", "", "PendingFileRenameOperations value is empty");
                    }
                    else
                    {
                        // The items come in pairs: the even item is the source and the next one
                        // the destination. For example, items ["C:\a.tmp", "", "C:\b.new",
                        // "C:\b.dll"] give a Delete source row for a.tmp and an Update source file
                        // row from b.new to b.dll. Reading i + 1 for every even i needs an even
                        // item count.
                        for (int i = 0; i < stValItems.Length; i = i + 2)
                        {
                            CreatePendingUpdate(stValItems[i], stValItems[i + 1], "");
                        }
                    }
                }
            }
            catch
            {
                // Report Not Present
                CreatePendingUpdate("", "", "PendingFileRenameOperations value is not present");
            }
        }

        private void ParseAutoUpdate()
        {
            string strPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\WindowsUpdate\\Auto Update\\RebootRequired";
            Alvovio.Diag.Os.RegistryCollector rc = new RegistryCollector(Db);
            try
            {
                List<long> lstKvs = new List<long>();
                // CollectKeyValues returns a key handle and fills lstKvs with the ids of the key's
                // values; a zero handle or no values means nothing is written.
                long lHandle = rc.CollectKeyValues(strPath, Framework.SystemView.HklmNative, out lstKvs);
                if (lHandle != 0 && lstKvs.Count > 0)
                {
                    StRegValue stVal;
                    foreach (long lKv in lstKvs)
                    {
                        stVal = StRegValue.Lookup(Db, lKv);
                        // Each value name becomes the Destination, so these rows normally have a
                        // non-empty destination and show in the PendingReboot view.
                        CreatePendingUpdate("", stVal.Name, "Application requires reboot");
                    }
                }
            }
            catch
            {
            }
        }


        private void CreatePendingUpdate(string Source, string Destination, string UpdateType)
        {
            string strThisUpdateType;
            // An explicit UpdateType always wins; otherwise an empty destination means deletion,
            // as in rename operations. Both UpdateType and Destination must be non-null because
            // their Length is read.
            if (UpdateType.Length > 0)
            {
                strThisUpdateType = UpdateType;
            }
            else if (Destination.Length > 0)
            {
                strThisUpdateType = "Update source file";
            }
            else
            {
                strThisUpdateType = "Delete source";
            }
            PendingUpdates pu = new PendingUpdates(Source, Destination, strThisUpdateType);
            pu.Write(Db);
        }

        /// <summary>
        /// Create the Views
        /// </summary>
        private void WriteView()
        {
            Framework.Sql sqlPendingDel = new Framework.Sql(Db, Alvovio.Diag.Os.PendingUpdatesTbl.ToString());
            sqlPendingDel.AddFields(new Alvovio.Diag.Framework.Field[] { PendingUpdatesTbl.Source_LTH, PendingUpdatesTbl.Destination_LTH, PendingUpdatesTbl.UpdateType_LTH });
            // Rows with an empty Destination form the PendingDelete view, including the empty and
            // not-present placeholder rows.
            sqlPendingDel.Where.And<string>(PendingUpdatesTbl.Destination_LTH, Framework.SqlWhere.Operator.Equal, "");
            Alvovio.Diag.Framework.SdvView svObj = new Alvovio.Diag.Framework.ScGridView(sqlPendingDel, new Alvovio.Diag.Framework.ObjectName(this), "Os_LT\\ScheduledTasksPendingChanges_LT\\PendingDelete_LT");
            svObj.Write(Db);


            Framework.Sql sqlPendingReboot = new Framework.Sql(Db, Alvovio.Diag.Os.PendingUpdatesTbl.ToString());
            sqlPendingReboot.AddFields(new Alvovio.Diag.Framework.Field[] { PendingUpdatesTbl.Source_LTH, PendingUpdatesTbl.Destination_LTH, PendingUpdatesTbl.UpdateType_LTH });
            // This is the complementary filter, so each written row shows in one of the two views.
            sqlPendingReboot.Where.And<string>(PendingUpdatesTbl.Destination_LTH, Framework.SqlWhere.Operator.NotEqual, "");
            Alvovio.Diag.Framework.SdvView svObj1 = new Alvovio.Diag.Framework.ScGridView(sqlPendingReboot, new Alvovio.Diag.Framework.ObjectName(this), "Os_LT\\ScheduledTasksPendingChanges_LT\\PendingReboot_LT");
            svObj1.Write(Db);


        }

    }
}
