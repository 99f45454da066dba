/*
 * Copies a fixed list of directory tables from the product's SQL database into the collected
 * output through a SqlTableCollector, in the order listed. A missing database connection returns
 * Error before anything is collected. Any exception during collection is written to the command
 * log and also returns Error.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    [Serializable]
    public class ScVaultStoreScan : Collector
    {
        /// <summary>
        /// Gets a user friendly message of the operation being performed.
        /// </summary>
        public override string ProgressOperation
        {
            get { return "ScVaultStoreScan_LT"; }
        }

        private bool IsEV10
        {
            get;
            set;
        }

        /// <summary>
        /// Runs this collector.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            try
            {

                // Validate DB connection.
                CommonDb commonDb = EVUtils.GetSqlDb(Db);
                // Returned without a command-log entry, since no exception has occurred.
                if (commonDb == null) return SdCmdTbl.Status.Error;

                // Collect tables.
                SqlTableCollector sqlTableCollector = new SqlTableCollector(commonDb, Db, ForProduct);

                // Tables collected before an exception stay collected; the tables after it in the
                // list are skipped.
                sqlTableCollector.CollectTable("dbo.PolicyEntry");
                sqlTableCollector.CollectTable("dbo.FilterEntry");
                sqlTableCollector.CollectTable("dbo.ExtendedSetting");

                sqlTableCollector.CollectTable("dbo.VaultStoreEntry");
                sqlTableCollector.CollectTable("dbo.SiteEntry");
                sqlTableCollector.CollectTable("dbo.DirectoryEntry");
                sqlTableCollector.CollectTable("dbo.ComputerEntry");

                sqlTableCollector.CollectTable("dbo.StorageServiceEntry");
                sqlTableCollector.CollectTable("dbo.PartitionEntry");

                sqlTableCollector.CollectTable("dbo.DnaPolicySettingsEntry");


            
                sqlTableCollector.CollectTable("dbo.Task");

               

                sqlTableCollector.CollectTable("dbo.ShoppingServiceEntry");
              
                // Only these four columns of SettingType are collected, not the whole table.
                List<string> settingColumns = new List<string>() { 
                    "settingTypeId", "settingDataType", "settingDisplayName", "settingBounds"
                    };

                sqlTableCollector.CollectTable("dbo.SettingType", settingColumns);

              
                return SdCmdTbl.Status.Ok;
            }
            catch (Exception ex)
            {
                // Mark command as corrupted in command log.
                (new CmdLogEntry(Source, SdCmdLogTbl.EntryType.ExpectedOther, ex.Message)).Write(Db);
            }
            return SdCmdTbl.Status.Error;
        }





    }
}
