/*
 * Renders one server's report. A server index is read from the flow document's name and mapped to
 * a dbo_ComputerEntry row, whose id and name drive the later queries. CreateDoc builds a single
 * table of header, data rows and sub-headers, then calls AddTasks and AddIndexingInfo, which
 * append their rows to that same table before the shopping section. The call order therefore sets
 * the section order. Any exception along the way is caught and written to the command log in Db;
 * the table is added only as the last step of the try, so a failure leaves the document without
 * it.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class EVServerInfo: FlowDoc3
    {
        public override void CreateDoc()
        {
            // Everything below runs inside this try, so a parse or query failure is logged rather
            // than passed to the caller.
            try
            {
                //Null checks first
                if(FlowDocDb == null)
                    return;

                // A missing name ends here quietly, before the index parse below could throw.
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
                // The text BisectAtLast returns through SDLindex must be a whole number. int.Parse
                // throws on anything else, and the catch logs that message.
                SdString.BisectAtLast(FlowDocDb.Name, '.', out SDLindex);
                var SDLNumber = int.Parse(SDLindex);

                //Get the comp entry id that we need for doing queries
                var serverData = Sql.ExecuteRows(Db, string.Format("SELECT ComputerEntryId, ComputerName from dbo_ComputerEntry where rowid = '{0}'", SDLNumber + 1));
                // The name holds a zero-based index, while rowid is matched one higher: index 2
                // looks up rowid '3'. If no row matches, the method ends without output.
                if(serverData == null || serverData.Rows.Count <= 0)
                    return;

                //Start doc creation
                var mainTable = EVFlowDocUtils.CreateTable(1);
                mainTable.Style = FlowDocument.Resources["SdFontStyle"] as Style;

                // Column 1 is ComputerName, the second selected column, and it fills the header
                // text.
                var tr = EVFlowDocUtils.EVHeaderRow(LtString.Format("EVServerInfoIndexed_LT", serverData.Rows[0][1].ToString()));
                tr.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
                mainTable.RowGroups[0].Rows.Add(tr);

                // Server data rows are keyed by SDLNumber itself, not by the rowid used in the
                // lookup above.
                var tr1 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVServerGen");
                mainTable.RowGroups[0].Rows.Add(tr1);

                tr = EVFlowDocUtils.EVSubHeaderRow("ArchivingDefaultsTab_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                mainTable.RowGroups[0].Rows.Add(tr);

                var tr2 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVServerArchiveDefault");
                mainTable.RowGroups[0].Rows.Add(tr2);

                tr = EVFlowDocUtils.EVSubHeaderRow("CacheTab_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                mainTable.RowGroups[0].Rows.Add(tr);

                var tr3 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVServerCache");
                mainTable.RowGroups[0].Rows.Add(tr3);

                tr = EVFlowDocUtils.EVSubHeaderRow("AdvancedIndexingTab_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                mainTable.RowGroups[0].Rows.Add(tr);

                var tr4 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVServerInfoAdvIdx");
                mainTable.RowGroups[0].Rows.Add(tr4);

                // Both helpers take ComputerEntryId as text and add rows straight into mainTable.
                // They run after the advanced indexing row and before the shopping sub-header,
                // which places their sections between the two.
                AddTasks(SDLNumber, serverData.Rows[0]["ComputerEntryId"].ToString(), mainTable);
                AddIndexingInfo(serverData.Rows[0]["ComputerEntryId"].ToString(), mainTable);

                tr = EVFlowDocUtils.EVSubHeaderRow("ShoppingInfo_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                mainTable.RowGroups[0].Rows.Add(tr);

                var tr5 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVSvrShopLoc");
                mainTable.RowGroups[0].Rows.Add(tr5);

                // The table reaches the document only after every section has been built.
                FlowDocument.Blocks.Add(mainTable);
            }

            catch(Exception er)
            {
                // Only the exception message is recorded, tagged with this object's name and the
                // Error entry type.
                var entry = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, er.Message);

                entry.Write(Db);
            }
        }

        /// <summary>
        /// Adds a bold sub-header with the task name and a data row for each task of the computer,
        /// skipping TaskType '8' and '15'. The table name comes from the server index and the row
        /// index from the task's rowid. For server index 1 and task rowid 5, that is EVDataRow(5,
        /// "EVSvrTask1_"). Single quotes in CompID are doubled before it goes into the SQL literal.
        /// </summary>
        private void AddTasks(int SVRindex, string CompID, System.Windows.Documents.Table MainTable)
        {
            //Get the tasks for the server that we are doing a entry for
            var query = string.Format("SELECT rowid, Name FROM dbo_Task where ComputerEntryId = '{0}' and TaskType not in  ('8', '15') ", CompID.Replace("'", "''"));
            var rows = Sql.ExecuteRows(Db, query);

            // A null result or no rows leaves the table unchanged.
            if(rows == null || rows.Rows.Count <= 0)
                return;

            foreach(DataRow row in rows.Rows)
            {
                // rowid must parse as an int; otherwise the exception reaches the catch in
                // CreateDoc.
                var indexOfRow = int.Parse(row[0].ToString());
                var tableName = "EVSvrTask" + SVRindex + "_";

                var tr = EVFlowDocUtils.EVSubHeaderRow(LtString.Format("EVSvrTaskInfoIndexed_LT", row["Name"].ToString()));
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                MainTable.RowGroups[0].Rows.Add(tr);

                var tr5 = EVFlowDocUtils.EVDataRow(indexOfRow, tableName);
                MainTable.RowGroups[0].Rows.Add(tr5);
            }
        }

        /// <summary>
        /// Adds an index info sub-header, then one bordered cell holding a TableSql element with
        /// column headers shown. Which query it carries depends on the installed product version.
        /// </summary>
        private void AddIndexingInfo(string CompID, System.Windows.Documents.Table MainTable)
        {
            SdVersion EVVersion = null;

            var indexRootPathQuery = string.Empty;
            // When the product is not installed, EVVersion stays null and the simpler query below
            // is used.
            if(SdProd.IsInstalled(Db, "EV"))
                EVVersion = new SdVersion(SdVersion.Type.MajorUpgrade, SdProd.GetVersion(Db, "EV"));

            // For version 10 and later, the query joins dbo_IndexRootPathEntry with
            // dbo_IndexingServiceEntry. It returns distinct rows ordered by path across all
            // indexing services of the computer and adds a metadata location column.
            if(EVVersion != null && SdVersion.IsResultGreaterThanOrEqual(EVVersion.CompareTo("10")))
            {
                indexRootPathQuery = string.Format("Select Distinct\r\n" +
                                       "    dbo_IndexRootPathEntry.IndexRootPath as Path, \r\n" +
                                       "    CASE When Cast(dbo_IndexRootPathEntry.IndexRootPathStatus As Integet) =0 Then 'Open'\r\n" +
                                       "    ELSE  'Close'\r\n" +
                                       "    END as 'Index Status',\r\n" +
                                       "    dbo_IndexRootPathEntry.BackupMode as 'Backup Status', \r\n" +
                                       "    dbo_IndexingServiceEntry.MetaDataLocation As 'Index MetaData Location'\r\n" +
                                       "FROM dbo_IndexRootPathEntry\r\n" +
                                       "Inner Join dbo_IndexingServiceEntry on dbo_IndexingServiceEntry.ServiceEntryId=dbo_IndexRootPathEntry.IndexServiceEntryId\r\n" +
                                       "Where dbo_IndexingServiceEntry.ComputerEntryId='{0}'\r\n" +
                                       "Order By dbo_IndexRootPathEntry.IndexRootPath", CompID.Replace("'", "''"));
            }
            else
            {
                // Older or uninstalled versions read the root paths of the indexing service picked
                // by a subquery on ComputerEntryId, without the metadata column. In both queries,
                // a status of 0 shows as Open and any other value as Close.
                indexRootPathQuery = string.Format("SELECT IndexRootPath as Path, \r\n" +
                                       "    CASE When Cast(IndexRootPathStatus As Integet) =0 Then 'Open'\r\n" +
                                       "    ELSE  'Close'\r\n" +
                                       "    END as 'Index Status',\r\n" +
                                       "    BackupMode as 'Backup Status' FROM dbo_IndexRootPathEntry where IndexServiceEntryId = (SELECT ServiceEntryId FROM dbo_IndexingServiceEntry where ComputerEntryId = '{0}')", CompID.Replace("'", "''"));
            }

            var tr = EVFlowDocUtils.EVSubHeaderRow("IndexInfo_LT");
            tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
            MainTable.RowGroups[0].Rows.Add(tr);

            //Index info
            var tableSql = new TableSql();
            // Only the SQL text is stored on the TableSql here; this method never runs the query
            // itself.
            tableSql.SqlStr = indexRootPathQuery;
            tableSql.DisplayHeaders = true;

            var cell = new System.Windows.Documents.TableCell();
            // The single cell gets a one-unit border on every side, framing the query result
            // inside the main table.
            cell.BorderThickness = new Thickness(1);
            cell.Blocks.Add(tableSql);

            var tr5 = new System.Windows.Documents.TableRow();
            tr5.Cells.Add(cell);

            // The row goes last in MainTable, after the task sections added by AddTasks.
            MainTable.RowGroups[0].Rows.Add(tr5);
        }
    }
}
