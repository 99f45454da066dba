/*
 * Collects vault store settings for one site from a diagnostics database and writes them out as
 * grouped key/value records. Run finds the site's storage service entries and matches vault store
 * rows to each one by service id. For each match it calls GetVaultStoreProperties and then
 * registers a class view under the parent view path. GetVaultStoreProperties picks the schema path
 * by version, writes general settings through GetGeneralInfo, then walks the store's partition
 * rows with the new or the old partition reader. All methods share the Db property, which must be
 * set before Run, and any exception anywhere in that chain ends the run and is logged as one error
 * entry.
 */
using System;
using System.Data;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Holds the database handle, site id and parent view path for one run; every helper writes to
    /// the same Db, so one instance serves a single site at a time.
    /// </summary>
    public class EVVaultStoreInfo
    {
        public String SiteId { get; set; }
        public String ParentViewPath { get; set; }
        public Db Db { get; set; }
        /// <summary>
        /// Stores the arguments without checking them; a null site id later becomes an empty string
        /// in the query through SqlEscape.
        /// </summary>
        public EVVaultStoreInfo(Db db, String siteid, String parentView) 
        {
            Db = db;
            SiteId = siteid;
            ParentViewPath = parentView;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, for example
        /// O'Brien becomes O''Brien; null is turned into an empty string rather than a null
        /// literal.
        /// </summary>
        private static String SqlEscape(String value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Catches everything and returns normally, so callers cannot tell a partial run from a
        /// complete one except by the logged error entry.
        /// </summary>
        public void Run()
        {
            try
            {
                // The escaped site id goes inside quotes, so the match is made against the
                // column's text form.
                DataTable dt = Sql.ExecuteRows(Db, string.Format("Select * from dbo_StorageServiceEntry where SiteEntryId =  '{0}'", SqlEscape(SiteId)), DbException.Throw.Yes);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {

                        String ServiceEntryId = dr["ServiceEntryId"].ToString();
                        // The value fetched here is only passed on, and GetGeneralInfo writes it
                        // as the server running the storage service.
                        String ComputerName = Sql.ExecuteScalar<String>(Db, string.Format("Select * from dbo_ComputerEntry where ComputerEntryId = '{0}'", SqlEscape(dr["ComputerEntryId"].ToString())));
                        // The full vault store table is read again for every service entry and
                        // filtered in memory rather than in the query.
                        DataTable VaultStores = Sql.ExecuteRows(Db, "Select * from dbo_VaultStoreEntry", DbException.Throw.Yes);
                        if (VaultStores != null && VaultStores.Rows.Count > 0)
                        {
                            // The index counts every vault store row, not only matches, so keys
                            // can skip numbers: matches at rows 0 and 3 give EVVaultStoreGen0 and
                            // EVVaultStoreGen3. It restarts at 0 for each service entry.
                            int index = 0;
                            foreach (DataRow VaultStoreRow in VaultStores.Rows)
                            {
                                // A CompareTo result of 0 means the store's StorageServiceEntryId
                                // text equals this service entry's id.
                                if (ServiceEntryId.CompareTo(VaultStoreRow["StorageServiceEntryId"].ToString()) == 0)
                                {
                                    GetVaultStoreProperties(index, VaultStoreRow, ComputerName);
                                    // The view id reuses the same index as the key groups written
                                    // just before, and the view is placed under ParentViewPath,
                                    // then Vault Storage Groups, then the store name.
                                    EVUtils.AddFlowDocCreateClassView(Db, "EVVaultStoreInfo."+index, "Alvovio.Diag.Framework.EVVaultStoreInfo", "Alvovio.Diag.Products.ViewDocs.DominoDesktopPolicy.xaml", ParentViewPath+"\\Vault Storage Groups\\"+VaultStoreRow["VaultStoreName"].ToString());
                                }
                                index++;

                            }
                        }



                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, and it is attributed to this object, so every
                // failure, parse errors included, becomes one error entry and the remaining stores
                // are skipped.
                new CmdLogEntry(new ObjectName(this), Alvovio.Diag.Tables.SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
            }
        }

        /// <summary>
        /// The order matters: general info is written first, then one set of records for each
        /// partition row of this store.
        /// </summary>
        private void GetVaultStoreProperties(int index, DataRow VSRow, String ComputerName)
        {
            
            bool is8Above = true; 
            String curVer = VSRow["SchemaVersion"].ToString();
            SdVersion actual = new SdVersion(SdVersion.Type.Dotted, curVer);
            // A schema below 8.0 takes the older partition path, which reads columns by position.
            SdVersion.Result VerCompareResults = actual.CompareTo("8.0");
            // Only a Less result clears the flag, so a schema of 8.0 or anything later counts as 8
            // and above. For example, 7.5 takes the old path.
            if (VerCompareResults == SdVersion.Result.Less)
                is8Above = false;

            GetGeneralInfo(index, VSRow, is8Above, ComputerName);
            // rowid is selected alongside the columns so the newer partition reader can give each
            // partition its own key group.
            DataTable VSPEntries = Sql.ExecuteRows(Db, string.Format("Select rowid, * from dbo_PartitionEntry where VaultStoreEntryId = '{0}'", SqlEscape(VSRow["VaultStoreEntryId"].ToString())), DbException.Throw.Yes);
            if (VSPEntries != null && VSPEntries.Rows.Count > 0)
            {
                foreach (DataRow PERow in VSPEntries.Rows)
                {
                    if(is8Above)
                        GetPartitionInfo8Above(index, PERow, VSRow["SchemaVersion"].ToString());
                    else
                        GetPartitionInfoOld(index, PERow);

                }
            }
        }

        /// <summary>
        /// Writes one key group named EVVaultStoreGen plus the index. Every Int32.Parse and
        /// Boolean.Parse here throws on empty or non-numeric column text, which ends the whole run.
        /// </summary>
        private void GetGeneralInfo(int index, DataRow VSRow, bool newVer, String CompName)
        {
            String Indexstr = "EVVaultStoreGen"+index;

            SdKeyValue EVCompNameKV = new SdKeyValue("EV", Indexstr, "EV Server Running the Storage service", CompName, SdKeyValueTbl.Status.Info);
            EVCompNameKV.Write(Db);

            SdKeyValue CompanyKV = new SdKeyValue("EV", Indexstr, "DB Name", VSRow["DatabaseDSN"].ToString(), SdKeyValueTbl.Status.Info);
            CompanyKV.Write(Db);

            SdKeyValue PostalCodeKV = new SdKeyValue("EV", Indexstr, "SQL Server", VSRow["SQLServer"].ToString(), SdKeyValueTbl.Status.Info);
            PostalCodeKV.Write(Db);

            String SafetyCopy = "";
            // BackupFlag 2 gives After Backup and 1 gives Immediately; any other value leaves the
            // text empty.
            int FlagResult = Int32.Parse(VSRow["BackupFlag"].ToString());
            if (FlagResult == 2)
                SafetyCopy = "After Backup";
            if (FlagResult == 1)
                SafetyCopy = "Immediately";
            // When NoJournalBackup is true it overrides the flag result, so flag 1 together with
            // true still reports After Backup (immediately for Journaling).
            bool NoJournalResult = Boolean.Parse(VSRow["NoJournalBackup"].ToString());
            if (NoJournalResult)
                SafetyCopy = "After Backup (immediately for Journaling)";
            SdKeyValue SafetyCopyKV = new SdKeyValue("EV", Indexstr, "Safety Copies", SafetyCopy, SdKeyValueTbl.Status.Info);
            SafetyCopyKV.Write(Db);

            String Backup = "";

            // Stores below schema 8.0 report N/A, and the VaultStoreStatus column is read only on
            // the newer path.
            if (newVer)
            {
                
                int status = Int32.Parse(VSRow["VaultStoreStatus"].ToString());
                if (status == 2)
                {
                    Backup = "Set";
                    // A status of 2 also adds a Good entry to the shared EVAlerts group, which
                    // names the vault store.
                    SdKeyValue Alert = new SdKeyValue("EV", "EVAlerts", "EVVSBackup", String.Format(" Vault Store: {0}, Backup Status: {1}", VSRow["VaultStoreName"].ToString(), Backup), SdKeyValueTbl.Status.Good);
                    Alert.Write(Db);
                }
                else
                    Backup = "Not Set";

            }
            else
                Backup = "N/A";

            SdKeyValue BackupKV = new SdKeyValue("EV", Indexstr, "Backup Status", Backup, SdKeyValueTbl.Status.Info);
            BackupKV.Write(Db);

            SdKeyValue schemaKV = new SdKeyValue("EV", Indexstr, "DB Schema Version", VSRow["SchemaVersion"].ToString(), SdKeyValueTbl.Status.Info);
            schemaKV.Write(Db);

            String Sharing = "";
            // 2 and 1 select the two sharing scopes; 0 and every other value report No sharing.
            int SharingState = Int32.Parse(VSRow["SharingLevel"].ToString());
            if (SharingState == 2)
                Sharing = "Sharing within vault store group ";
            else if (SharingState == 1)
                Sharing = "Sharing within vault store";
            else
                Sharing = "No sharing";

            SdKeyValue SharingKV = new SdKeyValue("EV", Indexstr, "Sharing Level", Sharing, SdKeyValueTbl.Status.Info);
            SharingKV.Write(Db);

        }

        /// <summary>
        /// Writes one key group per partition, keyed by store index and rowid; for example index 3
        /// and rowid 17 give EVVaultStorePartition3_17.
        /// </summary>
        private void GetPartitionInfo8Above(int index, DataRow PERow, String SchemaVer)
        {
            int PEIndex = Int32.Parse(PERow["rowid"].ToString());
            String Indexstr = "EVVaultStorePartition"+index+"_"+PEIndex;
            String PartitionID = PERow["IdPartition"].ToString();
            String Collections = "";
            int CollectionsResult = Int32.Parse(PERow["HSMType"].ToString());
            // HSMType 2 and 1 select the collection kind; any other value reports Not Enabled. The
            // same value later decides whether the collection age is written.
            if (CollectionsResult == 2)
                Collections = "Centera Collections";
            else if (CollectionsResult == 1)
                Collections = "Standard Collections";
            else 
                Collections = "Not Enabled";

            int PEDevType = Int32.Parse(PERow["DeviceType"].ToString());
            String PEStatus = "";
            int PEStatusInt = Int32.Parse(PERow["PartitionStatus"].ToString());
            int PERolloverOrder = Int32.Parse(PERow["RolloverOrder"].ToString());
            // Status 2 wins. Otherwise a non-zero RolloverOrder means Ready, so status 1 with
            // rollover order 3 gives Ready, and order 0 gives Closed.
            if (PEStatusInt == 2)
                PEStatus = "Open";
            else if (PERolloverOrder != 0)
                PEStatus = "Ready";
            else
                PEStatus = "Closed";

            String Backup = "";
            int useSecure = Int32.Parse(PERow["UseSecurePartitionNotification"].ToString());
            // A value of 0 selects the active bit method and any other value selects the trigger
            // file method; this text is written only for NTFS partitions.
            if (useSecure == 0)
                Backup = "Active Bit";
            else
                Backup = "Trigeer File";

            String RollOverType = "";
            int PERolloverType = Int32.Parse(PERow["RolloverType"].ToString());
            // Only 0, 2 and 8 have their own text; any other value, 10 for example, falls through
            // to the combined time and volume text.
            if (PERolloverType == 0)
                RollOverType = "Not Set";
            else if (PERolloverType == 2)
                RollOverType = "Based on Volume";
            else if (PERolloverType == 8)
                RollOverType = "Based on Time";
            else
                RollOverType = "Based on Time and Volume";

            // Written for every device type, so each partition gets RolloverType here, and the
            // branches below add Partition Roll Over Method with the same text.
            SdKeyValue RolloverKV = new SdKeyValue("EV", Indexstr, "RolloverType", RollOverType, SdKeyValueTbl.Status.Info);
            RolloverKV.Write(Db);

            String Migrationstr = PERow["Migrate"].ToString();
            String Migrate = "";
            int MigrateInt = Int32.Parse(Migrationstr);
            if (MigrateInt == 1)
                Migrate = "Enabled";
            else
                Migrate = "Disabled";

            String StartScan = "N/A";
            String EndScan = "N/A";
            String LastScan = "N/A";
            // The scan columns are read only when the version text does not start with 8. For
            // example, 9.0 and 10.0 read them, while 8.0 or 8.5 keep N/A.
            if (!SchemaVer.StartsWith("8"))
            {
                StartScan = PERow["ScanStartDateTime"].ToString();
                EndScan = PERow["ScanEndDateTime"].ToString();
                LastScan = PERow["ScanLastProcessedDateTime"].ToString();

            }

            // DeviceType 1 takes the Centera records, 0 takes the NTFS records, and any other
            // value gets only the rollover method.
            if (PEDevType == 1)//centera
            {
                SdKeyValue IdKV = new SdKeyValue("EV", Indexstr, "ID",PartitionID, SdKeyValueTbl.Status.Info);
                IdKV.Write(Db);


                SdKeyValue StorageKV = new SdKeyValue("EV", Indexstr, "Storage Type","Centera", SdKeyValueTbl.Status.Info);
                StorageKV.Write(Db);

                SdKeyValue PartitionKV = new SdKeyValue("EV", Indexstr, "Partition Status",PEStatus, SdKeyValueTbl.Status.Info);
                PartitionKV.Write(Db);

                // The physical location is taken from column position 12 of the rowid-prefixed
                // row, not by column name.
                SdKeyValue LocationKV = new SdKeyValue("EV", Indexstr, "Physical Location", PERow[12].ToString(), SdKeyValueTbl.Status.Info);
                LocationKV.Write(Db);

                SdKeyValue ImmediateRolloverKV = new SdKeyValue("EV", Indexstr, "Partition Roll Over Method", RollOverType, SdKeyValueTbl.Status.Info);
                ImmediateRolloverKV.Write(Db);

                // The Centera branch writes a fixed backup type, so the Backup value computed
                // above is not used here.
                SdKeyValue BackupKV = new SdKeyValue("EV", Indexstr, "Backup Type", "Centera Replication", SdKeyValueTbl.Status.Info);
                BackupKV.Write(Db);

                SdKeyValue startScanKV = new SdKeyValue("EV", Indexstr, "Scan Start", StartScan, SdKeyValueTbl.Status.Info);
                startScanKV.Write(Db);

                SdKeyValue EndScanKV = new SdKeyValue("EV", Indexstr, "Scan End", EndScan, SdKeyValueTbl.Status.Info);
                EndScanKV.Write(Db);

                SdKeyValue LastScanKV = new SdKeyValue("EV", Indexstr, "Scan Last Processed", LastScan, SdKeyValueTbl.Status.Info);
                LastScanKV.Write(Db);

                SdKeyValue CollectionsKV = new SdKeyValue("EV", Indexstr, "Collections", Collections, SdKeyValueTbl.Status.Info);
                CollectionsKV.Write(Db);

                SdKeyValue TempLocKV = new SdKeyValue("EV", Indexstr, "Temporary Collection Location:",PERow["StagingRootPath"].ToString(), SdKeyValueTbl.Status.Info);
                TempLocKV.Write(Db);

                
            }
            else if (PEDevType == 0) // ntfs
            {
                SdKeyValue IdKV = new SdKeyValue("EV", Indexstr, "ID", PartitionID, SdKeyValueTbl.Status.Info);
                IdKV.Write(Db);

                SdKeyValue StorageKV = new SdKeyValue("EV", Indexstr, "Storage Type", "NTFS", SdKeyValueTbl.Status.Info);
                StorageKV.Write(Db);

                SdKeyValue PartitionKV = new SdKeyValue("EV", Indexstr, "Partition Status", PEStatus, SdKeyValueTbl.Status.Info);
                PartitionKV.Write(Db);

                SdKeyValue LocationKV = new SdKeyValue("EV", Indexstr, "Physical Location", PERow["PartitionRootPath"].ToString(), SdKeyValueTbl.Status.Info);
                LocationKV.Write(Db);

                SdKeyValue ImmediateRolloverKV = new SdKeyValue("EV", Indexstr, "Partition Roll Over Method", RollOverType, SdKeyValueTbl.Status.Info);
                ImmediateRolloverKV.Write(Db);

                SdKeyValue BackupKV = new SdKeyValue("EV", Indexstr, "Backup Type", Backup, SdKeyValueTbl.Status.Info);
                BackupKV.Write(Db);

                SdKeyValue startScanKV = new SdKeyValue("EV", Indexstr, "Scan Start", StartScan, SdKeyValueTbl.Status.Info);
                startScanKV.Write(Db);

                SdKeyValue EndScanKV = new SdKeyValue("EV", Indexstr, "Scan End", EndScan, SdKeyValueTbl.Status.Info);
                EndScanKV.Write(Db);

                SdKeyValue LastScanKV = new SdKeyValue("EV", Indexstr, "Scan Last Processed", LastScan, SdKeyValueTbl.Status.Info);
                LastScanKV.Write(Db);

                SdKeyValue CollectionsKV = new SdKeyValue("EV", Indexstr, "Collections", Collections, SdKeyValueTbl.Status.Info);
                CollectionsKV.Write(Db);

                SdKeyValue CollectionStartKV = new SdKeyValue("EV", Indexstr, "Collection Start Time", PERow["CollectionStartTime"].ToString(), SdKeyValueTbl.Status.Info);
                CollectionStartKV.Write(Db);

                SdKeyValue CollectionEndKV = new SdKeyValue("EV", Indexstr, "Collection end Time ", PERow["CollectionStopTime"].ToString(), SdKeyValueTbl.Status.Info);
                CollectionEndKV.Write(Db);

                SdKeyValue MigrateKV = new SdKeyValue("EV", Indexstr, "Migration", Migrate, SdKeyValueTbl.Status.Info);
                MigrateKV.Write(Db);
                
                // The collection age is written only when collections are enabled, that is, when
                // HSMType is 1 or 2.
                if (CollectionsResult == 2 || CollectionsResult == 1)
                {
                    String ageAllowStr = "Age at which to files will be collected:";
                    String ageAllowDays = PERow["AgeToCollectAlways"].ToString();
                    int ageAllowSetting = Int32.Parse(PERow["AgeToCollectAlwaysUnits"].ToString());
                    // Units 0 to 3 append a unit word, so 30 with units 1 becomes 30 Weeks. Any
                    // other unit leaves the bare number.
                    switch (ageAllowSetting)
                    {
                        case 0: //days
                            ageAllowDays += " Days";
                            break;
                        case 1: //weeks
                            ageAllowDays += " Weeks";
                            break;
                        case 2: //months
                            ageAllowDays += " Months";
                            break;
                        case 3: //years
                            ageAllowDays += " Years";
                            break;
                        default:
                            break;


                    }
                    SdKeyValue AgeKV = new SdKeyValue("EV", Indexstr, ageAllowStr, ageAllowDays, SdKeyValueTbl.Status.Info);
                    AgeKV.Write(Db);
                }
            }
            else
            {
                // Unknown device types still get the rollover method so that the group is not
                // empty.
                SdKeyValue ImmediateRolloverKV = new SdKeyValue("EV", Indexstr, "Partition Roll Over Method",RollOverType, SdKeyValueTbl.Status.Info);
                ImmediateRolloverKV.Write(Db);
            }

        }

        /// <summary>
        /// Reads every value by column position, and the key group carries only the store index, so
        /// each partition of the same store writes into one group.
        /// </summary>
        private void GetPartitionInfoOld(int index, DataRow PERow)
        {
            String Indexstr = "EVVaultStorePartition"+index;

            SdKeyValue NameKV = new SdKeyValue("EV", Indexstr, "Vault Store Partition Name", PERow[15].ToString(), SdKeyValueTbl.Status.Info);
            NameKV.Write(Db);

            SdKeyValue IdKV = new SdKeyValue("EV", Indexstr, "ID", "N/A", SdKeyValueTbl.Status.Info);
            IdKV.Write(Db);

            String PartitionDB = "";
            // Position 11 gives the storage type: 1 is Centera, 0 is NTFS, and anything else is
            // N/A. It is parsed, so an empty value throws and ends the run.
            int PartitionStorage = Int32.Parse(PERow[11].ToString());
            if (PartitionStorage == 1)
                PartitionDB = "Centera";
            else if (PartitionStorage == 0)
                PartitionDB = "NTFS";
            else
                PartitionDB = "N/A";
            SdKeyValue StorageKV = new SdKeyValue("EV", Indexstr, "Storage Type", PartitionDB, SdKeyValueTbl.Status.Info);
            StorageKV.Write(Db);

            String PartStatus = "";
            int PartitionStatus = Int32.Parse(PERow[14].ToString());
            // Only status 2 is reported as Open; every other value, including a ready state, is
            // reported as Closed on this path.
            if (PartitionStatus == 2)
                PartStatus = "Open";
            else
                PartStatus = "Closed";
            SdKeyValue PartitionKV = new SdKeyValue("EV", Indexstr, "PartitionStatus", PartStatus, SdKeyValueTbl.Status.Info);
            PartitionKV.Write(Db);

            SdKeyValue LocationKV = new SdKeyValue("EV", Indexstr, "Physical Location", PERow[13].ToString(), SdKeyValueTbl.Status.Info);
            LocationKV.Write(Db);

            SdKeyValue ImmediateRolloverKV = new SdKeyValue("EV", Indexstr, "Partition Roll Over Method", "N/A", SdKeyValueTbl.Status.Info);
            ImmediateRolloverKV.Write(Db);
        }

    }
}
