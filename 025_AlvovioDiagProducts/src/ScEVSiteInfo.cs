/*
 * Collects Enterprise Vault site configuration from the directory tables and records it as
 * key/value entries, alert entries and registered views. Run reads every dbo_SiteEntry row. For
 * each row it writes the site's properties through AddSiteProperties, registers site and schedule
 * views under a path built from the site name, runs the server and vault store collectors for the
 * site's id, and then scans task schedules. AddSiteProperties chooses a branch from the installed
 * product version. The 10-and-later helpers read some values by column position and look up
 * indexing settings in other tables, while the 9 helpers read named columns of the same row. All
 * output uses the "EV" category, and a per-site counter from Run keeps each site's groups apart.
 * An exception from any helper that has no catch of its own ends Run with a logged Failed status.
 */
using System; 
using System.Data; 
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Xml.XPath;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables; 

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Extracts information about EnterpriseVault installation
    /// </summary>
    public class ScEVSiteInfo : Collector
    {
        /// <summary>
        /// Progress bar description
        /// </summary>
        public override string ProgressOperation
        {
            // The returned text is a fixed key and does not vary with the site data.
            get { return "ScEVSiteInfo_LT"; }
        }

        /// <summary>
        /// Retrieve EVSiteInfo data
        /// </summary>
        /// <returns>Collector Run Status</returns> 
        public override SdCmdTbl.Status Run()
        {
            // Outcome rules: Warning when the site query returns null or no rows, Success once
            // every site row has been processed, and Failed after an exception reaching the catch
            // is logged. An exception stops the loop, so later sites are not processed, and this
            // method does not undo entries already written for earlier sites.
            try
            {                
                // The columns of Select * are also read by position later: AddSiteProperties reads
                // columns 36 and 37 by index on the 10-and-later path, so the column order of
                // dbo_SiteEntry matters.
                string Cmd = "Select * from dbo_SiteEntry" ;

                DataTable sitedt = Sql.ExecuteRows(Db, Cmd, DbException.Throw.Yes);

                if (sitedt == null || sitedt.Rows.Count <= 0)
                    return SdCmdTbl.Status.Warning;

                // index counts processed rows from zero and is what keeps one site's key groups
                // and view names apart from another's. For the second row it is 1, giving
                // "EVSiteInfo.1", "EVSiteGen1", "EVSiteInfoArchive1" and so on.
                int index = 0;

                foreach (DataRow row in sitedt.Rows)
                {
                    // Example: a SiteName of "Main" gives "Site(Main)". The site view path then
                    // ends in "EVSiteInfo_LT\Site(Main)" and the schedule paths in
                    // "EVSchedules_LT\Site(Main)\SiteSchedules_LT" and "...\TaskSchedules_LT". Two
                    // sites with the same name produce the same paths, though their index-based
                    // view names still differ.
                    string sitename = "Site(" + row["SiteName"].ToString() + ")";
                    
                    // Properties are written before the views and sub-collectors run. If
                    // AddSiteProperties throws, for example on a non-numeric column it parses, no
                    // view is registered for this site and Run fails.
                    AddSiteProperties(index, row);

                    string ViewSitePath = "DataByApplication_LT\\Alvovio_LT\\EV_LT\\EVConfig_LT\\EVSiteInfo_LT\\" + sitename;

                    // The site view and both schedule views use the same XAML resource; only the
                    // view name, class name and path differ.
                    EVUtils.AddFlowDocCreateClassView(Db, "EVSiteInfo." + index, "Alvovio.Diag.Framework.EVSiteInfo", "Alvovio.Diag.Products.ViewDocs.DominoDesktopPolicy.xaml", ViewSitePath);

                    // The site id is passed as text. Both collectors receive the same id and path,
                    // and their Run results are not checked, so this method's status does not
                    // reflect them.
                    EVServerInfo evServerInfo = new EVServerInfo(Db, row["SiteEntryId"].ToString(), ViewSitePath);
                    evServerInfo.Run();
 
                    // Runs after the server collector for the same site, sharing the same view
                    // path.
                    EVVaultStoreInfo evVaultStoreInfo = new EVVaultStoreInfo(Db, row["SiteEntryId"].ToString(), ViewSitePath);
                    evVaultStoreInfo.Run();

                    // Schedule views sit in a separate EVSchedules_LT branch, not under the
                    // EVConfig_LT site path used above.
                    string ViewSiteSchedulePath = "DataByApplication_LT\\Alvovio_LT\\EV_LT\\EVSchedules_LT\\" + sitename + "\\SiteSchedules_LT";
                    EVUtils.AddFlowDocCreateClassView(Db, "EVSiteScheduleInfo." + index, "Alvovio.Diag.Framework.EVSiteScheduleInfo", "Alvovio.Diag.Products.ViewDocs.DominoDesktopPolicy.xaml", ViewSiteSchedulePath);

                    // The task schedule document (EVUi3's EVTaskScheduleInfo) is registered under this site's schedule path.
                    EVUtils.AddFlowDocCreateClassView(Db, "EVTaskScheduleInfo." + index, "Alvovio.Diag.Framework.EVTaskScheduleInfo", "Alvovio.Diag.Products.ViewDocs.DominoDesktopPolicy.xaml", "DataByApplication_LT\\Alvovio_LT\\EV_LT\\EVSchedules_LT\\" + sitename + "\\TaskSchedules_LT");

                    // CheckTaskScheduleAlerts takes no site argument, and its query reads tasks
                    // from all sites, so each pass of this loop scans the full task list again.
                    CheckTaskScheduleAlerts();

                    index++;
                }
                
                // Reached only after every row, including its sub-collectors and the task scan,
                // has finished without an uncaught exception.
                return SdCmdTbl.Status.Success;
            }
            catch (Exception e)
            {
                // Source identifies this collector in the log. Only the exception message is
                // recorded, and control then falls through to the Failed return.
                new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
            }

            return SdCmdTbl.Status.Failed;
        }

        /// <summary>
        /// Adds a site Properties
        /// </summary>
        /// <param name="SiteIndex">To display index </param>
        /// <param name="row">Row With SiteProperites</param>        
        private void AddSiteProperties(int SiteIndex, DataRow row)
        {
            // Site-level keys share the group "EVSiteGen" plus the site index, for example
            // "EVSiteGen0" for the first row. The helper methods use their own prefixes with the
            // same index.
            string GenIndex = "EVSiteGen" + SiteIndex;
            // The site name is written before any validation, so even a row that is cut short
            // below still shows its name.
            new SdKeyValue(
                "EV",
                GenIndex,
                "Site Name",
                row["SiteName"].ToString(),
                SdKeyValueTbl.Status.Warning
                ).Write(Db);

            // ToString on a DBNull column yields an empty string, which the check below treats as
            // missing.
            string DefaultWebAppUri = row["DefaultWebAppURL"].ToString();
            string SiteId = row["SiteEntryId"].ToString();
            // This parse runs before the emptiness check, so a null or non-numeric
            // UsersCanDeleteItems throws FormatException and ends Run as Failed.
            int UserDeleteItems = int.Parse(row["UsersCanDeleteItems"].ToString());

            // When either value is empty, the method stops after the site name. No URL, port,
            // version, branch-specific or schedule entries are written for this site.
            if (string.IsNullOrEmpty(SiteId) || string.IsNullOrEmpty(DefaultWebAppUri))
                return;

            new SdKeyValue(
                "EV",
                GenIndex,
                "Enterprise Vault Site Web App Url",
                DefaultWebAppUri,
                SdKeyValueTbl.Status.Warning
                ).Write(Db);

            // Only these two exact strings count as standard, since CompareTo returns 0 only when
            // the strings compare equal. A value such as "/EnterpriseVault/" or a full host URL
            // falls to the non-standard branch.
            if (DefaultWebAppUri.CompareTo("/EnterpriseVault") == 0)
            {
                new SdKeyValue(
                    "EV",
                    GenIndex,
                    "Enterprise Vault Site Web App Port",
                    "http (80)",
                    SdKeyValueTbl.Status.Warning
                    ).Write(Db);
            }
            else if (DefaultWebAppUri.CompareTo("<https>/EnterpriseVault") == 0)
            {
                new SdKeyValue(
                    "EV",
                    GenIndex,
                    "Enterprise Vault Site Web App Port",
                    "https (443)",
                    SdKeyValueTbl.Status.Warning
                    ).Write(Db);
            }
            else
            {
                new SdKeyValue(
                    "EV",
                    GenIndex,
                    "Enterprise Vault Site Web App Port",
                    "is non standard",
                    SdKeyValueTbl.Status.Warning
                    ).Write(Db);

                // Besides the site group entry, a non-standard value adds an Alert in the shared
                // "EVAlerts" group under the key "EVSiteWebPort", naming the site and URL. Every
                // site uses that same key.
                new SdKeyValue(
                    "EV",
                    "EVAlerts",
                    "EVSiteWebPort",
                    string.Format("Enterprise Vault Site ({0}) Web App Port ({1} ) is non standard", row["SiteName"].ToString(), DefaultWebAppUri),
                    SdKeyValueTbl.Status.Alert
                    ).Write(Db);
            }

            // GetSchema does not throw. If its query fails, its fallback text is written as the
            // version value.
            string SchemaVersion = GetSchema();
            new SdKeyValue(
                    "EV",
                    GenIndex,
                    "Version Of EV Directory Database",
                    SchemaVersion,
                    SdKeyValueTbl.Status.Warning
                    ).Write(Db);

            bool IsEV2010 = false;

            // The branch depends on the installed product version, not on anything in the site
            // row, so every site takes the same branch within one run.
            string ProdVersion = SdProd.GetVersion(Db, "EV");
            EVVersionType version = EVUtils.GetEVVersionType(ProdVersion);

            // Version10 and any later enum value select the newer branch; any lower value takes
            // the older one.
            if (version >= EVVersionType.Version10)
                IsEV2010 = true;

            if (IsEV2010)
            {
                // Columns 36 and 37 are read by position from the Select * result, so this depends
                // on the table's column order. The older branch reads the named
                // PSTHoldingDirectory and PSTHoldingLimit columns instead.
                new SdKeyValue(
                    "EV",
                    GenIndex ,
                    "PST Holding folder",
                    row[36].ToString(),
                    SdKeyValueTbl.Status.Warning
                    ).Write(Db);

                new SdKeyValue(
                    "EV",
                    GenIndex,
                    "PST Holding Limit (in Gb)",
                    row[37].ToString(),
                    SdKeyValueTbl.Status.Warning
                    ).Write(Db);

                // Each of these three helpers writes to its own group. Any of them may throw from
                // a cast or parse, which skips the remaining steps for this site, including the
                // schedule checks, and ends Run as Failed.
                GetAdvancedIndexingTab(SiteIndex, SiteId);

                GetArchiveSettings10(SiteIndex, row);

                GetStorageTab10(SiteIndex, row);
               
            }           
            else
            {
                new SdKeyValue(
                    "EV",
                    GenIndex,
                    "PST Holding folder",
                    row["PSTHoldingDirectory"].ToString(),
                    SdKeyValueTbl.Status.Warning
                    ).Write(Db);

                new SdKeyValue(
                    "EV",
                    GenIndex,
                    "PST Holding Limit (in Gb)",
                    row["PSTHoldingLimit"].ToString(),
                    SdKeyValueTbl.Status.Warning
                    ).Write(Db);

                // The older path has no advanced indexing step. Its indexing level comes from the
                // row's DefaultIndexingLevel inside GetArchiveSettings9.
                GetArchiveSettings9(SiteIndex, row);

                GetStorageTab9(SiteIndex, row);
            }           

            // The three default schedules below follow one pattern. A value starting with "00" is
            // reported as disabled. A value starting with "3c" or "0f" is reported as
            // round-the-clock only if it contains the run of 'f' characters written in the check.
            // Any other value writes nothing. All go to "EVAlerts" with Info status and a fixed
            // key per schedule type, so all sites share these keys.
            string ArchiveSchedule = row["DefaultArchivingSchedule"].ToString();

            // StartsWith with a string argument is case-sensitive, so an upper-case "3C" prefix
            // matches none of these branches.
            if (ArchiveSchedule.StartsWith("00"))
            {
                new SdKeyValue(
                    "EV",
                    "EVAlerts",
                    "DefaultArchivingSchedule",
                    string.Format("Site {0} : Default Archiving Schedule is disabled", row["SiteName"].ToString()),
                    SdKeyValueTbl.Status.Info
                    ).Write(Db);
            }
            else if (ArchiveSchedule.StartsWith("3c"))
            {
                // Contains accepts the run anywhere in the value, so extra characters before or
                // after it still match. The task checks in CheckTaskScheduleAlerts require an
                // exact match instead.
                if (ArchiveSchedule.Contains("ffffffffffffffffffffffffffffffffffffffffff"))
                {

                    new SdKeyValue(
                        "EV",
                        "EVAlerts",
                        "DefaultArchivingSchedule",
                        string.Format("Site {0} : Default Archiving Schedule is 24 hours by 7 days a week", row["SiteName"].ToString()),
                        SdKeyValueTbl.Status.Info
                        ).Write(Db);
                }
            }
            else if (ArchiveSchedule.StartsWith("0f"))
            {
                // This prefix requires a much longer run than the "3c" case. A value with the "0f"
                // prefix but a shorter run writes no entry.
                if (ArchiveSchedule.Contains("ffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffff"))
                {

                    new SdKeyValue(
                        "EV",
                        "EVAlerts",
                        "DefaultArchivingSchedule",
                        string.Format("Site {0} : Default Archiving Schedule is 24 hours by 7 days a week", row["SiteName"].ToString()),
                        SdKeyValueTbl.Status.Info
                        ).Write(Db);
                }
            }

            // Public Folder Schedule

            string PublicFolderSchedule = row["DefaultPublicFolderSchedule"].ToString();

            // Same rules as the archiving schedule, applied to the public folder column under the
            // key "DefaultPublicFolderSchedule".
            if (PublicFolderSchedule.StartsWith("00"))
            {
                new SdKeyValue(
                    "EV",
                    "EVAlerts",
                    "DefaultPublicFolderSchedule",
                    string.Format("Site {0} : Default Public Folder Schedule is disabled", row["SiteName"].ToString()),
                    SdKeyValueTbl.Status.Info
                    ).Write(Db);
            }
            else if (PublicFolderSchedule.StartsWith("3c"))
            {
                if (PublicFolderSchedule.Contains("ffffffffffffffffffffffffffffffffffffffffff"))
                {

                    new SdKeyValue(
                        "EV",
                        "EVAlerts",
                        "DefaultPublicFolderSchedule",
                        string.Format("Site {0} : Default Public Folder Schedule is 24 hours by 7 days a week", row["SiteName"].ToString()),
                        SdKeyValueTbl.Status.Info
                        ).Write(Db);
                }
            }
            else if (PublicFolderSchedule.StartsWith("0f"))
            {
                if (PublicFolderSchedule.Contains("ffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffff"))
                {

                    new SdKeyValue(
                        "EV",
                        "EVAlerts",
                        "DefaultPublicFolderSchedule",
                        string.Format("Site {0} : Default Public Folder Schedule is 24 hours by 7 days a week", row["SiteName"].ToString()),
                        SdKeyValueTbl.Status.Info
                        ).Write(Db);
                }
            }

            // Expiry Schedule

            string PublicExpirySchedule = row["DefaultExpirySchedule"].ToString();

            // Same rules again for the expiry column. GetStorageTab10 and GetStorageTab9 also read
            // this column's first two characters.
            if (PublicExpirySchedule.StartsWith("00"))
            {
                new SdKeyValue(
                    "EV",
                    "EVAlerts",
                    "DefaultExpirySchedule",
                    string.Format("Site {0} : Default Expiry Schedule is disabled", row["SiteName"].ToString()),
                    SdKeyValueTbl.Status.Info
                    ).Write(Db);
            }
            else if (PublicExpirySchedule.StartsWith("3c"))
            {
                if (PublicExpirySchedule.Contains("ffffffffffffffffffffffffffffffffffffffffff"))
                {

                    new SdKeyValue(
                        "EV",
                        "EVAlerts",
                        "DefaultExpirySchedule",
                        string.Format("Site {0} : Default Expiry Schedule is 24 hours by 7 days a week", row["SiteName"].ToString()),
                        SdKeyValueTbl.Status.Info
                        ).Write(Db);
                }
            }
            else if (PublicExpirySchedule.StartsWith("0f"))
            {
                if (PublicExpirySchedule.Contains("ffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffff"))
                {

                    new SdKeyValue(
                        "EV",
                        "EVAlerts",
                        "DefaultExpirySchedule",
                        string.Format("Site {0} : Default Expiry Schedule is 24 hours by 7 days a week", row["SiteName"].ToString()),
                        SdKeyValueTbl.Status.Info
                        ).Write(Db);
                }
            }
           
        }

        /// <summary>
        /// GetAdvancedIndexing Tab Properties
        /// </summary>
        /// <param name="index">site index</param>      
        /// <param name="SiteID">Site ID</param>
        private void GetAdvancedIndexingTab(int index, string SiteID)
        {
            // Joins each extended setting of the site, matched on RootId, to its type to get the
            // display name and data type. The column positions 0, 1, 3 and 4 read below follow
            // this select list, so reordering it changes what is read. Single quotes in the id are
            // doubled so the id stays inside the quoted literal.
            string Cmd = "SELECT dbo_SettingType.settingDisplayName, dbo_SettingType.settingDataType, dbo_ExtendedSetting.settingTypeId, dbo_ExtendedSetting.settingValueNumeric, dbo_ExtendedSetting.settingValueText" +
                " FROM dbo_ExtendedSetting, dbo_SettingType " +
                " WHERE dbo_ExtendedSetting.settingTypeId = dbo_SettingType.settingTypeId AND " +
                " dbo_ExtendedSetting.RootId = '" + (SiteID ?? string.Empty).Replace("'", "''") + "' ";
                
            DataTable dt = Sql.ExecuteRows(Db, Cmd, DbException.Throw.Yes);

            // A null table writes nothing, and an empty table also writes nothing because the loop
            // has no rows.
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    string settingName = row[0].ToString();
                    string settingValue = row[4].ToString();
                    SdKeyValueTbl.Status StatusType = Diag.Tables.SdKeyValueTbl.Status.Warning;
                    // All settings of one site go to "EVSiteInfoAdvIdx" plus the site index, keyed
                    // by display name, so duplicate display names yield duplicate keys.
                    string GenIndex = "EVSiteInfoAdvIdx" + index;

                    // settingDataType 0 selects the numeric column, and any other value selects
                    // the text column. The cast unboxes, so it throws InvalidCastException unless
                    // the value is a boxed int; a DBNull or long fails and ends Run as Failed.
                    if ((int)row[1] == 0)
                        settingValue = row[3].ToString();
                    else
                        settingValue = row[4].ToString();

                    // Empty values, including a DBNull in the selected column, are shown as "Not
                    // Set" so every setting still gets an entry.
                    if (string.IsNullOrEmpty(settingValue))
                        settingValue = "Not Set";

                    new SdKeyValue(
                        "EV",
                        GenIndex,
                        settingName,
                        settingValue,
                        StatusType
                        ).Write(Db);
                }
            }
        }

        /// <summary>
        /// Vault Setting tab Properties for EV10x
        /// </summary>
        /// <param name="index">site index</param>      
        /// <param name="row">Row With SiteProperites</param>
        private void GetArchiveSettings10 ( int index, DataRow row )
        {
            SdKeyValueTbl.Status StatusType = Diag.Tables.SdKeyValueTbl.Status.Warning;
            // The "EVSiteInfoArchive" group name is shared with GetArchiveSettings9; only one of
            // the two runs for a given site.
            string GenIndex = "EVSiteInfoArchive" + index;

            string SiteId = row["SiteEntryId"].ToString();
            // Zero means "No" and any other integer means "Yes". A null or non-numeric value
            // throws FormatException.
            int UserDeleteItems = int.Parse(row["UsersCanDeleteItems"].ToString());

            if (UserDeleteItems == 0)
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Can user delete items from Enterprise Vault",
                               "No",
                               StatusType
                               ).Write(Db);
            }
            else
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Can user delete items from Enterprise Vault",
                               "Yes",
                               StatusType
                               ).Write(Db);
            }
            // Unlike the older path, the indexing level goes to a separate "EVSiteInfoIdx" group
            // rather than the archive group.
            string IdxType = "EVSiteInfoIdx" + index;

            // GetIndexingLevel returns -1 when its query throws.
            int IndexingLevel = GetIndexingLevel(SiteId);

            // Only 0 and 2 write an entry. The values 1 and -1, and any other number, write
            // nothing.
            switch (IndexingLevel)
            {
                case 0:
                    {
                        new SdKeyValue(
                                       "EV",
                                       IdxType,
                                       "Indexing Level ",
                                       "Brief",
                                       StatusType
                                       ).Write(Db);
                        break;
                    }
                case 1:
                    break;
                case 2:
                    {
                        new SdKeyValue(
                                       "EV",
                                       IdxType,
                                       "Indexing Level ",
                                       "Full",
                                       StatusType
                                       ).Write(Db);
                        break;
                    }
            }
        }

        /// <summary>
        /// Vault Setting tab Properties For EV9X
        /// </summary>
        /// <param name="index">site index</param>      
        /// <param name="row">Row With SiteProperites</param>
        private void GetArchiveSettings9(int index, DataRow row)
        {

            SdKeyValueTbl.Status StatusType = Diag.Tables.SdKeyValueTbl.Status.Warning;
            // Uses the same archive group name as GetArchiveSettings10.
            string GenIndex = "EVSiteInfoArchive" + index;

            // Same yes/no rule as the newer version; a non-numeric value throws FormatException.
            int UserDeleteItems = int.Parse(row["UsersCanDeleteItems"].ToString());

            if (UserDeleteItems == 0)
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Can user delete items from Enterrpise Vault",
                               "No",
                               StatusType
                               ).Write(Db);
            }
            else
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                                "Can user delete items from Enterrpise Vault",
                               "Yes",
                               StatusType
                               ).Write(Db);
            }

            // bool.Parse accepts only "True" or "False", in any case and with surrounding spaces.
            // A numeric "1" or "0", or an empty value, throws FormatException.
            bool DumpsterEnabled = bool.Parse(row["DumpsterEnabled"].ToString());

            if (DumpsterEnabled)
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Enable recovery of deleted items",
                               "Enabled",
                               StatusType
                               ).Write(Db);
            }
            else
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                                "Enable recovery of deleted items",
                               "Disabled",
                               StatusType
                               ).Write(Db);
            }


            // Written as the raw column text with no unit added.
            new SdKeyValue(
                           "EV",
                            GenIndex,
                            "Number of days until items are permanently deleted",
                            row["DumpsterPeriod"].ToString().ToString(),
                            StatusType
                            ).Write(Db);


            // Also written as raw column text.
            new SdKeyValue(
                           "EV",
                            GenIndex,
                            "Retain Archive transaction history for",
                            row["RetainArchiveHistory"].ToString(),
                            StatusType
                            ).Write(Db);

            // Here the level comes straight from the site row. The values 0, 1 and 2 map to Brief,
            // Medium and Full, any other number writes nothing, and a non-numeric value throws.
            int IndexingLevel = int.Parse(row["DefaultIndexingLevel"].ToString());

            switch (IndexingLevel)
            {
                case 0:
                    {
                        new SdKeyValue(
                                       "EV",
                                       GenIndex,
                                       "Indexing Level ",
                                       "Brief",
                                       StatusType
                                       ).Write(Db);
                        break;
                    }
                case 1:
                    {
                        new SdKeyValue(
                                      "EV",
                                      GenIndex,
                                      "Indexing Level ",
                                      "Medium",
                                      StatusType
                                      ).Write(Db);
                        break;
                    }
                case 2:
                    {
                        new SdKeyValue(
                                       "EV",
                                       GenIndex,
                                       "Indexing Level ",
                                       "Full",
                                       StatusType
                                       ).Write(Db);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns IndexingLevel from the Database
        /// </summary>        
        /// <param name="SiteId">siteId</param>    
        /// <returns>IndexLevel for the Site</returns>
        private int GetIndexingLevel(string SiteId)
        {
            try
            {                
                // The level is read from dbo_IndexingSettings by ContainerId, not from the site
                // row. Single quotes in the id are doubled.
                string GetIndexingLevel = string.Format("Select IndexingLevel from dbo_IndexingSettings where  ContainerId = '{0}'", (SiteId ?? string.Empty).Replace("'", "''"));

                // Any exception from the query or conversion is caught and mapped to -1.
                return Sql.ExecuteScalar<int>(Db, GetIndexingLevel);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns Directory Database Version from the Database
        /// </summary>        
        /// <returns>Schema Version</returns>
        private string GetSchema()
        {
            try
            {                
                // Reads one SchemaVersion from dbo_DirectoryEntry. The query has no site filter,
                // so the same value is written for every site.
                return Sql.ExecuteScalar<string>(Db, "SELECT SchemaVersion from dbo_DirectoryEntry LIMIT 1;");
            }
            catch (Exception)
            {
                // The fallback text becomes the displayed version instead of an error, so only its
                // content tells it apart from a real value.
                return "DirectoryEntry does not exists";
            }
        }

        /// <summary>
        /// Gets Storage Tab Settings for EV2010
        /// </summary>        
        /// <param name="index">site index</param>      
        /// <param name="row">Row With SiteProperites</param>
        private void GetStorageTab10(int index, DataRow row)
        {
            SdKeyValueTbl.Status StatusType = Diag.Tables.SdKeyValueTbl.Status.Warning;
            // The "EVSiteInfoStorage" group plus site index is shared with GetStorageTab9.
            string GenIndex = "EVSiteInfoStorage" + index;

            // 0 means archived date and any other integer means modified date; non-numeric text
            // throws.
            int Base = int.Parse(row["ExpiryDateBasis"].ToString());

            if (Base == 0)
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Base Expiry on ",
                               "Archived Date",
                               StatusType
                              ).Write(Db);
            }
            else
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Base Expiry on ",
                               "Modified date",
                               StatusType
                               ).Write(Db);
            }

            string Expiry = row["DefaultExpirySchedule"].ToString();

            // Only the first two characters are compared. Substring throws
            // ArgumentOutOfRangeException if the column text is shorter than two characters,
            // including the empty text from a DBNull value.
            Expiry = Expiry.Substring(0, 2);

            // A "00" prefix is reported as disabled with Info status. Every other prefix,
            // including "3c" and "0f", counts as enabled.
            if (Expiry.CompareTo("00") == 0)
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Storage Expiry ",
                               "is Disabled",
                               SdKeyValueTbl.Status.Info
                               ).Write(Db);
            }
            else
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Storage Expiry ",
                               "is Enabled",
                               StatusType
                               ).Write(Db);
            }

            // 0 is normal mode. Any other integer is reported as report mode with Info status.
            int ExpiryReport = int.Parse(row["ExpiryReportMode"].ToString());

            if (ExpiryReport == 0)
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Storage Expiry  ",
                               "is in Normal mode",
                               StatusType
                               ).Write(Db);
            }
            else
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Storage Expiry ",
                               "is in Report Mode",
                               SdKeyValueTbl.Status.Info
                               ).Write(Db);
            }            
        }

        /// <summary>
        /// Gets Storage Tab Settings for EV9X
        /// </summary>        
        /// <param name="index">site index</param>      
        /// <param name="row">Row With SiteProperites</param>
        private void GetStorageTab9(int index, DataRow row)
        {

            SdKeyValueTbl.Status StatusType = Diag.Tables.SdKeyValueTbl.Status.Warning;
            // Same group name as GetStorageTab10.
            string GenIndex = "EVSiteInfoStorage" + index;

            int Base = int.Parse(row["ExpiryDateBasis"].ToString());

            if (Base == 0)
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Base Expiry on ",
                               "Archived Date",
                               StatusType
                              ).Write(Db);
            }
            else
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Base Expiry on ",
                               "Modified date",
                               StatusType
                               ).Write(Db);
            }

            string Expiry = row["DefaultExpirySchedule"].ToString();

            // Same two-character rule as GetStorageTab10; this method differs only in writing
            // "Never" for a "00" prefix.
            Expiry = Expiry.Substring(0, 2);

            if (Expiry.CompareTo("00") == 0)
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Storage Expiry ",
                               "Never",
                               SdKeyValueTbl.Status.Info
                               ).Write(Db);
            }
            else
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Storage Expiry ",
                               "is Enabled",
                               StatusType
                               ).Write(Db);
            }

            // Same normal/report rule as the newer version.
            int ExpiryReport = int.Parse(row["ExpiryReportMode"].ToString());

            if (ExpiryReport == 0)
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Storage Expiry  ",
                               "is in Normal mode",
                               StatusType
                               ).Write(Db);
            }
            else
            {
                new SdKeyValue(
                               "EV",
                               GenIndex,
                               "Storage Expiry ",
                               "is in Report Mode",
                               SdKeyValueTbl.Status.Info
                               ).Write(Db);
            }
        }

        /// <summary>
        /// Gets Task Schedule Alerts where the Task Schedule is set for `24 hours a day by 7 days a week'
        /// or for 'Disabled'.
        /// Checks the value set in dbo_Task.Schedule column and comapres with different cases
        /// </summary>             
        private void CheckTaskScheduleAlerts()
        {
            try
            {

                // Joins each task to its site so the site's default archiving schedule is
                // available when the task uses it. Task types 1, 8, 11 and 15 are excluded, and
                // rows come from all sites, not only the one Run is processing.
                string Cmd = "select T.SiteEntryId, T.Name, T.UseSiteSchedule, T.Schedule, S.DefaultArchivingSchedule from dbo_Task " +
                    " T  join dbo_SiteEntry " +
                    " S on T.SiteEntryId = S.SiteEntryId" +
                    " where [TaskType] not in ( '1', '8', '11', '15')";

                DataTable dt = Sql.ExecuteRows(Db, Cmd, DbException.Throw.Yes);

                // No tasks means no alerts and no log entry.
                if (dt == null || dt.Rows.Count <= 0)
                    return ;

                foreach (DataRow row in dt.Rows)
                {
                    // 0 means the task has its own Schedule. Any other value means it follows the
                    // site's default archiving schedule. A non-numeric value throws and is logged
                    // by the catch below.
                    int UseSiteSchedule = int.Parse(row["UseSiteSchedule"].ToString());

                    if (UseSiteSchedule == 0)
                    {
                        string TaskSchedule = row["Schedule"].ToString();

                        // For a task's own schedule, a "00" prefix means disabled. The two
                        // round-the-clock values must match exactly, including the trailing "3c"
                        // or "0f". So, unlike the site checks, a value with extra characters
                        // writes nothing, and so does any other value.
                        if (TaskSchedule.StartsWith("00"))
                        {
                            new SdKeyValue(
                                    "EV",
                                    "EVAlerts",
                                    "TaskSchedule",
                                    string.Format("Task {0} : Task Schedule is Disabled", row["Name"].ToString()),
                                    SdKeyValueTbl.Status.Info
                                    ).Write(Db);
                        }
                        else if (TaskSchedule.CompareTo("3cffffffffffffffffffffffffffffffffffffffffff3c") == 0)
                        {

                            new SdKeyValue(
                                "EV",
                                "EVAlerts",
                                "TaskSchedule",
                                string.Format("Task {0} : Task Schedule is 24 hours by 7 days a week", row["Name"].ToString()),
                                SdKeyValueTbl.Status.Info
                                ).Write(Db);

                        }
                        else if (TaskSchedule.CompareTo("0fffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffff0f") == 0)
                        {

                            new SdKeyValue(
                                "EV",
                                "EVAlerts",
                                "TaskSchedule",
                                string.Format("Task {0} : Task Schedule is 24 hours by 7 days a week", row["Name"].ToString()),
                                SdKeyValueTbl.Status.Info
                                ).Write(Db);
                        }
                    }
                    else
                    {
                        // A task following the site schedule is always reported: with Info status
                        // when that schedule starts with "00", otherwise as an Alert whatever the
                        // schedule content.
                        string TaskSchedule = row["DefaultArchivingSchedule"].ToString();

                        if (TaskSchedule.StartsWith("00"))
                        {
                            new SdKeyValue(
                                   "EV",
                                   "EVAlerts",
                                   "TaskSchedule",
                                   string.Format("Task {0} : Task Schedule is set to use the site schedule which is disabled", row["Name"].ToString()),
                                   SdKeyValueTbl.Status.Info
                                   ).Write(Db);
                        }
                        else
                        {
                            new SdKeyValue(
                                   "EV",
                                   "EVAlerts",
                                   "TaskSchedule",
                                   string.Format("Task {0} : Task Schedule is set to use the site schedule", row["Name"].ToString()),
                                   SdKeyValueTbl.Status.Alert
                                   ).Write(Db);
                        }
                    }
                }
            }

            catch (Exception e)
            {
                // Errors here are logged under this object's name and caught, so a failed task
                // scan does not change Run's status or stop later sites.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
            }
        }
    }
}
