/*
 * Renders one four-column table of Exchange targets: organizations, Exchange servers, public
 * folder targets and journaling targets, in that order. CreateDoc builds the columns, the bold
 * header row and the single row group. It then calls the three Add methods, which append rows to
 * RowGroups[0]. The Add methods run their queries with DbException.Throw.Exception, so a query
 * failure or a parse error reaches the catch in CreateDoc. There the message is logged and the
 * table is not added to the document.
 */
using System;
using System.Windows.Documents;
using System.Windows;
using System.Data;

using Alvovio.Diag;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class EVExchangeTargets : FlowDoc3
    {
        public override void CreateDoc()
        {
            try
            {
                System.Windows.Documents.Table MainTable = new System.Windows.Documents.Table();

                // These names are both the column names and the header text, and the loop below
                // takes exactly four of them.
                string[] tablecolumnnames = { "Type", "Description", "Details", "ExchangeVersion" };

                // header row
                System.Windows.Documents.TableRow headerrow = new System.Windows.Documents.TableRow();
                headerrow.FontWeight = FontWeights.Bold;
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        TableColumn column = new TableColumn();
                        column.Name = tablecolumnnames[i];
                        column.Width = new GridLength(0, GridUnitType.Auto);
                        MainTable.Columns.Add(column);

                        // Header cells use a plain Run, while data cells go through GetTextCell
                        // and RunLt.
                        headerrow.Cells.Add(new TableCell(new Paragraph(new Run(column.Name))));
                    }
                    // The one row group is created here, and every Add method writes into
                    // RowGroups[0], so it must exist before they run.
                    MainTable.RowGroups.Add(new TableRowGroup());
                    MainTable.RowGroups[0].Rows.Add(headerrow);
                }

                MainTable.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;
                MainTable.BorderThickness = new Thickness(1);
                
                // The order of these calls sets the order of the row kinds in the table.
                AddExchTargetTbl(MainTable);
                AddPublicFolderTbl(MainTable);
                AddJournalingTargetTbl(MainTable);
              
                FlowDocument.Blocks.Add(MainTable);

            }
            catch (System.Exception E)
            {
                // The exception is logged with its message only. Because Blocks.Add above was not
                // reached, a partly built table is dropped.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, E.Message).Write(Db);
            }
                     
        }


        /// <summary>
        /// Adds organization rows, then server rows, each with the fixed type label in the first
        /// column. Organization rows show the domain name and GC override and a fixed "N/A"
        /// version. Server rows show the computer, the GC override and a version text chosen by EV
        /// version.
        /// </summary>
        void AddExchTargetTbl(System.Windows.Documents.Table MainTable)
        {
            DataTable exchRows = Sql.ExecuteRows(base.Db, "SELECT DomainName, GCOverride, 'N/A' FROM dbo_Organization", DbException.Throw.Exception);
            if (exchRows != null && exchRows.Rows.Count > 0)
            {
                foreach (DataRow rowObj in exchRows.Rows)
                {
                    System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
                    row.Cells.Add(GetTextCell("Exchange Organization"));
                    row.Cells.Add(GetTextCell(rowObj[0].ToString()));
                    string gc = rowObj[1].ToString();
                    // An empty GC override, including a DB null, which ToString turns into "", is
                    // shown as "No GC Hardcoded".
                    if (string.IsNullOrEmpty(gc))
                    {
                        gc = "No GC Hardcoded";
                    }
                    row.Cells.Add(GetTextCell(gc));

                    // since versions are stored only on EVSERVER 9 and onwards.
                    row.Cells.Add(GetTextCell("N/A"));                 
                    MainTable.RowGroups[0].Rows.Add(row);
                }
            }

            DataTable ExchServerRows = Sql.ExecuteRows(base.Db, "SELECT ExchangeComputer, ExchangeServerGCOverride, ExchServerVersion FROM dbo_ExchangeServerEntry", DbException.Throw.Exception);
            if (ExchServerRows != null && ExchServerRows.Rows.Count > 0)
            {
                // get product detials;
                Alvovio.Diag.Products.EVVersionType EVVersion;
                // The EV version is read once before the loop and decides the version column for
                // every server row.
                EVVersion = Alvovio.Diag.Products.EVUtils.GetEVVersionType(SdProd.GetVersion(Db, "EV"));

                foreach (DataRow rowObj in ExchServerRows.Rows)
                {
                    System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
                    row.Cells.Add(GetTextCell("Exchange Server Target"));
                    row.Cells.Add(GetTextCell(rowObj[0].ToString()));
                    string gc = rowObj[1].ToString();
                    // Server rows also treat the literal text "<NULL>" as no override, which
                    // organization rows do not check.
                    if (string.IsNullOrEmpty(gc) || string.Compare(gc, "<NULL>") == 0)
                    {
                        gc = "No GC Hardcoded";
                    }
                    row.Cells.Add(GetTextCell(gc));                    

                    // for now check version only for EV 9 or above
                    if (EVVersion >= Alvovio.Diag.Products.EVVersionType.EV_9_0)
                    {
                        // A version string that ExchangeVersionString does not recognize gives "",
                        // so the cell is left blank.
                        string ExchVersion = ExchangeVersionString(rowObj[2].ToString());
                        row.Cells.Add(GetTextCell(ExchVersion));
                    }
                    else{
                        // On EV versions below 9.0, every server row gets this fixed message
                        // instead of a version.
                        row.Cells.Add(GetTextCell("Version cannot be detected (EV 9.0 and above needed)"));
                    }
                    
                    MainTable.RowGroups[0].Rows.Add(row);
                }
            }

        }

        /// <summary>
        /// Maps the stored version text to a label by checking its start. For example, "Version 8.2
        /// ..." returns "Exchange 2007 SP2". For 6.5, only text ending in "Service Pack 2)" is
        /// labelled SP 2; any other 6.5 text gets the unknown SP label.
        /// </summary>
        string ExchangeVersionString(string version)
        { 
            if (version.StartsWith("Version 6.5"))
            {
                if(version.EndsWith("Service Pack 2)"))
                    return "Exchange 2003 SP 2";
                return "Exchange 2003 unknown SP level";
            }

            if (version.StartsWith("Version 8.0"))
                return "Exchange 2007 Base";

            if (version.StartsWith("Version 8.1"))
                return "Exchange 2007 SP1";

            if (version.StartsWith("Version 8.2"))
                return "Exchange 2007 SP2";

            if (version.StartsWith("Version 8.3"))
                return "Exchange 2007 SP3";

            if (version.StartsWith("Version 14.0"))
                return "Exchange 2010 Base";

            if (version.StartsWith("Version 14.1"))
                return "Exchange 2010 SP1";

            // Any text that matches none of the prefixes, including an empty string, returns "".
            return "";
        }

        /// <summary>
        /// Wraps the text in a RunLt inside a new paragraph and a new cell, so each call gives a
        /// separate cell that can be added to one row only.
        /// </summary>
        TableCell GetTextCell(string text)
        {
            Paragraph para = new Paragraph();
            para.Inlines.Add(new RunLt(text));

            TableCell cell = new TableCell();
            cell.Blocks.Add(para);

            return cell;
        }

        /// <summary>
        /// Adds one row per public folder target, showing its root folder path and leaving the last
        /// two columns blank.
        /// </summary>
        void AddPublicFolderTbl(System.Windows.Documents.Table MainTable)
        {
            DataTable PublicFolderEntry = Sql.ExecuteRows(base.Db, "SELECT PublicFolderTargetEntryId, RootPublicFolderPath FROM dbo_PublicFolderTarget", DbException.Throw.Exception);
            if (PublicFolderEntry != null && PublicFolderEntry.Rows.Count > 0)
            {
                foreach (DataRow rowObj in PublicFolderEntry.Rows)
                {
                    System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();

                    row.Cells.Add(GetTextCell("Public Folder Target"));
                    row.Cells.Add(GetTextCell(rowObj[1].ToString()));
                    row.Cells.Add(GetTextCell(""));
                    row.Cells.Add(GetTextCell(""));

                    MainTable.RowGroups[0].Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Adds one row per journaling target, showing the mailbox display name when one is found
        /// and whether archiving is enabled.
        /// </summary>
        void AddJournalingTargetTbl(System.Windows.Documents.Table MainTable)
        {
            DataTable Journaling = Sql.ExecuteRows(base.Db, "SELECT JournalingTargetEntryId, ExchangeMailboxEntryId, ArchiveEnabled FROM dbo_JournalingTarget", DbException.Throw.Exception);

            if (Journaling != null && Journaling.Rows.Count > 0)
            {
                foreach (DataRow rowObj in Journaling.Rows)
                {
                    // int.Parse throws on an empty or non-numeric value. That exception reaches
                    // CreateDoc, which then drops the whole table.
                    int archive = int.Parse(rowObj["ArchiveEnabled"].ToString());
                    string ArchivEnabled = "Enabled";
                    // Only 0 counts as disabled; any other number shows "Enabled".
                    if (archive == 0)
                    {
                        ArchivEnabled = "Disabled";
                    }

                    // The entry id is the fallback name when no mailbox row matches.
                    string Name = rowObj["JournalingTargetEntryId"].ToString();
                    // Single quotes in the id are doubled so the value stays inside the SQL string
                    // literal.
                    string stmt = string.Format("SELECT * FROM dbo_ExchangeMailboxEntry where ExchangeMailboxEntryId = '{0}'", rowObj["ExchangeMailboxEntryId"].ToString().Replace("'", "''"));
                    DataTable Mailbox = Sql.ExecuteRows(base.Db, stmt, DbException.Throw.Exception);
                    if (Mailbox != null && Mailbox.Rows.Count > 0)
                    {
                        // If several mailbox rows match, the first one's display name is used.
                        Name = Mailbox.Rows[0]["MbxDisplayName"].ToString();
                    }

                    System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();

                    row.Cells.Add(GetTextCell("Journal Target"));
                    row.Cells.Add(GetTextCell(Name));
                    row.Cells.Add(GetTextCell(ArchivEnabled));
                    row.Cells.Add(GetTextCell(""));

                    MainTable.RowGroups[0].Rows.Add(row);
                }
            }
        }
    }
}
