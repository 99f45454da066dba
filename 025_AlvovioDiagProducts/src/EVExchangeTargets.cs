/*
 * Builds a four-column HTML table of Exchange archiving targets from rows already stored in the
 * diagnostic Db, renders it to a string, saves it as an HTML document and hands that file to
 * ScHtmlCollector under a fixed view path. CreateDoc sets the shared Db property, writes the
 * header row, then calls the three row builders in a fixed order: organization and server rows,
 * then public folder rows, then journal rows. Each builder appends rows whose cells match the
 * header order. Exceptions from the last two builders end CreateDoc early and are only logged, so
 * no document is collected in that case.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Web.UI;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Not a collector itself: ScExchangeScan creates one and calls CreateDoc once per scan.
    /// </summary>
    public class EVExchangeTargets
    {
        /// <summary>
        /// Read by every private builder for its queries and logging, so CreateDoc must set it
        /// before any of them runs.
        /// </summary>
        public Db Db { get; set; }
        public void CreateDoc(Db db)
        {
            try
            {
                Db = db;
                //Table Headers
                string[] headers = { "Type", "Description", "Details", "ExchangeVersion"};

                //Create an HTML table
                HtmlTable htmlTable = new HtmlTable();
                htmlTable.BgColor = "#ffffcc";
                htmlTable.Border = 1;
                htmlTable.BorderColor = "black";
                htmlTable.CellSpacing = 5;


                // Create a row of headings initially
                HtmlTableRow htmlTR = new HtmlTableRow();
                htmlTable.Rows.Add(htmlTR);

                // Four headers define the column layout; each builder below adds exactly four
                // cells per row, in this same Type, Description, Details, ExchangeVersion order.
                foreach (string headerText in headers)
                {
                    HtmlTableCellCollection coll = htmlTR.Cells;
                    HtmlTableCell tableCell = new HtmlTableCell();
                    tableCell.InnerText = headerText;
                    tableCell.BgColor = "#d0e4fe";
                    coll.Add(tableCell);
                }

                // Now go populate the table
                AddExchTargetHTMLTbl(htmlTable);
                AddPublicFolderTbl(htmlTable);
                AddJournalingTargetTbl(htmlTable);

                // Rendering the table control into a StringWriter turns it into the HTML fragment
                // that CreateHTMLDoc wraps into a file.
                StringWriter sw = new StringWriter();
                HtmlTextWriter htw = new HtmlTextWriter(sw);
                htmlTable.RenderControl(htw);

                // Let's create an HTML doc to hook to.
                string outHTMLFile = EVUtils.CreateHTMLDoc(sw.ToString(), "EVExchangeTarget");

                // The collector registers the saved file under the given view path; if anything
                // above threw, the catch below runs instead and no view is added.
                new  ScHtmlCollector
                {
                    FileNameWithPath = outHTMLFile,
                    ViewPath = @"DataByApplication_LT\Alvovio_LT\EV_LT\ExchArchiving_LT\ExchTargets_LT"
                }.DirectCmd(new ObjectName(this), null);
            }
            catch (Exception e)
            {
                // Failures are logged at Info level with message and stack trace and are not
                // rethrown, so the calling scan carries on.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "TargetView" + e.Message + e.StackTrace).Write(Db);
            }
        }

        /// <summary>
        /// Adds one row per Exchange organization, then one per Exchange server, from two queries
        /// on the stored tables. Its own catch means a failure here keeps any rows already added
        /// and lets CreateDoc continue with the other builders.
        /// </summary>
        void AddExchTargetHTMLTbl(HtmlTable htmlTable)
        {
            try
            {
                // The third selected column is a literal placeholder; the version cell below is
                // filled with the same text directly rather than read from the row.
                DataTable exchOrgRow = Sql.ExecuteRows(Db, "SELECT DomainName, GCOverride, 'N/A' FROM dbo_Organization", DbException.Throw.Exception);
                // Add the Exchange Organization
                if (exchOrgRow != null && exchOrgRow.Rows.Count > 0)
                {
                    foreach (DataRow row in exchOrgRow.Rows)
                    {
                        HtmlTableRow tblRow = new HtmlTableRow();

                        HtmlTableCellCollection colType = tblRow.Cells;
                        HtmlTableCell cellType = new HtmlTableCell();
                        cellType.InnerText = "Exchange Organization";
                        colType.Add(cellType);

                        HtmlTableCellCollection colDescription = tblRow.Cells;
                        HtmlTableCell cellDescription = new HtmlTableCell();
                        cellDescription.InnerText = row[0].ToString();
                        colDescription.Add(cellDescription);

                        // An empty or null GCOverride (DBNull converts to an empty string) is
                        // shown as No GC Hardcoded.
                        string orgGC = row[1].ToString();
                        if (string.IsNullOrEmpty(orgGC))
                            orgGC = "No GC Hardcoded";

                        HtmlTableCellCollection colDetails = tblRow.Cells;
                        HtmlTableCell cellDetails = new HtmlTableCell();
                        cellDetails.InnerText = orgGC;
                        colDetails.Add(cellDetails);

                        HtmlTableCellCollection colExchVersion = tblRow.Cells;
                        HtmlTableCell cellExchVersion = new HtmlTableCell();
                        cellExchVersion.InnerText = "N/A";
                        colExchVersion.Add(cellExchVersion);

                        htmlTable.Rows.Add(tblRow);
                    }
                }

                DataTable exchServerRow = Sql.ExecuteRows(Db, "SELECT ExchangeComputer, ExchangeServerGCOverride, ExchServerVersion FROM dbo_ExchangeServerEntry", DbException.Throw.Exception);
                // Add the Exchange Servers
                if (exchServerRow != null && exchServerRow.Rows.Count > 0)
                {
                    // The EV version is looked up once, before the loop, and decides for every
                    // server row whether the stored Exchange version can be decoded.
                    EVVersionType evVerType = EVUtils.GetEVVersionType(SdProd.GetVersion(Db, "EV"));
                    foreach (DataRow row in exchServerRow.Rows)
                    {
                        HtmlTableRow tblRow = new HtmlTableRow();

                        HtmlTableCellCollection colType = tblRow.Cells;
                        HtmlTableCell cellType = new HtmlTableCell();
                        cellType.InnerText = "Exchange Server Target";
                        colType.Add(cellType);

                        HtmlTableCellCollection colDescription = tblRow.Cells;
                        HtmlTableCell cellDescription = new HtmlTableCell();
                        cellDescription.InnerText = row[0].ToString();
                        colDescription.Add(cellDescription);

                        string serverGC = row[1].ToString();
                        // Server GC overrides also count as missing when the stored text is the
                        // literal <NULL>, compared case-sensitively.
                        if (string.IsNullOrEmpty(serverGC) || string.Compare(serverGC,"<NULL>") == 0)
                            serverGC = "No GC Hardcoded";

                        HtmlTableCellCollection colDetails = tblRow.Cells;
                        HtmlTableCell cellDetails = new HtmlTableCell();
                        cellDetails.InnerText = serverGC;
                        colDetails.Add(cellDetails);

                        // Only at EV90 or later is ExchServerVersion decoded through
                        // ExchangeVersionString; below that every server shows a fixed explanation
                        // in the version column.
                        if (evVerType >= EVVersionType.EV90)
                        {
                            string serverVersion = ExchangeVersionString(row[2].ToString());
                            HtmlTableCellCollection colExchVersion = tblRow.Cells;
                            HtmlTableCell cellExchVersion = new HtmlTableCell();
                            cellExchVersion.InnerText = serverVersion;
                            colExchVersion.Add(cellExchVersion);
                        }
                        else
                        {
                            HtmlTableCellCollection colExchVersion = tblRow.Cells;
                            HtmlTableCell cellExchVersion = new HtmlTableCell();
                            cellExchVersion.InnerText = "Version cannot be detected (EV 9.0 and above needed";
                            colExchVersion.Add(cellExchVersion);
                        }

                        htmlTable.Rows.Add(tblRow);
                    }
                }
            }
            catch(Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "TargetView" + e.Message + e.StackTrace).Write(Db);
            }

        }

        /// <summary>
        /// Maps a stored Exchange version string to a readable name by prefix, tested in order. For
        /// example "Version 8.1 (Build ...)" gives Exchange 2007 SP1, and a 6.5 string ending in
        /// "Service Pack 2)" gives Exchange 2003 SP 2 while any other 6.5 ending gives the unknown
        /// SP text.
        /// </summary>
        string ExchangeVersionString(string version)
        {
            if (version.StartsWith("Version 6.5"))
            {
                if (version.EndsWith("Service Pack 2)"))
                {
                    return "Exchange 2003 SP 2";
                }
                else
                {
                    return "Exchange 2003 unknown SP level";
                }
            }
            else if (version.StartsWith("Version 8.0"))
            {
                return "Exchange 2007 Base";
            }
            else if (version.StartsWith("Version 8.1"))
            {
                return "Exchange 2007 SP1";
            }
            else if (version.StartsWith("Version 8.2"))
            {
                return "Exchange 2007 SP2";
            }
            else if (version.StartsWith("Version 8.3"))
            {
                return "Exchange 2007 SP3";
            }
            else if (version.StartsWith("Version 14.0"))
            {
                return "Exchange 2010 Base";
            }
            else if (version.StartsWith("Version 14.1"))
            {
                return "Exchange 2010 SP1";
            }
            // Any prefix not listed, including an empty string, yields an empty name, so the
            // version cell is left blank.
            return "";

        }
        /// <summary>
        /// Adds one row per public folder target, showing only the root folder path with blank
        /// details and version cells. It has no catch, so a query failure propagates into CreateDoc
        /// and stops the journaling rows and the document.
        /// </summary>
        void AddPublicFolderTbl(HtmlTable htmlTable)
        {
            DataTable publicFolders = Sql.ExecuteRows(Db, "SELECT PublicFolderTargetEntryId, RootPublicFolderPath FROM dbo_PublicFolderTarget", DbException.Throw.Exception);
            if (publicFolders != null && publicFolders.Rows.Count > 0)
            {
                foreach (DataRow row in publicFolders.Rows)
                {
                    HtmlTableRow tblRow = new HtmlTableRow();

                    HtmlTableCellCollection colType = tblRow.Cells;
                    HtmlTableCell cellType = new HtmlTableCell();
                    cellType.InnerText = "Public Folder Target";
                    colType.Add(cellType);

                    HtmlTableCellCollection colDescription = tblRow.Cells;
                    HtmlTableCell cellDescription = new HtmlTableCell();
                    cellDescription.InnerText = row[1].ToString();
                    colDescription.Add(cellDescription);

                    HtmlTableCellCollection colDetails = tblRow.Cells;
                    HtmlTableCell cellDetails = new HtmlTableCell();
                    cellDetails.InnerText = "";
                    colDetails.Add(cellDetails);


                    HtmlTableCellCollection colExchVersion = tblRow.Cells;
                    HtmlTableCell cellExchVersion = new HtmlTableCell();
                    cellExchVersion.InnerText = "";
                    colExchVersion.Add(cellExchVersion);

                    htmlTable.Rows.Add(tblRow);

                }
            }
        }
        /// <summary>
        /// Adds one row per journaling target, showing the mailbox display name when it can be
        /// found and whether archiving is enabled. Each row triggers an extra lookup query, and an
        /// exception here propagates into CreateDoc.
        /// </summary>
        void AddJournalingTargetTbl(HtmlTable htmlTable)
        {
            DataTable journalTargets = Sql.ExecuteRows(Db, "SELECT JournalingTargetEntryId, ExchangeMailboxEntryId, ArchiveEnabled FROM dbo_JournalingTarget", DbException.Throw.Exception);
            if (journalTargets != null && journalTargets.Rows.Count > 0)
            {

                foreach (DataRow row in journalTargets.Rows)
                {

                    // Any nonzero ArchiveEnabled counts as Enabled. A null value converts to an
                    // empty string, which int.Parse rejects by throwing.
                    int enabled = int.Parse(row["ArchiveEnabled"].ToString());
                    string journalEnabled = "Enabled";
                    if (enabled == 0)
                        journalEnabled = "Disabled";

                    // The target's entry id is the fallback description, kept when no matching
                    // mailbox row is found.
                    string description = row["JournalingTargetEntryId"].ToString();

                    // Single quotes in the id are doubled so the value stays inside the SQL string
                    // literal.
                    DataTable mbxEntry = Sql.ExecuteRows(Db, string.Format("SELECT * FROM dbo_ExchangeMailboxEntry where ExchangeMailboxEntryId = '{0}'", row["ExchangeMailboxEntryId"].ToString().Replace("'", "''")), DbException.Throw.Exception);
                    if (mbxEntry != null && mbxEntry.Rows.Count > 0)
                    {
                        // Only the first matching mailbox row is used if several share the id.
                        description = mbxEntry.Rows[0]["MbxDisplayName"].ToString();

                    }

                    HtmlTableRow tblRow = new HtmlTableRow();

                    HtmlTableCellCollection colType = tblRow.Cells;
                    HtmlTableCell cellType = new HtmlTableCell();
                    cellType.InnerText = "Journal Target";
                    colType.Add(cellType);

                    HtmlTableCellCollection colDescription = tblRow.Cells;
                    HtmlTableCell cellDescription = new HtmlTableCell();
                    cellDescription.InnerText = description;
                    colDescription.Add(cellDescription);

                    HtmlTableCellCollection colDetails = tblRow.Cells;
                    HtmlTableCell cellDetails = new HtmlTableCell();
                    cellDetails.InnerText = journalEnabled;
                    colDetails.Add(cellDetails);

                    HtmlTableCellCollection colExchVersion = tblRow.Cells;
                    HtmlTableCell cellExchVersion = new HtmlTableCell();
                    cellExchVersion.InnerText = "";
                    colExchVersion.Add(cellExchVersion);

                    htmlTable.Rows.Add(tblRow);

                }
            }
        }
    }
}
