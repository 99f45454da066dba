/*
 * Builds one single-column table for each dbo_PolicyEntry row with potype '0', then adds all the
 * tables at the end. Each table has an orange numbered heading, a general key-value row, a Targets
 * sub-heading and a SQL-backed row. That row lists server DNS and UNC names and the volume name
 * for volumes whose VolumePolicyEntryId equals the id stored under "FSAVolumnPolicyTargets" plus
 * the index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Documents;
using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework
{
    public class EVFSAVolumnPolicy : FlowDoc3 
    {
        public override void CreateDoc()
        {
            // This uses the same potype '0' filter as the folder policy document, so the row count
            // decides how many tables are built here too.
            DataTable VolumePolicies = Sql.ExecuteRows(base.Db, "Select * from dbo_PolicyEntry where potype = '0' ", DbException.Throw.Exception);

            if (VolumePolicies == null || VolumePolicies.Rows.Count <= 0)
            {
                return;
            }

            List<System.Windows.Documents.Block> BlockToAddCollection = new List<System.Windows.Documents.Block>();

            int index = 0;

            foreach (DataRow row in VolumePolicies.Rows)
            {                
                string key = "FSAVolumnPolicyGen" + index;

                System.Windows.Documents.Table policyTable = EVFlowDocUtils.CreateTable(1);
                policyTable.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;
                
                System.Windows.Documents.TableRow volumePolicyHeadRow = EVFlowDocUtils.EVHeaderRow(LtString.Format("FSAVolumnPolicyIndexed_LT",(index+1)));
                volumePolicyHeadRow.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as System.Windows.Style;
                policyTable.RowGroups[0].Rows.Add(volumePolicyHeadRow);
                
                policyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVDataRow(index, "FSAVolumnPolicyGen"));

                System.Windows.Documents.TableRow TabRow = EVFlowDocUtils.EVSubHeaderRow("TargetsTab_LT");
                TabRow.Style = FlowDocument.Resources["SdBoldFontStyle"] as System.Windows.Style;
                policyTable.RowGroups[0].Rows.Add(TabRow);

                key = "FSAVolumnPolicyTargets" + index;
                // When no stored value exists the result is null, and the next statement matches
                // against an empty id instead.
                string VolumeEntryId = Sql.ExecuteScalar<string>(base.Db, string.Format("SELECT Value from SdKeyValueTbl where Product = 'EV' and LookupName ='{0}' and Key = 'Target' ", key));
                // The unqualified VolumePolicyEntryId is resolved by the database against the
                // joined tables.
                string stmt = string.Format("SELECT FS.DnsName, FS.UncName, FSV.VolumeName from dbo_FileServerVolumeEntry FSV JOIN dbo_FileServerEntry FS on FSV.FileServerEntryId = FS.FileServerEntryId where VolumePolicyEntryId = '{0}'", (VolumeEntryId ?? "").Replace("'", "''"));
                policyTable.RowGroups[0].Rows.Add(EVFlowDocUtils.EVSqlTableRow(stmt, 3));

                BlockToAddCollection.Add(policyTable);
                // The index is the row's position in the result, and it matches the heading number
                // minus one.
                index++;
            }
            FlowDocument.Blocks.AddRange(BlockToAddCollection);
        }
    }
}
