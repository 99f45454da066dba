/*
 * Copies the backup-to-disk device settings of one machine from the source database into the local
 * BEDB_BtoDTbl table, then publishes that table as grid views. Run calls GetAndWriteData, which
 * finds the machine's devices and runs a second query for each one, inserting one local row per
 * result row. WriteViews runs next. Each step catches and logs its own exceptions, so the views
 * are still written after a failed read, covering whatever rows were stored.
 */
using System;
using System.Data;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products.BEDB
{
    public class Sc_BEDbBtoD : BEDbCmd
    {
        /// <summary>
        /// Finds backup-to-disk devices whose MachineDevice row points to the machine matched by
        /// case-insensitive name; {0} and {2} take the two device-type codes and {1} the quoted
        /// machine name.
        /// </summary>
        const string QUERY_BTOD_DEV = @"SELECT Device.DeviceName, Device.DeviceState, Device.DeviceID, Device.DeviceGuid, MachineDevice.MachineDeviceID from Device JOIN MachineDevice ON MachineDevice.MachineDeviceID = Device.DeviceID where Device.DeviceType={0} and (MachineDevice.MachineID=(select device.deviceid from device where lower(device.devicename)=lower('{1}') and Device.DeviceType={2}))";

        /// <summary>
        /// All three tables are filtered by the same device ID with no other join condition, so the
        /// result has one row per combination: one MachineDevice row, one BackupToDisk row and two
        /// folder rows give two rows and two inserts.
        /// </summary>
        const string QUERY_BTOD_DATA = @"SELECT MachineDevice.SCSIPort, MachineDevice.SCSIBUS, MachineDevice.SCSITARGET, MachineDevice.SCSILUN, BackupToDisk.MaxFileMegabytes, BackupToDisk.MaxBackupSets, BackupToDisk.ReservedDiskMegabytes, BackupToDisk.BackupToDiskFeatures, BackupToDiskFolder.FolderPath, BackupToDiskFolder.MaxConcurrentAccess, BackupToDisk.BackupToDiskProperties from MachineDevice, BackupToDisk, BackupToDiskFolder where (MachineDeviceID={0}) and (BackupToDiskFolder.BackupToDiskID={0}) and (BackupToDisk.BackupToDiskID={0})";

        /// <summary>
        /// Positions in QUERY_BTOD_DEV's select list; they must change along with that list.
        /// </summary>
        const int FDevName = 0;
        const int FDevState = 1;
        const int FDevID = 2;
        const int FDevGuid = 3;

        /// <summary>
        /// Positions in QUERY_BTOD_DATA's select list.
        /// </summary>
        const int dPort = 0;
        const int dBus = 1;
        const int dTar = 2;
        const int dLun = 3;
        const int dMFMB = 4;
        const int dMBS = 5;
        const int dReserv = 6;
        const int dFeature = 7;
        const int dPath = 8;
        const int dMCA = 9;
        const int dProp = 10;

        /// <summary>
        /// Does nothing and reports Fail; the work is done only by the overload that receives both
        /// databases.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            //This should not happen.
            return SdCmdTbl.Status.Fail;
        }
        public override void Run(Db db, BEDB_Common BEDatbase)
        {
            try
            {
                // Runs before WriteViews so the views include the rows just inserted.
                GetAndWriteData(db, BEDatbase);
                WriteViews(db);
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this),
                     SdCmdLogTbl.EntryType.Error,
                     "Exception Caught: " + e.ToString()).Write(db);
            }
        }
        private void GetAndWriteData(Db BrileRoDb, BEDB_Common _BEDatabase)
        {
            try
            {
                // Doubles single quotes so the name stays one SQL literal, e.g. A'B becomes A''B;
                // a null name is treated as empty.
                string sql = string.Format(QUERY_BTOD_DEV, BEDB_Common.DEVICE_TYPE_BACKUP_TO_DISK, (_BEDatabase._SystemName ?? string.Empty).Replace("'", "''"), BEDB_Common.DEVICE_TYPE_MACHINE);
                DataTable BEDBdt = Sql.ExecuteRows(_BEDatabase, sql, DbException.Throw.Yes);

                foreach (DataRow r in BEDBdt.Rows)
                {

                    string DevName = Convert.ToString(r[FDevName]);
                    string DevGuid = Convert.ToString(r[FDevGuid]);
                    // Convert.ToUInt32 throws on a null column value, which stops the loop for
                    // every remaining device; the catch below logs it and rows already inserted
                    // stay.
                    uint DevState = Convert.ToUInt32(r[FDevState]);
                    uint DevID = Convert.ToUInt32(r[FDevID]);
                    sql = string.Format(QUERY_BTOD_DATA, DevID);
                    DataTable BEDBdataRows = Sql.ExecuteRows(_BEDatabase, sql, DbException.Throw.Yes);

                    foreach (DataRow dataRow in BEDBdataRows.Rows)
                    {
                        Sql<BEDB_BtoDTbl> isql = new Sql<BEDB_BtoDTbl>(BrileRoDb);
                        // Each inserted row gets its own value from a separate SdGuid.Guid() call.
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_BtoDUID_LTH,
                            SdGuid.Guid());
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_DevName_LTH,
                            DevName);
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_DevPath_LTH,
                            Convert.ToString(dataRow[dPath]));
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_MaxFileSz_LTH,
                            Convert.ToInt32(dataRow[dMFMB]));
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_MaxBUSets_LTH,
                            Convert.ToInt32(dataRow[dMBS]));
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_DiskReserve_LTH,
                            Convert.ToInt32(dataRow[dReserv]));
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_MaxConcurrent_LTH,
                            Convert.ToInt32(dataRow[dMCA]));
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_Paused_LTH,
                            IsDeviceStatePaused(DevState));
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_Enabled_LTH,
                            IsDeviceStateEnabled(DevState));
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_BtoDType_LTHD,
                            FeatureToType(Convert.ToUInt32(dataRow[dFeature])));
                        // Joins the SCSI parts with colons, e.g. port 2, bus 0, target 1, LUN 0
                        // gives 2:0:1:0; a null part becomes empty.
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_SCSIAddr_LTH,
                            string.Format("{0}:{1}:{2}:{3}",
                            Convert.ToString(dataRow[dPort]),
                            Convert.ToString(dataRow[dBus]),
                            Convert.ToString(dataRow[dTar]),
                            Convert.ToString(dataRow[dLun])));
                        // Stores the numeric ID and the GUID text together, e.g. ID 12 gives a
                        // value starting with "12, ".
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_DevGUID_LTH,
                            string.Format("{0}, {1}", Convert.ToString(DevID), Convert.ToString(DevGuid)));
                        // A numeric value converts to true when it is nonzero.
                        isql.AddField(BEDB_BtoDTbl.BEDB_BtoD_AllocateMaxSz_LTH,
                            Convert.ToBoolean(dataRow[dProp]));
                        isql.Insert(DbException.Throw.Yes);
                    }
                }
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this),
                     SdCmdLogTbl.EntryType.Error,
                     "Exception Caught: " + e.ToString()).Write(BrileRoDb);
            }
        }
        /// <summary>
        /// Tests bit 0: state 5 (binary 101) gives true, state 4 gives false.
        /// </summary>
        private bool IsDeviceStateEnabled(uint state)
        {
            bool isState;
            // Get if device is Enabled/Disabled
            state &= 0x00000001;
            if (state == 0)
                isState = false;
            else
                isState = true;

            return isState;
        }
        /// <summary>
        /// Tests bit 2 (value 4): states 5 and 4 give true, state 1 gives false.
        /// </summary>
        private bool IsDeviceStatePaused(uint state)
        {
            bool isState;
            // Check if device is Paused/unPaused
            state &= 0x00000004;
            if (state == 0)
                isState = false;
            else
                isState = true;

            return isState;
        }
        /// <summary>
        /// Only the top bit decides the type: 0x80000001 gives Removable_LT, 0x7FFFFFFF gives
        /// Standard_LT.
        /// </summary>
        private string FeatureToType(uint featType)
        {
            uint type;
            type = featType & 0x80000000;

            if (type != 0)
                return "Removable_LT";
            else
                return "Standard_LT";
        }

        /// <summary>
        /// The column order differs from the insert order, with the SCSI address first.
        /// </summary>
        private void WriteViews(Db BrileRoDb)
        {
            try
            {
                Sql sql = new Sql(BrileRoDb, BEDB_BtoDTbl.ToString());
                sql.AddFields(BEDB_BtoDTbl.BEDB_BtoD_SCSIAddr_LTH,
                              BEDB_BtoDTbl.BEDB_BtoD_DevName_LTH,
                              BEDB_BtoDTbl.BEDB_BtoD_DevPath_LTH,
                              BEDB_BtoDTbl.BEDB_BtoD_BtoDType_LTHD,
                              BEDB_BtoDTbl.BEDB_BtoD_Paused_LTH,
                              BEDB_BtoDTbl.BEDB_BtoD_Enabled_LTH,
                              BEDB_BtoDTbl.BEDB_BtoD_MaxFileSz_LTH,
                              BEDB_BtoDTbl.BEDB_BtoD_AllocateMaxSz_LTH,
                              BEDB_BtoDTbl.BEDB_BtoD_MaxBUSets_LTH,
                              BEDB_BtoDTbl.BEDB_BtoD_DiskReserve_LTH,
                              BEDB_BtoDTbl.BEDB_BtoD_MaxConcurrent_LTH,
                              BEDB_BtoDTbl.BEDB_BtoD_DevGUID_LTH);

                // The same query is written under two view paths, so both show identical data.
                new ScGridView(sql,
                    new ObjectName(this),
                    @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDB_LT\BtoD_LT").Write(BrileRoDb);
                new ScGridView(sql,
                    new ObjectName(this),
                    @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDEV_LT\BtoD_LT").Write(BrileRoDb);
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
