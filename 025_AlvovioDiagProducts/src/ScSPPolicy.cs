/*
 * Collects the SharePoint archiving policies from the product's database tables, writes them as
 * key/value entries grouped per policy, then registers a view to show them. Run first reads the
 * archive-type flags stored as a product variable and stops with OK when SharePoint archiving is
 * not among them. UpdateKeyValuePairs walks the policy rows of type 2 and, for each one, writes
 * its general fields and calls the tab methods, each of which queries related tables and writes
 * its own key group named with the same policy index. Exceptions inside a tab method are caught
 * there, so a bad field or query drops only that tab's remaining keys; exceptions raised elsewhere
 * in the policy loop reach Run, which logs them and returns Error.
 */
using System;
using System.Data;
using System.IO;
using System.Management;
using Microsoft.Win32;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Views;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class ScSPPolicy : Collector
    {

        public override string ProgressOperation
        {
            get { return "ScSPPolicy_LT"; }
        }

        /// <summary>
        /// Returns OK when SharePoint archiving is off, or when policies were written and the view
        /// registered; NoTarget when no type-2 policy rows exist; and Error after logging any
        /// exception that escapes the collection.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {

            try
            {
                // Check whether the Vault stores are enabled with Shared Sharepoint archiving 
                EVArchiveType ArchiveTypList = (EVArchiveType)SdProdVar.Get<int>(this.Db, "EVArchiveType");
                // The stored int is treated as a flag set, so a value that holds only other
                // archive bits ANDs with SharePointArch to something other than SharePointArch,
                // and nothing is collected.
                if ((ArchiveTypList & EVArchiveType.SharePointArch) != EVArchiveType.SharePointArch)
                {
                    return SdCmdTbl.Status.OK;
                }




                // Update the keys
                if (UpdateKeyValuePairs() )
                {
                    // The view is written only after at least one policy's keys exist; it points
                    // the UI at a control type in EVUi3.dll under this tree path.
                    new ScUserControlView(this.Source, @"DataByApplication_LT\Alvovio_LT\EV_LT\SPArchiving_LT\SPPolicy_LT", "EVUi3.dll", "Alvovio.Diag.Products.SharepointPolicyView").Write(this.Db);
                    return SdCmdTbl.Status.OK;
                }
                else
                {
                    return SdCmdTbl.Status.NoTarget;
                }


            }
            catch (Exception e)
            {
                // Only the message is logged; control then falls through to the final return, so
                // the result is Error.
                new CmdLogEntry(this.Source, SdCmdLogTbl.EntryType.Error, e.Message).Write(this.Db);
            }
            return SdCmdTbl.Status.Error;
        }

        // Escape a value for use inside a quoted SQL literal
        private static string SqlLiteral(string value)
        {
            // Doubles each single quote, so it's becomes it''s and the value stays inside the
            // surrounding quotes of the SQL literal; null is passed through, and String.Format
            // then renders it as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        // Update the keys
        private bool UpdateKeyValuePairs()
        {
            // Fetches every policy whose potype is '2'; a null or empty result makes the method
            // return false, which Run turns into NoTarget.
            String mQuery = "Select * from dbo_PolicyEntry where potype = '2' ";

            DataTable Data = Sql.ExecuteRows(Db, mQuery, DbException.Throw.Yes);
            if (Data == null || Data.Rows.Count <= 0)
            {
                return false;
            }

            // The index numbers the policies in row order from 0 and is passed to every tab
            // method, so all groups for one policy share it: the second policy writes
            // SPPolicyGen1, SPPolicyTargets1, SPPolicyPruning1 and so on.
            int index = 0;
            foreach (DataRow row in Data.Rows)
            {
                // The general fields are read by column position (3, 4 and 6) from the Select *
                // result, so they depend on the table's column order.
                String RegistryName = "SPPolicyGen" + index;

                // Policy Name
                new SdKeyValue("EV", RegistryName, "Name_LT", row[3].ToString()).Write(Db);
                // Description
                new SdKeyValue("EV", RegistryName, "Description_LT", row[4].ToString()).Write(Db);
                // LastModified
                new SdKeyValue("EV", RegistryName, "LastModified_LT", row[6].ToString()).Write(Db);

                // The SharePoint entry id is looked up with the value in column 0 of the policy
                // row; the Targets tab is keyed by that id rather than by the policy id.
                String mQuerySharePointPolicy = String.Format("SELECT SharePointPolicyEntryId from dbo_SharePointPolicyEntry where poPolicyEntryId = '{0}'", SqlLiteral(row[0].ToString()));
                String SharePointPolicyEntryId = Sql.ExecuteScalar<string>(Db, mQuerySharePointPolicy);

                GetTargetsTab(index, SharePointPolicyEntryId);      // Targets
                
                // Get other values
                String mQueryPolicySettings = String.Format("SELECT * FROM dbo_SpPrPolicySettingsEntry where poPolicyEntryId = '{0}' ", SqlLiteral(row["poPolicyEntryId"].ToString()));
                // Settings are found by the poPolicyEntryId column; when no row matches, the
                // Pruning, Shortcuts, Permissions and Drafts groups are not written for this
                // policy, and when several match only the first is used.
                DataTable PolicySettings = Sql.ExecuteRows(Db, mQueryPolicySettings, DbException.Throw.No);
                if (PolicySettings != null && PolicySettings.Rows.Count > 0)
                {
                    GetPruningTab(index, PolicySettings.Rows[0]);       // Pruning
                    GetShortCutsTab(index, PolicySettings.Rows[0]);     // Shortcuts
                    GetPermissionsTab(index, PolicySettings.Rows[0]);   // Permissions
                    GetDraftsTab(index, PolicySettings.Rows[0]);        // Drafts
                }


                // Rules are looked up with column 0 of the policy row and are written whether or
                // not a settings row was found.
                GetRulesTab(index, row[0].ToString());   // Rules
               

                // Incremented only after all tabs for this row are written, keeping every group of
                // one policy on the same number.
                index++;
            }
            return true;
        }


        // Get the Targets tab
        private void GetTargetsTab(int index, string SharePointPolicyEntryId)
        {
            // Writes one Server key per server row, then one Site Collection key per TLS target
            // and one Site Path key per path target, all under SPPolicyTargets plus the index.
            // Each step returns early when its query gives no rows, so with no servers neither
            // targets nor paths are written, and with no TLS targets the paths are skipped too.
            try
            {
                String RegistryName = "SPPolicyTargets" + index;

                String mQuery = String.Format("SELECT * FROM dbo_SharePointServerEntry where SharePointPolicyEntryId = '{0}' ", SqlLiteral(SharePointPolicyEntryId));

                DataTable Server = Sql.ExecuteRows(Db, mQuery, DbException.Throw.No);

                if (Server == null || Server.Rows.Count <= 0)
                {
                    return;
                }

                
                // The same key name, Server, is written once for each server row in the group.
                foreach (DataRow row in Server.Rows)
                {
                    // Server Name
                    new SdKeyValue("EV", RegistryName, "Server", row["ServerURL"].ToString()).Write(Db);
                }
                
               


                String mQueryTarget = String.Format("select SPT.TLSPathURL,  SPS.ServerURL from dbo_SharePointTLSTarget  SPT  join dbo_SharePointServerEntry SPS on SPT.SharePointServerEntryId = SPS.SharePointServerEntryId  where SPT.SharePointPolicyEntryId = '{0}' ", SqlLiteral(SharePointPolicyEntryId));

                DataTable tlsTarget = Sql.ExecuteRows(Db, mQueryTarget, DbException.Throw.No);

                if (tlsTarget == null || tlsTarget.Rows.Count <= 0)
                {
                    return;
                }                
                foreach (DataRow row in tlsTarget.Rows)
                {
                    String Target = String.Format("{0} [Server: {1} ]", row[0].ToString(), row[1].ToString());
                    new SdKeyValue("EV", RegistryName, "Site Collection", Target).Write(Db);
                }


                // Path targets are joined through their TLS target to reach the server URL, so a
                // path whose TLS target or server row is absent is not returned by the inner
                // joins.
                String mQuerySPPTarget = String.Format("select SPPT.PathURL, SSR.ServerURL from dbo_SharePointPathTarget SPPT  join dbo_SharePointTLSTarget STP on SPPT.SharePointTLSTargetEntryId = STP.SharePointTLSTargetEntryId  join dbo_SharePointServerEntry SSR on STP.SharePointServerEntryId = SSR.SharePointServerEntryId  where SPPT.SharePointPolicyEntryId = '{0}'", SqlLiteral(SharePointPolicyEntryId));

                DataTable sppTarget = Sql.ExecuteRows(Db, mQuerySPPTarget, DbException.Throw.No);

                if (sppTarget == null || sppTarget.Rows.Count <= 0)
                {
                    return;
                }
                foreach (DataRow row in sppTarget.Rows)
                {
                    String Target = String.Format("{0} [Server: {1} ]", row[0].ToString(), row[1].ToString());
                    new SdKeyValue("EV", RegistryName, "Site Path", Target).Write(Db);
                }
            }
            catch (Exception)
            {
            }
        }

        // Get the Pruning Tab
        private void GetPruningTab(int index, DataRow rowPolicySettings)
        {
            try
            {
                String RegistryName = "SPPolicyPruning" + index;

                // int.Parse throws on an empty or non-numeric value; the catch below then leaves
                // the Pruning key unwritten for this policy.
                int pruningLevel = int.Parse(rowPolicySettings["spPrPruningLevel"].ToString());

                String Description;
                // Levels 0 and 1 have fixed texts; any other level, for example 2 with
                // spPrPruneToVersions 3, gives "Prune to 3 version of the document".
                if (pruningLevel == 0)
                {
                    Description = "Leave document in SharePoint";
                }
                else if (pruningLevel == 1)
                {
                    Description = "Delete document from SharePoint once archived";
                }
                else
                {
                    Description = String.Format("Prune to {0} version of the document", rowPolicySettings["spPrPruneToVersions"].ToString());
                }
                new SdKeyValue("EV", RegistryName, "Pruning Level", Description).Write(Db);

            }
            catch (Exception)
            {

            }
        }

        // Get the Shortcuts tab
        private void GetShortCutsTab(int index, DataRow rowPolicySettings)
        {

            try
            {
                String RegistryName = "SPPolicyShortcuts" + index;
                // RemoveUnit is cast to TimePeriodUnits with no range check; Enum.GetName returns
                // null for an undefined number, which String.Format prints as empty text.
                TimePeriodUnits unit = (TimePeriodUnits)int.Parse(rowPolicySettings["RemoveUnit"].ToString());
                int itemAction = int.Parse(rowPolicySettings["RemoveOldItems"].ToString());

                String Description;
                // RemoveOldItems 0 writes a fixed text, 1 means replace with shortcuts, and any
                // other value means remove without shortcuts; for example 1 with RemovePeriod 6
                // gives the shortcut text ending in "after 6 " followed by the unit name.
                if (itemAction == 0)
                {
                    Description = "Do Not Remove old archived items from SharePoint";
                }
                else if (itemAction == 1)
                {
                    Description = String.Format("Remove old archived items from SharePoint and replace them with shortcuts after {0} {1}", rowPolicySettings["RemovePeriod"].ToString(), Enum.GetName(typeof(TimePeriodUnits), unit) );
                }
                else
                {

                    Description = String.Format("Remove old archived items from SharePoint after {0} {1} and do not replace items with ShortCuts", rowPolicySettings["RemovePeriod"].ToString(), Enum.GetName(typeof(TimePeriodUnits), unit));
                }
                new SdKeyValue("EV", RegistryName, "Remove Items Status", Description).Write(Db);

            }
            catch (Exception)
            {
            }
        }



        // Get the Rules tab
        private void GetRulesTab(int index, string PolicyID)
        {
            try
            {
                

                // Only rules with ruEnabled '1' are returned, ordered by ruRanking, and rowid is
                // selected so that each rule gets its own key group.
                String mQuery = String.Format("SELECT rowid, * from dbo_SpPolicyRulesEntry where poPolicyEntryId = '{0}'  and ruEnabled = '1' order by ruRanking ", SqlLiteral(PolicyID) );
                DataTable rules = Sql.ExecuteRows(Db, mQuery, DbException.Throw.Yes);

                if (rules == null || rules.Rows.Count <= 0)
                {
                    return;
                }
                foreach (DataRow row in rules.Rows)
                {
                    // Groups are named from the policy index and the rule's rowid, so index 0 and
                    // rowid 17 give SPPolicyRules0_17.
                    String RegistryName = "SPPolicyRules" + index + "_" + row["rowid"].ToString();

                    // Name
                    new SdKeyValue("EV", RegistryName, "Name", row["ruName"].ToString()).Write(Db);

                    // Action to do on Matched items
                    int action = int.Parse(row["ruType"].ToString());

                    // ruType 0 writes Archive, 1 writes Do Not Archive, and any other value writes
                    // Delete.
                    if (action == 0)
                    { 
                        new SdKeyValue("EV", RegistryName, "Action to perform on matching files", "Archive").Write(Db);

                    }
                    else if (action == 1)
                    {
                        new SdKeyValue("EV", RegistryName, "Action to perform on matching files", "Do Not Archive").Write(Db);
                    }
                    else
                    {
                        new SdKeyValue("EV", RegistryName, "Action to perform on matching files", "Delete").Write(Db);
                    }

                    new SdKeyValue("EV", RegistryName, "Ranking", row["ruRanking"].ToString()).Write(Db);

                    // Both flags are parsed before use, so a non-numeric value in either throws
                    // and, through the catch at the end, ends the remaining rules for this policy.
                    int fileTypesEnabled = int.Parse(row["ruFileTypesEnabled"].ToString());
                    int fileTypesExcluded = int.Parse(row["ruFileTypesExcluded"].ToString());
                    

                    // Only ruFileTypesExcluded picks the key name: 0 and 1 choose the two phrases,
                    // and any other value keeps the empty key name while the file name expression
                    // is still written.
                    String servOp = "";
                    if (fileTypesExcluded == 0)
                    {
                        servOp = "File is one of ";
                    }
                    else if (fileTypesExcluded == 1)
                    {
                        servOp = "File is not one of ";
                    }
                    new SdKeyValue("EV", RegistryName, servOp, row["ruFileNameExpression"].ToString()).Write(Db);



                    // Large Items
                    int ruLargeItemsSizeEnabled = int.Parse(row["ruLargeItemsSizeEnabled"].ToString());
                    // With size filtering on, ruLargeItemsSizeOp 0 writes the greater-than key and
                    // any other value the less-than key; the size is written as stored.
                    if (ruLargeItemsSizeEnabled == 0)
                    {
                        new SdKeyValue("EV", RegistryName, "Filter files using file size", "Un-checked").Write(Db);
                    }
                    else
                    {
                        int ruLargeItemsSizeOp = int.Parse(row["ruLargeItemsSizeOp"].ToString());

                        if (ruLargeItemsSizeOp == 0)
                        {
                            new SdKeyValue("EV", RegistryName, "Filter files using file size is greater than", row["ruLargeItemsSize"].ToString()).Write(Db);
                        }
                        else
                        {
                            new SdKeyValue("EV", RegistryName, "Filter files using file size is less than", row["ruLargeItemsSize"].ToString()).Write(Db);
                        }
                    }
                    
                    //Content type
                    int ContentTypeEnabled = int.Parse(row["ContentTypeEnabled"].ToString());
                    
                    // The library type key is written only when ContentTypeEnabled is exactly 1;
                    // any other value writes nothing for it.
                    if (ContentTypeEnabled == 1)
                    {
                        new SdKeyValue("EV", RegistryName, "SharePoint library type", row["ContentType"].ToString()).Write(Db);
                    }


                    // MetaData Enabled
                    int MetadataEnabled = int.Parse(row["MetadataEnabled"].ToString());


                    // When metadata checking is enabled, only the first metadata row for the rule
                    // is written under fixed key names; any further rows are not read.
                    if (MetadataEnabled == 1)
                    {
                        new SdKeyValue("EV", RegistryName, "Metadata Values Checking", "Enabled").Write(Db);

                        // Metadata is keyed by the rule's spPolicyRulesEntryId, not by the rowid
                        // used in the group name.
                        String mQueryMetadata = String.Format("SELECT * from dbo_SpPolicyRulesMetadataEntry where spPolicyRulesEntryId = '{0}' ", SqlLiteral(row["spPolicyRulesEntryId"].ToString()));
                        DataTable MetaData = Sql.ExecuteRows(Db, mQueryMetadata, DbException.Throw.Yes);

                        if (MetaData != null && MetaData.Rows.Count > 0)
                        {

                            
                            new SdKeyValue("EV", RegistryName, "Rank", MetaData.Rows[0]["Rank"].ToString()).Write(Db);
                            new SdKeyValue("EV", RegistryName, "Enabled", MetaData.Rows[0]["Enabled"].ToString()).Write(Db);
                            new SdKeyValue("EV", RegistryName, "Type", MetaData.Rows[0]["Type"].ToString()).Write(Db);
                            new SdKeyValue("EV", RegistryName, "Field Name", MetaData.Rows[0]["FieldName"].ToString()).Write(Db);
                            new SdKeyValue("EV", RegistryName, "Relation", MetaData.Rows[0]["Relation"].ToString()).Write(Db);
                            new SdKeyValue("EV", RegistryName, "Text Value", MetaData.Rows[0]["TextValue"].ToString()).Write(Db);
                            new SdKeyValue("EV", RegistryName, "Number Value", MetaData.Rows[0]["NumberValue"].ToString()).Write(Db);
                            new SdKeyValue("EV", RegistryName, "Date Valute Units", MetaData.Rows[0]["DateValueUnits"].ToString()).Write(Db);
                            new SdKeyValue("EV", RegistryName, "Date Value Period", MetaData.Rows[0]["DateVaulePeriod"].ToString()).Write(Db);
                            new SdKeyValue("EV", RegistryName, "Boolean Value", MetaData.Rows[0]["BooleanValue"].ToString()).Write(Db);
                        }
                    }
                    else
                    {
                        new SdKeyValue("EV", RegistryName, "Metadata Values Checking", "Disabled").Write(Db);

                    }


                }
            }
            catch (Exception)
            {
            }


        }


        // Get the Permissions Tab
        private void GetPermissionsTab(int index, DataRow rowPolicySettings)
        {

            try
            {
                String RegistryName = "SPPolicyPermissions" + index;

                // Reuses the poPolicyEntryId from the settings row to query
                // dbo_DnaPolicySettingsEntry; only the first matching row is read.
                String mQuery = String.Format("SELECT rowid, * from dbo_DnaPolicySettingsEntry where poPolicyEntryId = '{0}'", SqlLiteral(rowPolicySettings["poPolicyEntryId"].ToString()));
                DataTable Perms = Sql.ExecuteRows(Db, mQuery, DbException.Throw.Yes);

                if (Perms == null || Perms.Rows.Count <= 0)
                {
                    return;
                }

                int item = int.Parse(Perms.Rows[0]["dnaArchiveItemsWithPerItemPerms"].ToString());

                // 0 writes "Ignore them"; any other value writes the folder-permissions text.
                if (item == 0)
                {
                    new SdKeyValue("EV", RegistryName, "Archive Items with per item permissions", "Ignore them").Write(Db);
                }
                else
                {
                    new SdKeyValue("EV", RegistryName, "Archive Items with per item permissions", "Archive them with the folder permissions").Write(Db);
                }


            }
            catch (Exception)
            {
            }


        }


        private void GetDraftsTab(int index, DataRow rowPolicySettings)
        {

            try
            {
                String RegistryName = "SPPolicyDrafts" + index;

                // ArchiveDraftVersions 1 writes Yes and then checks visibility; any other value
                // writes No and ArchiveDraftsOnlyIfVisible is not read.
                int drafts = int.Parse(rowPolicySettings["ArchiveDraftVersions"].ToString());
                if (drafts == 1)
                {
                    new SdKeyValue("EV", RegistryName, "Archive draft version from SharePoint", "Yes").Write(Db);

                    int visibleDrafts = int.Parse(rowPolicySettings["ArchiveDraftsOnlyIfVisible"].ToString());
                    // The visibility key is written only when the flag is exactly 1; otherwise no
                    // key is written for it.
                    if (visibleDrafts == 1)
                    {
                        new SdKeyValue("EV", RegistryName, "Archive drafts if only Visisble", "Only archive drafts if they can be viewed by users with read access to the document").Write(Db);
                    }
                }
                else {
                    new SdKeyValue("EV", RegistryName, "Archive draft version from SharePoint", "No").Write(Db);
                }





            }
            catch (Exception)
            {
            }


        }

    }
}
