/*
 * Builds one single-column table for each dbo_PolicyEntry row with potype '0', then adds all the
 * tables at the end. Each table has an orange numbered heading, a general key-value row, a Targets
 * sub-heading and a SQL-backed row. That row lists server DNS and UNC names, volume and folder
 * path for the folders bound to the policy. The policy id for that query is read from
 * SdKeyValueTbl under "FSAFolderPolicyTargets" plus the row index, not from the policy row itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Documents;
using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework
{
    public class EVFSAFolderPolicy : FlowDoc3 
    {
        public override void CreateDoc()
        {
            // The query throws on failure, and nothing in this method catches it.
            DataTable folderPolicies = Sql.ExecuteRows(base.Db, "Select * from dbo_PolicyEntry where potype = '0' ", DbException.Throw.Exception);

            // No rows, or a null result, returns before any table is built.
            if (folderPolicies == null || folderPolicies.Rows.Count <= 0)
            {
                return;
            }

            List<System.Windows.Documents.Block> BlockToAddCollection = new List<System.Windows.Documents.Block>();

            int index = 0;

            foreach (DataRow row in folderPolicies.Rows)
            {                
                string key = "FSAFolderPolicyGen" + index;

                System.Windows.Documents.Table folderpolicyTable = EVFlowDocUtils.CreateTable(1);
                folderpolicyTable.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;

                //top level header.
                System.Windows.Documents.TableRow folderPolicyheadrow = EVFlowDocUtils.EVHeaderRow(LtString.Format("FSAFolderPolicyIndexed_LT",(index + 1)));
                folderPolicyheadrow.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as System.Windows.Style;
                folderpolicyTable.RowGroups[0].Rows.Add(folderPolicyheadrow);
                
                //General.
                folderpolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(index, "FSAFolderPolicyGen"));
                                
                System.Windows.Documents.TableRow TabRow = EVFlowDocUtils.EVSubHeaderRow("TargetsTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                folderpolicyTable.RowGroups[0].Rows.Add(TabRow);

                key = "FSAFolderPolicyTargets" + index;

                // For index 0, this looks up LookupName 'FSAFolderPolicyTargets0'. When nothing is
                // found the result is null, and the next statement turns it into "".
                string Entryid = Sql.ExecuteScalar<string>(base.Db, string.Format("SELECT Value from SdKeyValueTbl where Product = 'EV' and LookupName ='{0}' and Key = 'Target' ", key));
                string stmt = string.Format("SELECT FS.DnsName, FS.UncName, FSV.VolumeName, FSF.FolderPath FROM dbo_FileServerFolderEntry FSF JOIN dbo_FileServerVolumeEntry FSV on FSF.VolumeEntryId = FSV.VolumeEntryId " +
                                            " JOIN dbo_FileServerEntry FS on FSV.FileServerEntryId = FS.FileServerEntryId " +
                                            " where FSF.FolderPolicyEntryId = '{0}' ", (Entryid ?? "").Replace("'", "''"));
                // The statement is handed to a TableSql cell with column headers shown. The query
                // is not run here.
                folderpolicyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVSqlTableRow(stmt, 4));

                BlockToAddCollection.Add(folderpolicyTable);
                // The index counts policy rows in result order, keeping the heading number, data
                // key and lookup name in step.
                index++;

            }

            FlowDocument.Blocks.AddRange(BlockToAddCollection);
        }
    }
}
