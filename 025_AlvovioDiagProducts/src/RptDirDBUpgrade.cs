using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Management;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Grid;

namespace Alvovio.Diag.Products
{
    public class RptDirDBUpgrade
    {
        #region DIRECTORY DATABASE LOCATION, RECOVERY MODE CHECKS VARIABLES

        private UInt64 transactionLogUpgradeRequiredSize;
        private UInt64 transactionLogUpgradeRequiredSizeForSimpleRecoveryMode;

        private UInt64 dataFileUpgradeRequiredSize;
        private UInt64 freeSpaceAtDataFileLocation;
        private UInt64 freeSpaceAtTransactionLogLocation;

        private String dataFileVolume;
        private String transactionLogVolume;

        private string RecoveryMode = string.Empty;
        private string SchemaVersion = string.Empty;
        private string DataFileLocation = string.Empty;
        private string TransactionFileLocation = string.Empty;
        #endregion DIRECTORY DATABASE LOCATION, RECOVERY MODE CHECKS VARIABLES

        #region VARIABLE DECLARATION SECTION

        private TestsSingleCol tests;
        private Alvovio.Diag.Framework.Db Database;
        private string VSA;
        private EVVersionType EVVersion;
        #endregion VARIABLE DECLARATION SECTION

        public RptDirDBUpgrade(Alvovio.Diag.Framework.Db db, EVVersionType EVVer, string user)
        {
            Database = db;
            VSA = user;
            EVVersion = EVVer;
            tests = new TestsSingleCol(true);
        }

        public TestResult RunTest()
        {
            try
            {
                //EV VERSION 13 SUPPORT
                if (EVVersion >= EVVersionType.EV13)
                {
                    GetAllSQLServerQueryResult();
                    // The space check runs only when PerformUpgradeCheck returns false, that is,
                    // when the schema version is lower than the product version or was not read.
                    if(!PerformUpgradeCheck())
                    {
                        UInt64 liveDataBaseSize = GetDataFileSize();                       
                        // RecoveryMode is the text of recovery_model. If it is empty because no
                        // SQL connection was found, Convert throws, and the catch reports the
                        // check as undeterminable.
                        transactionLogUpgradeRequiredSize = GetRequiredFreeSpaceForTransactionLogUpgrade(Convert.ToInt32(RecoveryMode), liveDataBaseSize);
                        transactionLogUpgradeRequiredSizeForSimpleRecoveryMode = GetRequiredFreeSpaceForTransactionLogUpgradeWithSimpleRecoveryMode(liveDataBaseSize);
                        dataFileUpgradeRequiredSize = GetRequiredFreeSpaceForDataUpgrade(liveDataBaseSize);
                        StRegValue sqlServeNameReg = StRegValue.LookupByPath(Database, "HKEY_LOCAL_MACHINE\\Software\\KVS\\Enterprise Vault\\Directory\\DirectoryService", "SQLServer Name", SystemView.Cached);
                        // Without this registry value, both free-space figures stay 0, so any
                        // nonzero requirement fails below.
                        if ((sqlServeNameReg != null) && (sqlServeNameReg.Exists))
                        {
                            freeSpaceAtTransactionLogLocation = GetFreeSpaceAtLocation(sqlServeNameReg.Value.Trim(), TransactionFileLocation, out transactionLogVolume);
                            freeSpaceAtDataFileLocation = GetFreeSpaceAtLocation(sqlServeNameReg.Value.Trim(), DataFileLocation, out dataFileVolume);
                        }
                        if (freeSpaceAtTransactionLogLocation >= transactionLogUpgradeRequiredSize && freeSpaceAtDataFileLocation >= dataFileUpgradeRequiredSize)
                        {
                            String message = LtString.Format("DBUPGRADEDataFileSpace_LT", FormatDiskSpace(dataFileUpgradeRequiredSize));
                            // Enough space but less than twice the requirement is reported as a
                            // warning, e.g. 15 GB free for 10 GB needed.
                            if (freeSpaceAtDataFileLocation < (2 * dataFileUpgradeRequiredSize))
                            {
                                message += LtString.GetText("DBUPGRADEDataFileSpaceWarn_LT");
                                this.tests.AddTest(SdRptTbl.StatusType.Warning, message, TextCell.WrapType.ForceNoWrap);
                            }
                            else
                            {
                                this.tests.AddTest(SdRptTbl.StatusType.Healthy, message, TextCell.WrapType.ForceNoWrap);
                            }
                        }
                        else
                        {
                            //STRING CONCATENATION FOR RETURN VALUES
                            string dataFilemessage = string.Empty;
                            dataFilemessage = LtString.Format("DBUPGRADEDATAFILESFREESPACEINFO_LT", dataFileVolume, FormatDiskSpace(dataFileUpgradeRequiredSize), FormatDiskSpace(freeSpaceAtDataFileLocation));
                            // This branch is reached when the data file has enough space but the
                            // log does not, or when the data file falls short.
                            if (freeSpaceAtDataFileLocation >= dataFileUpgradeRequiredSize && freeSpaceAtDataFileLocation < (2 * dataFileUpgradeRequiredSize))
                            {
                                dataFilemessage += LtString.GetText("DBUPGRADEDataFileSpaceWarn_LT");
                                this.tests.AddTest(SdRptTbl.StatusType.Warning, dataFilemessage, TextCell.WrapType.ForceNoWrap);
                                this.tests.AddTest(SdRptTbl.StatusType.Fail, LtString.Format("DBUPGRADETRANSLOGFREESPACEINFO_LT", transactionLogVolume, FormatDiskSpace(transactionLogUpgradeRequiredSize), FormatDiskSpace(freeSpaceAtTransactionLogLocation)), TextCell.WrapType.ForceNoWrap);
                            }
                            else
                            {
                                //CONCATENATE THE RESULT FOR TRANSLOG AND DISK FOR SCRIPT
                                string message = string.Empty;
                                message += LtString.Format("DBUPGRADETRANSLOGFREESPACEINFO_LT",transactionLogVolume, FormatDiskSpace(transactionLogUpgradeRequiredSize),
                                            FormatDiskSpace(freeSpaceAtTransactionLogLocation));                            
                                                  
                                // A short data file reports the data file message as an error,
                                // and a short log reports the log message as a failure.
                                if (freeSpaceAtDataFileLocation < dataFileUpgradeRequiredSize)
                                {
                                    this.tests.AddTest(SdRptTbl.StatusType.Error, dataFilemessage, TextCell.WrapType.ForceNoWrap);
                                }
                                if (freeSpaceAtTransactionLogLocation < transactionLogUpgradeRequiredSize)
                                {
                                    this.tests.AddTest(SdRptTbl.StatusType.Fail, message, TextCell.WrapType.ForceNoWrap);
                                }

                                //DIRECTORY DATABASE WITH SIMPLE RECOVERY MODE NEEDS MORE SPACE
                                if ((freeSpaceAtTransactionLogLocation < transactionLogUpgradeRequiredSize) && Convert.ToUInt32(RecoveryMode) == 3)
                                {
                                    message += LtString.Format("DBUPGRADETRANSFILESPACE_LT", FormatDiskSpace(transactionLogUpgradeRequiredSizeForSimpleRecoveryMode));
                                    this.tests.AddTest(SdRptTbl.StatusType.Fail, message, TextCell.WrapType.ForceNoWrap);
                                }
                            }                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including empty query results, ends in a warning rather than an
                // error.
                this.tests.AddTest(SdRptTbl.StatusType.Warning, Alvovio.Diag.Framework.LtString.Format("DBUPGRADENOTDETERMINE_LT", ""), TextCell.WrapType.ForceNoWrap);
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(this.Database);
            }
            // The overall status comes from the worst test added. When the version is older than
            // EV13, nothing is added.
            return new TestResult("ChkDBDir", this.tests.Status, "DDUHEADER_LT", this.tests);              
        }

        private void GetAllSQLServerQueryResult()
        {
            // RecoveryMode
            string query = @"USE EnterpriseVaultDirectory
                            SELECT recovery_model FROM sys.databases WHERE name = 'EnterpriseVaultDirectory'";
            string query1 = @"USE EnterpriseVaultDirectory
                            SELECT SchemaVersion from DirectoryEntry";
            string query2 = @"USE EnterpriseVaultDirectory
                            SELECT physical_name FROM sys.database_files WHERE type = 0";
            string query3 = @"USE EnterpriseVaultDirectory
                            SELECT physical_name FROM sys.database_files WHERE type = 1";

            // If no SQL database is available, all four fields keep their empty defaults.
            CommonDb dbSQL = EVUtils.GetSqlDb(Database);
            DataTable dt = new DataTable();

            if (dbSQL != null)
            {
                // Each query takes only the first row. An empty result throws, which RunTest
                // catches.
                dt = Sql.ExecuteRows(dbSQL, query, DbException.Throw.Yes);
                this.RecoveryMode = dt.Rows[0][0].ToString();
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Information, "RecoveryMode" + RecoveryMode).Write(this.Database);
                dt.Clear();

                dt = Sql.ExecuteRows(dbSQL, query1, DbException.Throw.Yes);
                this.SchemaVersion = dt.Rows[0][0].ToString();
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Information, "SchemaVersion" + SchemaVersion).Write(this.Database);
                dt.Clear();

                dt = Sql.ExecuteRows(dbSQL, query2, DbException.Throw.Yes);
                this.DataFileLocation = dt.Rows[0][0].ToString();
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Information, "DataFileLocation" + DataFileLocation).Write(this.Database);
                dt.Clear();

                dt = Sql.ExecuteRows(dbSQL, query3, DbException.Throw.Yes);
                this.TransactionFileLocation = dt.Rows[0][0].ToString();
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Information, "TransactionFileLocation" + TransactionFileLocation).Write(this.Database);
                dt.Clear();
            }       
        }            

        private bool PerformUpgradeCheck()
        {
            bool isSpaceCheckRequired = false;
            if (!string.IsNullOrEmpty(this.SchemaVersion))
            {
                SdVersion vers = new SdVersion(SdVersion.Type.Sql, this.SchemaVersion);
                SdVersion evVersion = new SdVersion(SdVersion.Type.Complete, SdProd.GetVersion(Database, "EV"));
                // A schema at or above the product version means the upgrade has been applied.
                // That case is recorded as healthy, and the space check is skipped.
                if (SdVersion.IsResultGreaterThanOrEqual(vers.CompareTo(evVersion)))
                {
                    isSpaceCheckRequired = true;
                }              
            }
            if(isSpaceCheckRequired)
            {
                this.tests.AddTest(SdRptTbl.StatusType.Healthy, "DBUPGRADESCHEMA_LT", TextCell.WrapType.ForceNoWrap);
            }
            return isSpaceCheckRequired;
        }

        /// <summary>
        /// This method is used to check the disk space at database server running at
        /// particular locations
        /// </summary>
        /// <param name="serverName">Name of the server</param>
        /// <param name="driveName">Drive to check the free space</param>
        /// <returns>unsigned long value containg free bytes on disk</returns>
        private UInt64 ChkDBlogAnsDiskSpace(string serverName, string driveName)
        {
            return CheckServerDiskSpace(serverName, driveName);
        }

        private UInt64 CheckServerDiskSpace(string serverName, string driveName)
        {
            UInt64 result = 0;
            try
            {
                // Check the disk space.
                ConnectionOptions options = new ConnectionOptions();
                options.Authentication = AuthenticationLevel.None;
                ManagementScope connectScope = new ManagementScope(@"\\" + serverName + @"\root\cimv2", options);
                connectScope.Connect();
                // The drive name is embedded in a quoted WQL literal, so it goes through EscapeWql
                // first.
                ObjectQuery objectQuery = new ObjectQuery(string.Format("SELECT FreeSpace from Win32_LogicalDisk WHERE Name LIKE '%{0}%'", EscapeWql(driveName)));
                ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(connectScope, objectQuery);
                // LIKE '%C:%' can match more than one disk, and the last one returned wins.
                foreach(ManagementObject managementObject in objSearcher.Get())
                {
                    result = Convert.ToUInt64(managementObject["FreeSpace"]);
                }
            }
            catch (ManagementException ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "CheckServerDiskSpace" + ex.Message + ex.StackTrace).Write(this.Database);
                throw;
            }
            catch (Exception ex2)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "CheckServerDiskSpace" + ex2.Message + ex2.StackTrace).Write(this.Database);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Get the free space at database location
        /// </summary>
        /// <param name="serverName">Name of the server</param>
        /// <param name="FileLocation">path, df: E:\SQLData\EnterpriseVaultDirectory.mdf</param>
        /// <param name="volume">Volume or mount point holding the file</param>
        /// <returns>Free bytes at the location</returns>
        private ulong GetFreeSpaceAtLocation(string serverName, string FileLocation, out string volume)
        {
            ulong result = 0;
            volume = string.Empty;
            Dictionary<string, UInt64> mapPointList = null;
            // Substring(0, 2) takes the drive part, e.g. "E:" from E:\SQLData\x.mdf. A path
            // shorter than two characters throws here, and RunTest catches it.
            GetMountPointsNameAndFreeSpace(serverName, FileLocation.Trim().Substring(0, 2), out mapPointList);

            string longestMountPointOnPath = string.Empty;
            // Drive-level free space is queried when no mount point on the drive holds the file.
            if (mapPointList.Count > 0)
            { 
                foreach (KeyValuePair<string, UInt64> item in mapPointList)
                {
                    // The longest matching mount point is the one that actually holds the file,
                    // e.g. E:\Mnt\Data\ wins over E:\Mnt\ for E:\Mnt\Data\x.mdf.
                    if(FileLocation.Contains(item.Key))
                    {
                        if(string.IsNullOrEmpty(longestMountPointOnPath))
                        {
                            longestMountPointOnPath = item.Key;
                        }
                        else if (item.Key.Length > longestMountPointOnPath.Length)
                        {
                            longestMountPointOnPath = item.Key;
                        }

                    }
                }
                // If mount points exist but none is on the path, the file lies on the drive itself
                // and the drive-level free space is used.
                if (!string.IsNullOrEmpty(longestMountPointOnPath))
                {
                    volume = longestMountPointOnPath;
                    mapPointList.TryGetValue(longestMountPointOnPath, out result);
                }
                else
                {
                    volume = FileLocation.Trim().Substring(0, 2);
                    result = ChkDBlogAnsDiskSpace(serverName, volume);
                }
            }
            else
            {
                volume = FileLocation.Trim().Substring(0, 2);
                result = ChkDBlogAnsDiskSpace(serverName, FileLocation.Trim().Substring(0, 2));
            }
            return result;                                    
        }

        /// <summary>
        /// To get all the mount points and corresponding free space
        /// </summary>
        /// <param name="mapPointList">KeyValue pair of Mount point and Free space.</param>
        private void GetMountPointsNameAndFreeSpace(string serverName, string driveLetter, out Dictionary<string,UInt64> mapPointList)
        {
            // Created before the try, so callers always get a non-null map, which is empty when
            // the query fails.
            mapPointList = new Dictionary<string, UInt64>();
            try
            {
                ConnectionOptions options = new ConnectionOptions();
                options.Authentication = AuthenticationLevel.None;
                ManagementScope connectScope = new ManagementScope(@"\\" + serverName + @"\root\cimv2", options);
                connectScope.Connect();
                // driveletter=NULL keeps only volumes with no drive letter (folder mount points)
                // on fixed disks, and the LIKE limits them to those under the given drive.
                ObjectQuery objectQuery = new ObjectQuery(string.Format("SELECT Freespace, Name FROM win32_volume WHERE drivetype=3 AND driveletter=NULL AND Name LIKE '%{0}%'", EscapeWql(driveLetter)));
                ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(connectScope, objectQuery);
                foreach (ManagementObject managementObject in objSearcher.Get())
                {
                    // The key is the mount point path as WMI reports it. A second volume with the
                    // same Name would make Add throw, which lands in the catch below and leaves
                    // only the entries added so far.
                    mapPointList.Add(managementObject["Name"].ToString(), Convert.ToUInt64(managementObject["FreeSpace"]));
                }
            }
            catch (ManagementException ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "GetMountPointsNameAndFreeSpace" + ex.Message).Write(this.Database);
            }
            catch (Exception ex2)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "GetMountPointsNameAndFreeSpace" + ex2.Message).Write(this.Database);
            }
        } 

        /// <summary>
        /// Escapes a value for use inside a quoted WQL string.
        /// </summary>
        private static string EscapeWql(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again.
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Method to Get Data File Size.
        /// </summary>
        /// <returns>Returns the Size of the data file in bytes.</returns>
        private ulong GetDataFileSize()
        {
            UInt64 dataSize = 0;

            // Get connecton to SQL.
            CommonDb dbSQL = EVUtils.GetSqlDb(Database);

            if (dbSQL != null && dbSQL.IsConnectionOpen)
            {
                // Get the data file size.
                string query = @"SELECT SUM(size) FROM sys.database_files WHERE type = 0";
                DataTable dataSet = Sql.ExecuteRows(dbSQL, query, DbException.Throw.Yes);

                if (dataSet != null && dataSet.Rows.Count > 0)
                    dataSize = Convert.ToUInt64(dataSet.Rows[0][0].ToString());
            }

            //Convert size into Bytes.
            dataSize = ConvertPageSizeToBytes(dataSize);
            return dataSize;
        }

        /// <summary>
        /// Method to Convert Page Size into bytes.
        /// </summary>
        /// <param name="datasizePages">Represents data size in pages.</param>
        /// <returns>Returns the page size in bytes.</returns>
        private UInt64 ConvertPageSizeToBytes(UInt64 datasizePages)
        {
            // Pages are 8 KB each, so 1000 pages become 8,192,000 bytes.
            datasizePages = datasizePages * 8; //1 page = 8 KB
            datasizePages = datasizePages * 1024; // 1 KB = 1024 Bytes
            return datasizePages;
        }

        /// <summary>
        /// Required free space for transaction log upgradation.
        /// Full and bulk-logged recovery mode – twice the size of the directory database size.
        /// Simple recovery mode – four times the size of the directory database size.
        /// </summary>
        /// <param name="recoveryMode">Recovery model of the directory database</param>
        /// <param name="dataSizeByte">Size of the directory database in bytes</param>
        /// <returns>Required free space in bytes</returns>
        private UInt64 GetRequiredFreeSpaceForTransactionLogUpgrade(int recoveryMode, UInt64 dataSizeByte)
        {
            // Values 1 and 2 need twice the database size. Any other value needs four times, e.g.
            // 10 GB needs 40 GB.
            switch (recoveryMode)
            {
                case 1: //full
                case 2: //bulk logged
                    return dataSizeByte * 2;
                default://simple
                    return dataSizeByte * 4;
            }               
        }

        /// <summary>
        /// This is the smaller figure reported alongside a failure when the recovery mode is 3.
        /// </summary>
        private UInt64 GetRequiredFreeSpaceForTransactionLogUpgradeWithSimpleRecoveryMode(UInt64 dataSizeBytes)
        {
            return dataSizeBytes * 2;
        }

        /// <summary>
        /// The data file needs free space equal to its current size.
        /// </summary>
        private UInt64 GetRequiredFreeSpaceForDataUpgrade(UInt64 dataSizeBytes)
        {
            return dataSizeBytes;
        }

        /// <summary>
        /// Return the disk space in appropriate measurement unit.
        /// </summary>
        /// <param name="diskSpace">size in bytes</param>
        /// <returns>Formatted disk space</returns>
        private string FormatDiskSpace(UInt64 diskSpace)
        {
            String dsk = string.Empty;
            ulong sz = diskSpace;
            // Values under 1 KB are raised to 1024, so they always print as 1.00.
            sz = (sz < 1024UL) ? 1024UL : sz;

            uint Mgn = 0;
            // The loop divides by 1024 until the value is below 1,024,000, stopping after 8 steps.
            // Example: 5,368,709,120 becomes 5,242,880 and then 5,120, after two steps.
            while (Mgn < 8 && (sz >= 1024UL * 1000UL))
            {
                sz /= 1024UL;
                Mgn++;
            }
            if (Mgn == 9)
                return "Unknown";
            // The last division gives the figure in the unit of the final step, e.g. 5120 / 1024 =
            // "5.00 GB". The unit of that step is appended to the number.
            string[] units = new string[] { "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB", "RB" };
            dsk = (sz / (double)1024).ToString("f2") + " " + units[Mgn];
            return dsk;
        }
    }
}
