/*
 * Builds one single-column table for each dbo_PolicyEntry row with potype '2', then adds them all
 * at the end. Each table has a numbered heading and a general row, then Targets, Pruning and
 * Shortcuts sections. A Rules section follows for each enabled rule, then Permissions and Drafts.
 * Most sections read key-value entries keyed by prefix plus row index. Rule sections instead key
 * on the rule's rowid and use the first column of the policy row to find the rules.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Documents;
using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework
{
    public class EVSPPolicy : FlowDoc3
    {
        public override void CreateDoc()
        {
            // The query throws on failure, and nothing here catches it.
            DataTable SPPolicies = Sql.ExecuteRows(base.Db, "Select *  from dbo_PolicyEntry where potype = '2' ", DbException.Throw.Exception);

            // No rows, or a null result, returns before any table is built.
            if (SPPolicies == null || SPPolicies.Rows.Count <= 0)
            {
                return;
            }

            List<System.Windows.Documents.Block> BlockToAddCollection = new List<System.Windows.Documents.Block>();

            int index = 0;

            foreach (DataRow row in SPPolicies.Rows)
            {                
                // Create the main SP table and sub header
                System.Windows.Documents.Table SPpolicyTable = EVFlowDocUtils.CreateTable(1);
                SPpolicyTable.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;
                
                // The heading shows index + 1, while the data keys below use the 0-based index.
                System.Windows.Documents.TableRow SPPolicyHeadRow = EVFlowDocUtils.EVHeaderRow(LtString.Format("SPPolicyIndexed_LT",(index + 1)));
                SPPolicyHeadRow.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as System.Windows.Style;
                SPpolicyTable.RowGroups[0].Rows.Add(SPPolicyHeadRow);
                SPpolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(index, "SPPolicyGen"));

                // Targets
                System.Windows.Documents.TableRow TabRow = EVFlowDocUtils.EVSubHeaderRow("TargetsTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                SPpolicyTable.RowGroups[0].Rows.Add(TabRow);
                SPpolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(index, "SPPolicyTargets"));

                // Pruning
                TabRow = EVFlowDocUtils.EVSubHeaderRow("PruningTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                SPpolicyTable.RowGroups[0].Rows.Add(TabRow);
                SPpolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(index, "SPPolicyPruning"));

                // Shortcut
                TabRow = EVFlowDocUtils.EVSubHeaderRow("ShortcutsTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                SPpolicyTable.RowGroups[0].Rows.Add(TabRow);
                SPpolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(index, "SPPolicyShortcuts"));

                // Rules if any
                string stmt = string.Format("SELECT rowid, * from dbo_SpPolicyRulesEntry where poPolicyEntryId = '{0}'  and ruEnabled = '1' order by ruRanking ", row[0].ToString().Replace("'", "''"));
                DataTable Spinfo = Sql.ExecuteRows(base.Db, stmt, DbException.Throw.Exception);
                if (Spinfo != null && Spinfo.Rows.Count > 0)
                {
                    string datakey ="";
                    foreach (DataRow SProw in Spinfo.Rows)
                    {
                        // The key prefix ends in "_" and EVDataRow appends the rowid. For example,
                        // index 1 and rowid 57 give "SPPolicyRules1_57".
                        datakey = "SPPolicyRules" + index + "_";
                        // Each enabled rule gets its own Rules sub-heading, so three rules show
                        // three Rules headings in a row.
                        TabRow = EVFlowDocUtils.EVSubHeaderRow("RulesTab_LT");
                        TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                        SPpolicyTable.RowGroups[0].Rows.Add(TabRow);
                        // int.Parse throws if rowid is not numeric, which stops the whole document
                        // build.
                        SPpolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(int.Parse(SProw["rowid"].ToString()), datakey));
                    }
                }

                // Permission
                TabRow = EVFlowDocUtils.EVSubHeaderRow("PermissionsTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                SPpolicyTable.RowGroups[0].Rows.Add(TabRow);
                SPpolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(index, "SPPolicyPermissions"));

                // Drafts
                TabRow = EVFlowDocUtils.EVSubHeaderRow("DraftsTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                SPpolicyTable.RowGroups[0].Rows.Add(TabRow);
                SPpolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(index, "SPPolicyDrafts"));

                BlockToAddCollection.Add(SPpolicyTable);
                // The index advances once per policy row, after every section for that row has
                // been added.
                index++;

            }

            FlowDocument.Blocks.AddRange(BlockToAddCollection);
        }
    }
}
