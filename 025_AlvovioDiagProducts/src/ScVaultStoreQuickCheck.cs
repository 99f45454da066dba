/*
 * Writes a plain-text vault store health report to a temporary file and collects it into the
 * diagnostic Db. Run opens the EV SQL connection and the output file, writes directory schema
 * versions through GetEVDirQuickCheck, then opens each vault store database listed in
 * VaultStoreEntry in turn and appends item counts through GetVaultStoreInfo, before closing and
 * collecting the file. The fields share the directory connection and the file writer between these
 * methods. GetVaultStoreInfo temporarily repoints the writer's SQLDB at the vault store connection
 * and restores the directory connection afterwards.
 */
using System;
using System.Data;
using System.Windows;
using System.IO;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class ScVaultStoreQuickCheck : Collector
    {
        /// <summary>
        /// Owns the open output file from OpenFile until CloseFile; every helper appends through
        /// it.
        /// </summary>
        SqlScriptCollector SqlCollector;
        /// <summary>
        /// Connection to the directory database; also the one GetVaultStoreInfo restores on
        /// SqlCollector.SQLDB after each vault store.
        /// </summary>
        CommonDb SqlDb;
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status ret = SdCmdTbl.Status.Succeeded;
            try
            {
                SqlDb = EVUtils.GetSqlDb(Db);

                if (SqlDb == null)
                {
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Not able to connect to database").Write(Db);
                    return SdCmdTbl.Status.Failed;
                }

                SqlCollector = new SqlScriptCollector(SqlDb, Db);

                string outputFilePath = Path.Combine(App.Current.PrivateTempDir, "VaultStore QuickCheck.txt");

                // If the report file cannot be opened, nothing else runs.
                if (!SqlCollector.OpenFile(outputFilePath))
                {
                    return SdCmdTbl.Status.Failed;
                }

                // A directory check failure only adds a note; the vault store section still runs.
                if (!GetEVDirQuickCheck())
                    SqlCollector.AppendToFile("EV Directory Quick Check could not determine Schema Versions...");
                
                DataTable VStoreDT = Sql.ExecuteRows(SqlDb, "Select DatabaseName, SchemaVersion from dbo.VaultStoreEntry", DbException.Throw.Exception);
                // With no vault stores listed, Run returns NotApplicable before the file is closed
                // or collected, so no report is gathered.
                if (VStoreDT == null || VStoreDT.Rows.Count <= 0)
                    return SdCmdTbl.Status.NotApplicable;


                // Each row supplies a vault store database name and the schema version recorded
                // for it in the directory.
                foreach (DataRow r in VStoreDT.Rows)
                {
                    GetVaultStoreInfo(r[0].ToString(), r[1].ToString());
                }

                SqlCollector.CloseFile();

                SqlCollector.CollectFile(outputFilePath, @"DataByApplication_LT\Alvovio_LT\EV_LT\VaultStoreQuickCheck_LT", null, null);
   
                return ret;
            }
            catch (Exception e)
            {
                ret = SdCmdTbl.Status.Error;
                // Errors are logged with the message and inner exception and turn the result into
                // Error rather than Failed.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message + " " + e.InnerException).Write(Db);
            }
            return ret;
        }

    
        /// <summary>
        /// Appends one vault store's section: schema versions, counts of JournalArchive items not
        /// yet index-committed or backed up, the WatchFile count and, when the dumpster is enabled,
        /// counts of pending deletions per 30-day window. A database that cannot be opened is
        /// skipped with nothing written.
        /// </summary>
        void GetVaultStoreInfo(string VaultStoreDBName, string VS_DB_Schema)
        {
            // A separate connection per vault store, opened on the same server as the directory
            // database.
            CommonDb vsDb = new CommonDb(Alvovio.Help.DBType.eMSSQL);
            try
            {

                try
                {
                    vsDb.Open(SqlDb.DataSource, VaultStoreDBName, null, null);

                    if (vsDb == null || !vsDb.IsConnectionOpen)
                    {
                        return;
                    }
                }
                catch
                {
                    return;
                }

                // While this points at the vault store, the directory queries below still pass
                // SqlDb explicitly.
                SqlCollector.SQLDB = vsDb;

                SqlCollector.AppendToFile("Vault Store information begins ...");
                SqlCollector.AppendNewLine();

                SqlCollector.AppendToFile("Vault Store Database: " + VaultStoreDBName);

                // This reads DirectoryEntry from SqlDb's own default database, unlike
                // GetEVDirQuickCheck, which names EnterpriseVaultDirectory explicitly.
                string EVDB_Schema = Sql.ExecuteScalar<string>(SqlDb, "SELECT TOP(1) SchemaVersion FROM dbo.DirectoryEntry");
                SqlCollector.AppendToFile("EnterpriseVaultDirectory Database Schema Version: " + EVDB_Schema);

                if (!String.IsNullOrEmpty(VS_DB_Schema))
                    SqlCollector.AppendToFile(string.Format("Vault Store Database ' {0} ' Schema Version: ' {1}", VaultStoreDBName, VS_DB_Schema));
                else
                {
                    SqlCollector.AppendToFile("Schema Version not available for Vault Store Database " + VaultStoreDBName);
                }
                SqlCollector.AppendNewLine();

                int IndexCommit0;
                int BackupComplete0;

                // Count items in Journal Archive with IndexCommited = 0 and 
                // Backup Complete = 0
                IndexCommit0 = Sql.ExecuteScalar<int>(vsDb, "SELECT COUNT (*) FROM JournalArchive WHERE IndexCommited = 0");
                SqlCollector.AppendToFile("Count of items in JournalArchive with IndexCommited = 0: " + IndexCommit0);


                BackupComplete0 = Sql.ExecuteScalar<int>(vsDb, "SELECT COUNT (*) FROM JournalArchive WHERE BackupComplete = 0");
                SqlCollector.AppendToFile("Count of items in JournalArchive with BackupComplete = 0: " + BackupComplete0);

                int WatchFilesCount;
                WatchFilesCount = Sql.ExecuteScalar<int>(vsDb, "SELECT COUNT(*) FROM WatchFile");
                SqlCollector.AppendToFile("Count of items in the WatchFile Table: " + WatchFilesCount);
                SqlCollector.AppendNewLine();


                // Count of Dumpster items to be deleted.
                int DumpsterEnabled;
                // Only a DumpsterEnabled value of exactly 1 produces the dumpster section.
                DumpsterEnabled = Sql.ExecuteScalar<int>(SqlDb, "SELECT DumpsterEnabled FROM EnterpriseVaultDirectory.dbo.SiteEntry");
                if (DumpsterEnabled == 1)
                {
                    SqlCollector.AppendToFile("Count of items to delete from the Dumpster:");
                    // The script sets a cutoff date at today (UTC) minus DumpsterPeriod days as
                    // yyyy.mm.dd text (style 102), so string comparison orders dates correctly. It
                    // then selects once per 30-day window going back from that cutoff, stopping
                    // when Delta1 reaches 360, which gives twelve result sets. For example, with
                    // DumpsterPeriod 30 the first window runs from 60 to 30 days ago. BETWEEN is
                    // inclusive, so a boundary date is counted in two adjacent windows. Items on
                    // hold are excluded through the left join.
                    DataSet ds = Sql.ExecuteDataSet(vsDb, @"DECLARE @DumpsterPeriod int SET @DumpsterPeriod = (SELECT DumpsterPeriod FROM EnterpriseVaultDirectory.dbo.SiteEntry)
DECLARE @DumpsterAge nvarchar(10) SELECT @DumpsterAge = (CONVERT(nvarchar (10), (DATEADD(dd, -@DumpsterPeriod, GETUTCDATE())), 102))
print @DumpSterAge
DECLARE @Delta1 int SET @Delta1 = 0
DECLARE @Delta2 int SET @Delta2 = 30
LOOPING1:
DECLARE @DumpsterAge1 nvarchar(10) SET @DumpsterAge1 = (CONVERT(nvarchar(10), (DATEADD(dd, -@Delta1, @DumpsterAge)), 102))
DECLARE @DumpsterAge2 nvarchar(10) SET @DumpsterAge2 = (CONVERT(nvarchar(10), (DATEADD(dd, -@Delta2, @DumpsterAge)), 102))
SELECT @DumpSterAge1, @DumpsterAge2, COUNT (jd.SavesetID)
FROM JournalDelete jd
JOIN Saveset ss ON ss.ArchivePointIdentity = jd.ArchivePointIdentity AND ss.IndexSeqNo = jd.ItemSeqNo
LEFT JOIN HoldSaveset hss ON hss.SavesetIdentity = ss.SavesetIdentity
WHERE jd.DeletionStatus = 0 AND hss.SavesetIdentity IS NULL
AND CONVERT(nvarchar(10), jd.DeletionDate, 102) BETWEEN @DumpsterAge2 AND @DumpsterAge1
SET @Delta1 = @Delta1 + 30
SET @Delta2 = @Delta2 + 30
IF @Delta1 >= 360 GOTO DONE1
GOTO LOOPING1
DONE1:", DbException.Throw.Exception);

                    // No result sets means no window lines are written for this store.
                    if (ds == null || ds.Tables.Count <= 0)
                    {
                        return;
                    }
                    string ld;
                    foreach (DataTable dt in ds.Tables)
                    {
                        if (dt.Rows != null && dt.Rows.Count > 0)
                        {
                            // Each result set holds one row: the newer window date, the older one
                            // and the count, so the line reads from the newer date to the older.
                            ld = string.Format("Count of Dumpster items between {0} and {1}: {2}", dt.Rows[0][0].ToString(), dt.Rows[0][1].ToString(), dt.Rows[0][2].ToString());
                            SqlCollector.AppendToFile(ld);
                        }
                    }

                    SqlCollector.AppendNewLine();


                }
                SqlCollector.SQLDB = SqlDb;
                
            }
            catch 
            {
                // On any failure the writer is pointed back at the directory connection so later
                // stores and the file writes keep working from the same state.
                SqlCollector.SQLDB = SqlDb;
            }

        }


        /// <summary>
        /// Writes three schema versions read from fully qualified EnterpriseVaultDirectory objects.
        /// It returns false if any query throws, after logging the error; lines already appended
        /// stay in the file.
        /// </summary>
        bool GetEVDirQuickCheck()
        {
            bool ret = false;
            try
            {
                SqlCollector.AppendToFile("EnterpriseVaultDirectory information begins ...");
                
                string EVDB_Schema = Sql.ExecuteScalar<string>(SqlDb, "SELECT TOP(1) SchemaVersion FROM EnterpriseVaultDirectory.dbo.DirectoryEntry");
                SqlCollector.AppendToFile("EnterpriseVaultDirectory Database Schema Version: " + EVDB_Schema);

                string EVVSG_Schema = Sql.ExecuteScalar<string>(SqlDb, "SELECT TOP(1) SchemaVersion FROM EnterpriseVaultDirectory.dbo.view_VaultStoreEntry_VaultStoreGroup");
                SqlCollector.AppendToFile("EnterpriseVaultDirectory Database Schema Version: " + EVVSG_Schema);

                string EVFPCDB_Schema = Sql.ExecuteScalar<string>(SqlDb, "SELECT TOP(1) FPCDBSchemaVersion FROM EnterpriseVaultDirectory.dbo.view_VaultStoreGroup_FPCDB");
                SqlCollector.AppendToFile("EnterpriseVaultDirectory Database Schema Version: " + EVFPCDB_Schema);

                ret = true;
            }
            catch(Exception e)
            {
                ret = false;
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message + " " + e.InnerException).Write(Db);
            }
            return ret;
    }
    }
}
