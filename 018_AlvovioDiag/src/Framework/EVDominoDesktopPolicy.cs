/*
 * Builds one styled table for each policy entry whose potype is '13'. It counts those entries with
 * a single SQL query, then appends all the tables to the flow document together. Each table has a
 * big bold header numbered from 1 and a general data row. Three bold sub-header and data-row pairs
 * follow it: advanced, options and vault cache.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class EVDominoDesktopPolicy : FlowDoc3
    {
        public override void CreateDoc()
        {
            // Only the count is read here, not the policy rows, so each table is tied to its data
            // only through the loop position i passed to EVDataRow.
            var policyCount = Sql.ExecuteScalar<int>(Db, "Select count(*) from dbo_PolicyEntry where potype = '13' ");
            // A count of zero or less returns early, and the document gets no policy section at
            // all.
            if(policyCount <= 0)
                return;

            // Tables are gathered here first and added in one AddRange call after the loop.
            var blockList = new List<System.Windows.Documents.Block>();

            for(int i = 0; i < policyCount; i++)
            {
                // Every row below goes into RowGroups[0] of this table, in the order it is added.
                var desktopTable = EVFlowDocUtils.CreateTable(1);
                desktopTable.Style = FlowDocument.Resources["SdFontStyle"] as Style;

                //Header - stating policy number
                var tr = EVFlowDocUtils.EVHeaderRow(LtString.Format("DominoDesktopPolicyIndexed_LT", i + 1));
                tr.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
                desktopTable.RowGroups[0].Rows.Add(tr);

                //General tab
                var tr1 = EVFlowDocUtils.EVDataRow(i, "DominoDeskPolicyGen");
                // EVDataRow gets the zero-based i while the header shows i + 1. For the third
                // policy that is data index 2 under heading 3.
                desktopTable.RowGroups[0].Rows.Add(tr1);

                tr = EVFlowDocUtils.EVSubHeaderRow("AdvancedSettings_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                desktopTable.RowGroups[0].Rows.Add(tr);

                //Advanced tab
                desktopTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "DomDeskPolicyAdv"));

                tr = EVFlowDocUtils.EVSubHeaderRow("OptionsTab_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                desktopTable.RowGroups[0].Rows.Add(tr);

                //Options tab
                desktopTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "DomDeskPolicyOptions"));

                tr = EVFlowDocUtils.EVSubHeaderRow("VaultCacheTab_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                desktopTable.RowGroups[0].Rows.Add(tr);

                //Vault cache tab
                desktopTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "DomDeskPolicyVaultCache"));

                //Add the table
                blockList.Add(desktopTable);
            }
            
            // The tables are appended after the loop in the order they were built, index 0 first.
            FlowDocument.Blocks.AddRange(blockList);
        }
    }
}
