/*
 * Builds a section of mailbox policy tables in the flow document. It first counts the policy rows
 * of type '3', then builds one one-column table per policy. Each table has a numbered heading and
 * seven sections, each a bold sub-heading with a data row. Every data row is requested with the
 * zero-based loop index and a section key. The tables are collected in a list and added to the
 * document in one call at the end.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace Alvovio.Diag.Framework
{
    public class EVExchMbxPolicy : FlowDoc3 
    {
        public override void CreateDoc()
        {
            // A count of zero or less ends the method before any table is built, so the document
            // gets nothing from this section.
            int totCount = Sql.ExecuteScalar<int>(Db, "Select count(*) from dbo_PolicyEntry where potype = '3' ");
            if (totCount <= 0)
            {
                return;
            }

            // Tables gather here and are appended together after the loop rather than one at a
            // time.
            List<System.Windows.Documents.Block> tmpDoc = new List<System.Windows.Documents.Block>();

            for (int i = 0; i < totCount; i++)
            {
                var tbl = EVFlowDocUtils.CreateTable(1);
                // The 'as' cast yields null when the resource is missing or is not a Style, and
                // the table then keeps its default look.
                tbl.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;

                // The heading shows i + 1 while the data rows get i: the first pass (i = 0) is
                // titled with number 1 and asks for row 0.
                var rowMain = EVFlowDocUtils.EVHeaderRow(LtString.Format("ExchMbxPolicyIndexed_LT", i + 1));
                rowMain.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as System.Windows.Style;
                tbl.RowGroups[0].Rows.Add(rowMain);

                tbl.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchMbxPolicyGen"));

                // This section and the five below repeat one pattern: a bold sub-heading, then the
                // data row for the same index and that section's key, in the order they appear in
                // the table.
                rowMain = EVFlowDocUtils.EVSubHeaderRow("ShortcutContent_LT");
                rowMain.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                tbl.RowGroups[0].Rows.Add(rowMain);
                tbl.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchMbxPolicyShortcut"));

                rowMain = EVFlowDocUtils.EVSubHeaderRow("ArchiveRule_LT");
                rowMain.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                tbl.RowGroups[0].Rows.Add(rowMain);
                tbl.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchMbxPolicyArchiveRule"));

                rowMain = EVFlowDocUtils.EVSubHeaderRow("ArchivActions_LT");
                rowMain.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                tbl.RowGroups[0].Rows.Add(rowMain);
                tbl.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchMbxPolicyArchiveAction"));

                rowMain = EVFlowDocUtils.EVSubHeaderRow("ShortcutDelete_LT");
                rowMain.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                tbl.RowGroups[0].Rows.Add(rowMain);
                tbl.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchMbxPolicyShortcutDelete"));

                rowMain = EVFlowDocUtils.EVSubHeaderRow("MovedItems_LT");
                rowMain.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                tbl.RowGroups[0].Rows.Add(rowMain);
                tbl.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchMbxPolicyMovedItems"));

                rowMain = EVFlowDocUtils.EVSubHeaderRow("AdvancedSettings_LT");
                rowMain.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                tbl.RowGroups[0].Rows.Add(rowMain);
                tbl.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(i, "ExchMbxPolicyAdv"));

                tmpDoc.Add(tbl);

            }
            FlowDocument.Blocks.AddRange(tmpDoc);
        }
    }
}
