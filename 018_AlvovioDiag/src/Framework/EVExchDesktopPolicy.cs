/*
 * Builds one single-column table for each Exchange desktop policy and adds all of them to the flow
 * document. It counts the dbo_PolicyEntry rows with potype '12' and loops over indexes 0 to
 * count-1 without reading those rows. Each table gets an orange numbered heading and a general
 * key-value row. It then gets seven bold tab sub-headings, each followed by a key-value row whose
 * key is a fixed prefix plus the loop index. The finished tables are collected in a list and added
 * to the document in one call after the loop.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class EVExchDesktopPolicy : FlowDoc3
    {
        public override void CreateDoc()
        {
            // Only the number of matching rows is used here; it sets how many tables are built and
            // which index suffixes the key-value rows ask for.
            int DsktPolCount = Sql.ExecuteScalar<int>(base.Db, "Select count(*) from dbo_PolicyEntry where potype = '12' ");
            // A zero count returns before anything is created, so the document gets no block from
            // this class.
            if (DsktPolCount <= 0)
            {
                return;
            }
            List<System.Windows.Documents.Block> BlockToAddCollection = new List<System.Windows.Documents.Block>();
            for (int i = 0; i < DsktPolCount; i++)
            {
                System.Windows.Documents.Table PolicyTable = EVFlowDocUtils.CreateTable(1);
                PolicyTable.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;
                
                // The heading number is i + 1, so index 0 is shown as policy 1 while its data rows
                // still use key suffix 0.
                System.Windows.Documents.TableRow HeadRow = EVFlowDocUtils.EVHeaderRow(LtString.Format("ExchDesktopPolicyIndexed_LT", (i + 1)));
                HeadRow.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as System.Windows.Style;
                PolicyTable.RowGroups[0].Rows.Add(HeadRow);
                // EVDataRow appends the index to the prefix, so for i = 2 this row reads key
                // "ExchDeskPolicyGen2".
                PolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchDeskPolicyGen"));

                System.Windows.Documents.TableRow TabRow = EVFlowDocUtils.EVSubHeaderRow("OptionsTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                PolicyTable.RowGroups[0].Rows.Add(TabRow);
                PolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchDeskPolicyOptions"));

                // Each call creates a new row object, so reusing the TabRow variable does not
                // touch the rows already added above.
                TabRow = EVFlowDocUtils.EVSubHeaderRow("WebAppsTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                PolicyTable.RowGroups[0].Rows.Add(TabRow);
                PolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchDeskPolicyWebApps"));

                TabRow = EVFlowDocUtils.EVSubHeaderRow("VaultCacheTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                PolicyTable.RowGroups[0].Rows.Add(TabRow);
                PolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchDeskPolicyVaultCache"));

                TabRow = EVFlowDocUtils.EVSubHeaderRow("AdvOutlookTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                PolicyTable.RowGroups[0].Rows.Add(TabRow);
                PolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchDeskPolicyAdvOutlook"));

                TabRow = EVFlowDocUtils.EVSubHeaderRow("AdvOWATab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                PolicyTable.RowGroups[0].Rows.Add(TabRow);
                PolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchDeskPolicyAdvOWA"));

                TabRow = EVFlowDocUtils.EVSubHeaderRow("AdvVaultCacheTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                PolicyTable.RowGroups[0].Rows.Add(TabRow);
                PolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchDeskPolicyAdvVC"));

                TabRow = EVFlowDocUtils.EVSubHeaderRow("AdvVirVaultTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                PolicyTable.RowGroups[0].Rows.Add(TabRow);
                PolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchDeskPolicyAdvVirVault"));

                BlockToAddCollection.Add(PolicyTable);
            }

            // The tables are added together after the loop, in index order.
            FlowDocument.Blocks.AddRange(BlockToAddCollection);           
        }
    }
}
