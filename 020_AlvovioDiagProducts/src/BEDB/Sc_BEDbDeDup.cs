/*
 * Copies deduplication storage configuration rows for the machine named by the source database
 * into the local BEDB_PDDEConfigTbl, then publishes them as a grid view. Run stores the system
 * name in ServName, builds and runs the query and passes the rows to GetAndWriteData. That method
 * writes ServName into every inserted row, so it depends on Run having set the field first.
 * WriteViews follows, and each step logs its own exceptions.
 */
using System;

using Alvovio.Diag.Tables;

using System.Data;
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Products.BEDB
{
    public class Sc_BEDbDeDup : BEDbCmd
    {
        /// <summary>
        /// Left-joins Credential on the GUID held in the OST server's device row, so a
        /// configuration with no matching credential still returns, with a null AccountName. The
        /// WHERE condition uses no PDDE_Configuration column, so it keeps all configuration rows or
        /// none, depending only on the device-name lookup. All three {0} placeholders take the same
        /// quoted name.
        /// </summary>
        const string BEDBQuery = @"Select PDDE_Configuration.PDDEConfigurationID, PDDE_Configuration.PDDEConfigurationGuid, PDDE_Configuration.MediaServerID, PDDE_Configuration.OSTServerID, PDDE_Configuration.VirtualDiskID, PDDE_Configuration.StoragePath, PDDE_Configuration.DatabasePath, PDDE_Configuration.LogPath, PDDE_Configuration.LogRetentionDays, PDDE_Configuration.LogLevel, PDDE_Configuration.WarningThreshold, PDDE_Configuration.LowThreshold, PDDE_Configuration.VeryLowThreshold,PDDE_Configuration.NeedsCompaction, Credential.AccountName  from PDDE_Configuration left join Credential on Credential.CredentialGuid=(Select device.credentials from device where Device.DeviceID = pddE_configuration.OSTServerID) where lower('{0}')=(Select device.devicename from device where lower(device.devicename)=lower('{0}'))";
        /// <summary>
        /// Positions in BEDBQuery's select list, used to read each row by index.
        /// </summary>
        const int F_PDDEConfigurationID = 0;
        const int F_PDDEConfigurationGuid = 1;
        const int F_OSTServerID = 2;
        const int F_MediaServerID = 3;
        const int F_VirtualDiskID = 4;
        const int F_StoragePath = 5;
        const int F_DatabasePath = 6;
        const int F_LogPath = 7;
        const int F_LogRetentionDays = 8;
        const int F_LogLevel = 9;
        const int F_WarningThreshold = 10;
        const int F_LowThreshold = 11;
        const int F_VeryLowThreshold = 12;
        const int F_NeedsCompaction = 13;
        const int F_AccountName = 14;
        /// <summary>
        /// Set on each Run and read by GetAndWriteData for every row; if it is null, the query uses
        /// an empty name.
        /// </summary>
        string ServName;
        
        public override SdCmdTbl.Status Run()
        {
            //This should not happen.
            return SdCmdTbl.Status.Fail;
        }
        public override void Run(Db db, BEDB_Common BEDatbase)
        {
            try
            {
                ServName = BEDatbase._SystemName;
                // Doubles single quotes so the name stays one SQL literal, e.g. A'B becomes A''B.
                string sql = string.Format(BEDBQuery, (ServName ?? string.Empty).Replace("'", "''"));
                DataTable BEDBdt = Sql.ExecuteRows(BEDatbase, sql, DbException.Throw.Yes);
                GetAndWriteData(db, BEDBdt);
                WriteViews(db);
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this),
                     SdCmdLogTbl.EntryType.Error,
                     "Exception Caught: " + e.ToString()).Write(db);
            }
        }

        private void GetAndWriteData(Db BrileRoDb, DataTable BEDBdt)
        {
            try
            {

                foreach (DataRow r in BEDBdt.Rows)
                {
                    Sql<BEDB_PDDEConfigTbl> sql = new Sql<BEDB_PDDEConfigTbl>(BrileRoDb);
                    // Each (int) cast is a direct unbox that throws unless the value is exactly an
                    // Int32, as with a null. The catch below then logs the error and skips the
                    // remaining rows; rows already inserted stay.
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_PDDEConfigurationID_LTH, (int)r[F_PDDEConfigurationID]);
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_PDDEConfigurationGuid_LTH, r[F_PDDEConfigurationGuid].ToString());
                    // These read positions 2 and 3 by number; in BEDBQuery's select list, position
                    // 2 is MediaServerID and position 3 is OSTServerID.
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_MediaServerID_LTH, (int)r[2]);
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_OSTServerID_LTH, (int)r[3]);
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_VirtualDiskID_LTH, (int)r[F_VirtualDiskID]);
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_StoragePath_LTH, r[F_StoragePath].ToString());
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_DatabasePath_LTH, r[F_DatabasePath].ToString());
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_LogPath_LTH, r[F_LogPath].ToString());
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_LogRetentionDays_LTH, (int)r[F_LogRetentionDays]);
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_LogLevel_LTH, (int)r[F_LogLevel]);
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_WarningThreshold_LTH, (int)r[F_WarningThreshold]);
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_LowThreshold_LTH, (int)r[F_LowThreshold]);
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_VeryLowThreshold_LTH, (int)r[F_VeryLowThreshold]);
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_NeedsCompaction_LTH, (int)r[F_NeedsCompaction]);
                    // A null AccountName from the left join becomes an empty string here.
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_Credentials_LTH, r[F_AccountName].ToString());
                    // The same machine name is stored in every row, taken from the source rather
                    // than from the query result.
                    sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_ServerName_LTH, ServName);

                    sql.Insert(DbException.Throw.Yes);
                }
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this),
                     SdCmdLogTbl.EntryType.Error,
                     "Exception Caught: " + e.ToString()).Write(BrileRoDb);
            }
        }
        private void WriteViews(Db BrileRoDb)
        {
            try
            {
                // Selects all sixteen stored columns in their insert order.
                Sql sql = new Sql(BrileRoDb, BEDB_PDDEConfigTbl.ToString());
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_PDDEConfigurationID_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_PDDEConfigurationGuid_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_MediaServerID_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_OSTServerID_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_VirtualDiskID_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_StoragePath_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_DatabasePath_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_LogPath_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_LogRetentionDays_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_LogLevel_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_WarningThreshold_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_LowThreshold_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_VeryLowThreshold_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_NeedsCompaction_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_Credentials_LTH);
                sql.AddField(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_ServerName_LTH);

                new ScGridView(sql,
                    new ObjectName(this),
                    @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDB_LT\PDDE_LT").Write(BrileRoDb);
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this),
                     SdCmdLogTbl.EntryType.Error,
                     "Exception Caught: " + e.ToString()).Write(BrileRoDb);
            }
        }
    }

}
