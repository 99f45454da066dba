using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Builds the table for one vault store, selected by the document name suffix, followed by one
    /// section per partition.
    /// </summary>
    public class EVVaultStoreInfo:FlowDoc3
    {
        public override void CreateDoc()
        {
            //Null checks first
            if(FlowDocDb == null)
                return;

            if(FlowDocDb.Name == null)
                return;

            //We are trying to define here the SvrIndex.
            //The tablename which we use is Craft.0, Craft.1, etc for specific indexes, for some tables like the one we are trying to do
            //we want to add the servername, we add that at the top... the rest of the tables need to be keyed off a common even though
            //the table names are different

            //FlowDocDB.Name comes in as tablename.extension (Craft.0.cs) - for some reason we are not going with .0 at the end, but the 0 we do go with... so we get 
            //some information from the filename that we are going to use in queries
            //eg EVServerInfo_1

            string SDLindex;
            SdString.BisectAtLast(FlowDocDb.Name, '.', out SDLindex);

            // A non-numeric suffix throws here; this class has no catch.
            var SDLNumber = int.Parse(SDLindex);
            var mainTable = EVFlowDocUtils.CreateTable(1);
            mainTable.Style = FlowDocument.Resources["SdFontStyle"] as Style;

            //Get the vault store info for the store that we are doing a entry for
            var rows = Sql.ExecuteRows(Db, string.Format("Select VaultStoreEntryId, VaultStoreName from dbo_VaultStoreEntry where rowid = '{0}'", SDLNumber + 1));
            // When no store row matches, the already created table is discarded and nothing is
            // added.
            if(rows == null || rows.Rows.Count <= 0)
                return;

            var vaultStoreEntryIdFromQry = rows.Rows[0][0].ToString();
            var vaultNameFromQry = rows.Rows[0][1].ToString();

            //Start Doc creation
            var tr = EVFlowDocUtils.EVHeaderRow(LtString.Format("EVVaultStoreInfoIndexed_LT", vaultNameFromQry));
            tr.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
            mainTable.RowGroups[0].Rows.Add(tr);

            var tr1 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVVaultStoreGen");
            mainTable.RowGroups[0].Rows.Add(tr1);

            // Partitions are listed only when the store has an id; otherwise only the general row
            // is shown.
            if(!string.IsNullOrEmpty(vaultStoreEntryIdFromQry))
            {
                //Get the partitions from the vault store id
                var partitions = Sql.ExecuteRows(Db, string.Format("Select rowid, * from dbo_PartitionEntry where VaultStoreEntryId = '{0}'", vaultStoreEntryIdFromQry.Replace("'", "''")));
                // A store with no partitions keeps its general table, without partition sections.
                if(partitions != null && partitions.Rows.Count > 0)
                foreach(DataRow row in partitions.Rows)
                {
                    var partitionIndexToSelect = int.Parse(row["rowid"].ToString());

                    //Find out the index of the partitions, which is also part of the tablename
                    //Partitions static table, select the data via the rowid that we have just figured out
                    var tr4 = EVFlowDocUtils.EVSubHeaderRow(LtString.Format("PartitionInfoTab_LT", row["PartitionName"].ToString()));
                    tr4.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                    mainTable.RowGroups[0].Rows.Add(tr4);

                    // The partition rowid indexes into the per-store table
                    // "EVVaultStorePartition<index>_".
                    var tr5 = EVFlowDocUtils.EVDataRow(partitionIndexToSelect, "EVVaultStorePartition" + SDLNumber + "_");
                    mainTable.RowGroups[0].Rows.Add(tr5);
                }
            }

            FlowDocument.Blocks.Add(mainTable);
        }
    }
}
