/*
 * Builds one styled table for each policy entry whose potype is '8'. It counts those entries with
 * one SQL query and appends all the tables to the flow document at once. Each table has a big bold
 * header numbered from 1, then a general and an advanced data row, both fetched by EVDataRow with
 * the zero-based loop index. Three bold sub-headers follow: archive rule, archiving actions and
 * shortcut content.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class EVDominoMbxPolicy: FlowDoc3
    {
        public override void CreateDoc()
        {
            var policyCount = Sql.ExecuteScalar<int>(Db, "Select count(*) from dbo_PolicyEntry where potype = '8' ");
            // A count of zero or less ends here, without adding anything to the document.
            if(policyCount <= 0)
                return;

            var blockList = new List<System.Windows.Documents.Block>();

            for(int i = 0; i < policyCount; i++)
            {
                var mbxTable = EVFlowDocUtils.CreateTable(1);
                mbxTable.Style = FlowDocument.Resources["SdFontStyle"] as Style;

                // The header number is i + 1, so the first policy, with index 0, is headed as
                // number 1.
                var tr = EVFlowDocUtils.EVHeaderRow(LtString.Format("DominoMbxPolicyIndexed_LT", i + 1));
                tr.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
                mbxTable.RowGroups[0].Rows.Add(tr);

                // Both data rows of one policy use the same zero-based i, one with the general
                // table name and one with the advanced table name.
                mbxTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "DomMbxPolicyGen"));

                tr = EVFlowDocUtils.EVSubHeaderRow("AdvancedSettings_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                mbxTable.RowGroups[0].Rows.Add(tr);

                mbxTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "DomMbxPolicyAdv"));

                tr = EVFlowDocUtils.EVSubHeaderRow("ArchiveRule_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                mbxTable.RowGroups[0].Rows.Add(tr);

                tr = EVFlowDocUtils.EVSubHeaderRow("ArchivActions_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                mbxTable.RowGroups[0].Rows.Add(tr);

                tr = EVFlowDocUtils.EVSubHeaderRow("ShortcutContent_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                mbxTable.RowGroups[0].Rows.Add(tr);

                //Add the table
                blockList.Add(mbxTable);
            }

            // A single AddRange after the loop adds the tables in build order.
            FlowDocument.Blocks.AddRange(blockList);
        }
    }
}
