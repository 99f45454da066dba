/*
 * Builds the SEP analyzer report as a WPF FlowDocument. CreateDoc first calls LoadQueries, which
 * chooses an XML config from the EPConsole version and fills SQLQueries with bookmark-to-SQL
 * pairs. It then adds a title, an introduction and four section tables. Each section is a
 * one-column table from CreateTable whose rows are headers, text paragraphs and TableSql blocks
 * that get SQL text looked up by bookmark, except DetailedFindings, which queries the database
 * itself and emits a block per returned row. Styles come from the Resources of the
 * SEPAnalyzerButton passed to CreateDoc, which is held in View for the section builders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.FlowDoc3;
using Table = System.Windows.Documents.Table;
using TableRow = System.Windows.Documents.TableRow;
using Paragraph = System.Windows.Documents.Paragraph;
using Alvovio.Diag.SEPAnalyazer;
using System.Text.RegularExpressions;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class SEPAnalyzerFlowDocument : ISEPAnalyzerDocView
    {
        /// <summary>
        /// Maps bookmark name to SQL text. LoadQueries fills it from the XML config and adds the
        /// fixed DetailedFindings query; the section builders index it by key, and a missing key
        /// throws KeyNotFoundException inside their try blocks.
        /// </summary>
        private Dictionary<string, string> SQLQueries = new Dictionary<string, string>();
        /// <summary>
        /// Set only in LoadQueries, where it selects which XML config GetXMLConfigDocument returns;
        /// it stays false unless the version comparison returns Gt.
        /// </summary>
        private bool IsVersion11;
        /// <summary>
        /// Assigned at the start of CreateDoc; every section builder reads its styles from
        /// View.Resources, so no builder can run before CreateDoc sets it.
        /// </summary>
        private SEPAnalyzerButton View;
        /// <summary>
        /// The order is fixed: View first, then LoadQueries, then the builders, since the builders
        /// read both. Title and intro paragraphs go straight into the document, while the four
        /// section tables are collected and appended afterwards in the listed order. Resource
        /// lookups use "as Style", so a missing resource gives a null Style rather than an
        /// exception.
        /// </summary>
        public IDocumentPaginatorSource CreateDoc(SEPAnalyzerButton view)
        {
            View = view;
            var fd = new FlowDocument();
            var blocks = new List<Block>();
            LoadQueries();
            // Titles
            var titlePara = new ParagraphLt { LocalizeFrom = LocalizeType.Net4, Style = View.Resources["SdBigBoldFontStyle"] as Style };
            titlePara.Inlines.Add(new RunLt("SEPAReportName_LT"));
            fd.Blocks.Add(titlePara);
            // Introduction
            var introPara = new ParagraphLt { LocalizeFrom = LocalizeType.Net4, Style = View.Resources["SdBoldFontStyle"] as Style };
            introPara.Inlines.Add(new RunLt("Introduction_LT"));
            fd.Blocks.Add(introPara);
            var txtPara = new ParagraphLt { LocalizeFrom = LocalizeType.Net4, Style = View.Resources["SdFontStyle"] as Style };
            txtPara.Inlines.Add(new RunLt("Introductiontext_LT"));
            fd.Blocks.Add(txtPara);
            //Environment Analysis Overview
            blocks.Add(CreateEnvironmentAnalysisOverview());
            //Protection Overview
            blocks.Add(CreateProtectionOverview());
            //ThreatDetectionSummary
            blocks.Add(CreateThreatDetectionSummary());
            // DetailedFindings
            blocks.Add(CreateDetailedFindings());

            fd.Blocks.AddRange(blocks);

            return fd;
        }

        public void Save(bool isXPS)
        {
        }

        /// <summary>
        /// Opens the database to read the EPConsole product version, uses it to choose the XML
        /// config, and turns its WordSqliteTable elements into SQLQueries entries.
        /// </summary>
        private void LoadQueries()
        {
            Db _db = App.Current.Sdb.OpenDb();
            var innerVersion = new SdVersion(SdVersion.Type.x3x32, SdProd.GetVersion(_db, "EPConsole"));
            var isVal = innerVersion.CompareTo("12.0");
            // IsVersion11 is set only when the parsed console version compares greater than
            // "12.0"; equal, lower or other results leave it false.
            if (isVal == SdVersion.Result.Gt) // v11
            {
                IsVersion11 = true;
            }
            var doc = SEPAnalyzerUtils.GetXMLConfigDocument(IsVersion11);
            var wordSqliteTable = "WordSqliteTable";
            var xmlQueryNode = doc.GetElementsByTagName(wordSqliteTable);
            // Each WordSqliteTable element adds one entry, with its BookMark attribute as key and
            // its inner text as query. An element without BookMark makes Attributes["BookMark"]
            // null, so .Value throws. A repeated bookmark makes Dictionary.Add throw
            // ArgumentException. Neither is caught here, so CreateDoc fails.
            for (var i = 0; i < xmlQueryNode.Count; i++)
            {
                var key = xmlQueryNode[i].Attributes["BookMark"].Value;
                var query = xmlQueryNode[i].InnerText.ToString();
                SQLQueries.Add(key, query);
            }
            // DetailedFindings is added in code, not read from XML. In SQL, Status <> 'Ok' also
            // excludes rows whose Status is NULL. The dictionary is never cleared, so an XML
            // bookmark with this name, or a second LoadQueries call on the same instance, makes
            // Add throw.
            SQLQueries.Add("DetailedFindings", "SELECT Title, Finding, PotentialImpact, Recommendation, SqlQuery FROM FindingsOverview WHERE Status <> 'Ok'");
        }

        /// <summary>
        /// Adds an orange section header, then the Overview table without column headers, then
        /// three subheaded tables with headers from the FindingTable, ServerClientChart and
        /// ClientVersionChart queries.
        /// </summary>
        private Table CreateEnvironmentAnalysisOverview()
        {
            var table = CreateTable(1);
            try
            {
                var restable = new System.Data.DataTable();
                table.Style = View.Resources["SdFontStyle"] as Style;

                //Overview
                var htitleRow = HeaderRow("EnvAnalOverview_LT");
                htitleRow.Style = View.Resources["SdBigBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);

                var overviewTable = new TableSql();
                overviewTable.SqlStr = SQLQueries["Overview"];
                overviewTable.DisplayHeaders = false;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(overviewTable));

                //FindingsOverview
                restable.Clear();
                restable.Columns.Clear();
                restable.TableName = string.Empty;
                htitleRow = SubHeaderRow("FindingsOverview_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                 TableSql findingsTable = new TableSql();
                 findingsTable.SqlStr = SQLQueries["FindingTable"];
                 findingsTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(findingsTable));

                //ClientServerDistribution
                restable.Clear();
                restable.Columns.Clear();
                restable.TableName = string.Empty;
                htitleRow = SubHeaderRow("ClientServerDistribution_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                 TableSql servClientOsTable = new TableSql();
                 servClientOsTable.SqlStr = SQLQueries["ServerClientChart"];
                 servClientOsTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(servClientOsTable));

                //ClientVersionChart clientversionanalysis_LT
                restable.Clear();
                restable.Columns.Clear();
                restable.TableName = string.Empty;
                htitleRow = SubHeaderRow("ClientVersionChart_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                 TableSql clientVersionTable = new TableSql();
                 clientVersionTable.SqlStr = SQLQueries["ClientVersionChart"];
                 clientVersionTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(clientVersionTable));
            }
            catch (Exception)
            {
            }
            // Also reached after an exception. The table keeps every row added before the failure:
            // if ServerClientChart is missing from SQLQueries, the result ends after the
            // FindingsOverview table.
            return table;
        }

        /// <summary>
        /// Adds a header and a blank spacer row, then five subsections, each a subheader, an
        /// explanatory paragraph and a TableSql. The subsections use the AVStatusGraph,
        /// FWStatusGraph, IPSStatusGraph, BASHStatusGraph and DAStatusGraph queries.
        /// </summary>
        private Table CreateProtectionOverview()
        {
            var table = CreateTable(1);
            try
            {
                var restable = new System.Data.DataTable();
                table.Style = View.Resources["SdFontStyle"] as Style;

                //AntiVirus And AntiSpyware
                var htitleRow = HeaderRow("ProtectionOverview_LT");
                htitleRow.Style = View.Resources["SdBigBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);

                // An empty ParagraphTableRow acts as a vertical spacer between the section header
                // and the first subsection.
                table.RowGroups[0].Rows.Add(ParagraphTableRow(""));

                htitleRow = SubHeaderRow("AntVirusSpyWare_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);

                table.RowGroups[0].Rows.Add(ParagraphTableRow("AntVirusSpyWareText_LT"));

                TableSql AVStatusTable = new TableSql();
                AVStatusTable.SqlStr = SQLQueries["AVStatusGraph"];
                AVStatusTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(AVStatusTable));

                //Firewall
                restable.Clear();
                restable.Columns.Clear();
                restable.TableName = string.Empty;
                htitleRow = SubHeaderRow("Firewall_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                table.RowGroups[0].Rows.Add(ParagraphTableRow("FirewallText_LT"));
                TableSql FWStatusTable = new TableSql();
                FWStatusTable.SqlStr = SQLQueries["FWStatusGraph"];
                FWStatusTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(FWStatusTable));

                //IPS
                restable.Clear();
                restable.Columns.Clear();
                restable.TableName = string.Empty;
                htitleRow = SubHeaderRow("IPS_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                table.RowGroups[0].Rows.Add(ParagraphTableRow("IPSText_LT"));

                TableSql IPSStatusTable = new TableSql();
                IPSStatusTable.SqlStr = SQLQueries["IPSStatusGraph"];
                IPSStatusTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(IPSStatusTable));

                //Sonar
                restable.Clear();
                restable.Columns.Clear();
                restable.TableName = string.Empty;
                htitleRow = SubHeaderRow("Sonar_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                table.RowGroups[0].Rows.Add(ParagraphTableRow("SonarText_LT"));
                // The Sonar subsection draws its table from the BASHStatusGraph bookmark.
                TableSql BASHStatusTable = new TableSql();
                BASHStatusTable.SqlStr = SQLQueries["BASHStatusGraph"];
                BASHStatusTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(BASHStatusTable));

                //Download Insight
                restable.Clear();
                restable.Columns.Clear();
                restable.TableName = string.Empty;
                htitleRow = SubHeaderRow("Downloadinsight_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                table.RowGroups[0].Rows.Add(ParagraphTableRow("DownloadinsightText_LT"));
                TableSql DAStatusTable = new TableSql();
                DAStatusTable.SqlStr = SQLQueries["DAStatusGraph"];
                DAStatusTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(DAStatusTable));

                restable.Clear();
                restable.Columns.Clear();
                restable = null;
            }
            catch
            {
            }
            // As in the other builders, an exception leaves a partial table that ends after the
            // last row added.
            return table;
        }

        /// <summary>
        /// Adds a header with its text framed by spacer rows, then an InfectedClients heading and
        /// text with no query table. Four tables follow: TopDetectionsChart, TopInfectorsChart
        /// under DetectionsbyClient, TopDetectionTypeChart under DetectionsbyScanType, and
        /// TopDetectionActionsChart under TopActionsTaken. The last two have no explanatory
        /// paragraph.
        /// </summary>
        private Table CreateThreatDetectionSummary()
        {
            var table = CreateTable(1);
            try
            {
                var restable = new System.Data.DataTable();
                table.Style = View.Resources["SdFontStyle"] as Style;

                //ThreatDetectionSummary
                var htitleRow = HeaderRow("ThreatDetectionSummary_LT");
                htitleRow.Style = View.Resources["SdBigBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);

                table.RowGroups[0].Rows.Add(ParagraphTableRow(""));
                table.RowGroups[0].Rows.Add(ParagraphTableRow("ThreatDetectionSummaryText_LT"));
                table.RowGroups[0].Rows.Add(ParagraphTableRow(""));


                // InfectedClients
                htitleRow = SubHeaderRow("InfectedClients_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                table.RowGroups[0].Rows.Add(ParagraphTableRow("InfectedClientsText_LT"));

                // TopDetections
                htitleRow = SubHeaderRow("TopDetections_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);

                table.RowGroups[0].Rows.Add(ParagraphTableRow("TopDetectionsText_LT"));
                TableSql TopDetectionsTable = new TableSql();
                TopDetectionsTable.SqlStr = SQLQueries["TopDetectionsChart"];
                TopDetectionsTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(TopDetectionsTable));

                // DetectionsbyClient
                restable.Clear();
                restable.Columns.Clear();
                restable.TableName = string.Empty;
                htitleRow = SubHeaderRow("DetectionsbyClient_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                table.RowGroups[0].Rows.Add(ParagraphTableRow("DetectionsbyClientText_LT"));
                TableSql TopInfectorsTable = new TableSql();
                TopInfectorsTable.SqlStr = SQLQueries["TopInfectorsChart"];
                TopInfectorsTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(TopInfectorsTable));

                restable.Clear();
                restable.Columns.Clear();
                restable.TableName = string.Empty;

                // DetectionsbyScanType
                htitleRow = SubHeaderRow("DetectionsbyScanType_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                TableSql TopdetectiontypeTable = new TableSql();
                TopdetectiontypeTable.SqlStr = SQLQueries["TopDetectionTypeChart"];
                TopdetectiontypeTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(TopdetectiontypeTable));

                restable.Clear();
                restable.Columns.Clear();
                restable.TableName = string.Empty;

                htitleRow = SubHeaderRow("TopActionsTaken_LT");
                htitleRow.Style = View.Resources["SdBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(htitleRow);
                TableSql TopDetactionsTable = new TableSql();
                TopDetactionsTable.SqlStr = SQLQueries["TopDetectionActionsChart"];
                TopDetactionsTable.DisplayHeaders = true;
                 table.RowGroups[0].Rows.Add(InsertBlockinRow(TopDetactionsTable));

                restable.Clear();
                restable.Columns.Clear();
                restable = null;
            }
            catch (Exception)
            {
            }
            return table;
        }

        /// <summary>
        /// Unlike the other sections, this one runs its query during document construction and
        /// emits one block per finding: a title, then labelled Finding, Potential Impact and
        /// Recommendation paragraphs separated by spacer rows, then a table from the finding's own
        /// SQL.
        /// </summary>
        private Table CreateDetailedFindings()
        {
            var table = CreateTable(1);
            try
            {
                var results = new DataTable();
                table.Style = View.Resources["SdFontStyle"] as Style;

                //Detailed Findings
                var titlerow = HeaderRow("DetailedFindings_LT");
                titlerow.Style = View.Resources["SdBigBoldFontStyle"] as Style;
                table.RowGroups[0].Rows.Add(titlerow);

                table.RowGroups[0].Rows.Add(ParagraphTableRow(""));
                // The using block disposes the connection once all rows are built.
                using (var _db = App.Current.Sdb.OpenDb())
                {
                    // Any exception from the query or the loop lands in the empty catch below, so
                    // the section keeps the rows built so far, at least the header and the spacer.
                    results = Sql.ExecuteRows(_db, SQLQueries["DetailedFindings"], DbException.Throw.Yes);
                    foreach (DataRow row in results.Rows)
                    {
                        TableSql sqlTable;
                        // The database Title goes through SubHeaderRow, HeaderText and RunLt
                        // exactly like the fixed "_LT" keys used elsewhere.
                        var subTitle = SubHeaderRow(row["Title"].ToString());
                        subTitle.Style = View.Resources["SdBoldFontStyle"] as Style;
                        table.RowGroups[0].Rows.Add(subTitle);
                        var findingstext = row["Finding"].ToString();
                        // For example, Finding "X" with label "Findings_LT" gives a paragraph of
                        // bold "Findings_LT  " followed by "X".
                        table.RowGroups[0].Rows.Add(ParagraphTableRow(findingstext, "Findings_LT"));

                        table.RowGroups[0].Rows.Add(ParagraphTableRow(""));
                        var impacttext = row["PotentialImpact"].ToString();
                        table.RowGroups[0].Rows.Add(ParagraphTableRow(impacttext, "PotentialImpact_LT"));
                        table.RowGroups[0].Rows.Add(ParagraphTableRow(""));
                        var recommtext = row["Recommendation"].ToString();
                        table.RowGroups[0].Rows.Add(ParagraphTableRow(recommtext, "Recommendation:_LT"));

                        table.RowGroups[0].Rows.Add(ParagraphTableRow(""));

                        sqlTable = new TableSql();
                        // Each finding row carries its own SQL in the SqlQuery column. That text
                        // becomes the TableSql query, so the finding's table comes from database
                        // content rather than from SQLQueries.
                        sqlTable.SqlStr = row["SqlQuery"].ToString();
                        sqlTable.DisplayHeaders = true;
                        table.RowGroups[0].Rows.Add(InsertBlockinRow(sqlTable));
                    }
                }
            }
            catch (Exception)
            {
            }
            return table;
        }

        /// <summary>
        /// Builds a bordered table with a bold header row of sanitized column names, then one row
        /// per DataRow in dtResult.
        /// </summary>
        private Table LoadTable(List<string> columnnames, System.Data.DataTable dtResult)
        {
            var table = new Table();
            TableColumn tmpCol;
            var tmpRow = new TableRow();
            tmpRow.FontWeight = FontWeights.Bold;
            for (var i = 0; i < columnnames.Count; i++)
            {
                tmpCol = new TableColumn();
                // Removes every run of characters other than ASCII letters and digits: "Client
                // Count (%)" becomes "ClientCount", and a name made only of symbols becomes an
                // empty string. The same value is shown in the header cell.
                tmpCol.Name = Regex.Replace(columnnames[i], @"[^0-9a-zA-Z]+", "");
                tmpCol.Width = new GridLength(0.0, GridUnitType.Auto);
                table.Columns.Add(tmpCol);
                tmpRow.Cells.Add(new TableCell(new Paragraph(new System.Windows.Documents.Run(tmpCol.Name))));
            }
            table.RowGroups.Add(new TableRowGroup());
            table.RowGroups[0].Rows.Add(tmpRow);
            table.Style = View.Resources["SdFontStyle"] as Style;
            table.BorderThickness = new Thickness(1.0);
            foreach (System.Data.DataRow dr in dtResult.Rows)
            {
                tmpRow = new TableRow();
                for (var j = 0; j < columnnames.Count; j++)
                {
                    // Cells are read by position 0 to columnnames.Count-1, so dtResult needs at
                    // least that many columns. Extra columns are ignored, and DBNull values render
                    // as an empty string.
                    tmpRow.Cells.Add(new TableCell(new Paragraph(new System.Windows.Documents.Run(dr[j].ToString()))));
                }
                table.RowGroups[0].Rows.Add(tmpRow);
            }
            return table;
        }

        /// <summary>
        /// Creates col auto-width columns and exactly one TableRowGroup, which is why callers can
        /// address RowGroups[0] directly. CreateTable(0) still gets the row group.
        /// </summary>
        private Table CreateTable(int col)
        {
            var tbl = new Table();
            for (var i = 0; i < col; ++i)
            {
                var clm = new TableColumn();
                clm.Width = new GridLength(0, GridUnitType.Auto);
                tbl.Columns.Add(clm);
            }
            tbl.RowGroups.Add(new TableRowGroup());
            return tbl;
        }

        /// <summary>
        /// A SubHeaderRow with an orange background on the whole row; callers then also set its
        /// Style.
        /// </summary>
        private TableRow HeaderRow(string text)
        {
            var row = SubHeaderRow(text);
            row.Background = Brushes.Orange;
            return row;
        }

        /// <summary>
        /// One cell holding the text paragraph followed by a horizontal rule.
        /// </summary>
        private TableRow SubHeaderRow(string text)
        {
            var row = new TableRow();

            var cell = new TableCell();
            cell.Blocks.Add(HeaderText(text));
            var blockCont = new BlockUIContainer();
            // The line runs from (0,0) to (1,0), and Stretch.Fill scales it to the available
            // width. This gives a black rule 0.5 thick under the text; equal Y values keep it
            // flat.
            var line = new Line();
            line.X1 = 0;
            line.X2 = 1;
            line.Y1 = 0;
            line.Y2 = 0;
            line.Stroke = Brushes.Black;
            line.StrokeThickness = 0.5;
            line.Stretch = Stretch.Fill;
            blockCont.Child = line;
            cell.Blocks.Add(blockCont);

            row.Cells.Add(cell);
            return row;
        }

        /// <summary>
        /// The paragraph gets LocalizeFrom Net4, and the text is wrapped in a RunLt like the other
        /// header and title runs.
        /// </summary>
        private Paragraph HeaderText(string text)
        {
            var p = new ParagraphLt { LocalizeFrom = LocalizeType.Net4 };
            p.Inlines.Add(new RunLt(text));
            return p;
        }

        /// <summary>
        /// Wraps any Block, such as a nested Table or a TableSql, in a single-cell row so it fits
        /// the one-column section tables.
        /// </summary>
        private TableRow InsertBlockinRow(Block tbl)
        {
            var cell = new TableCell(tbl);
            var row = new TableRow();
            row.Cells.Add(cell);
            return row;
        }

        /// <summary>
        /// Returns a row holding one empty cell.
        /// </summary>
        private TableRow InsertBlanckRow()
        {
            var cell = new TableCell();
            var row = new TableRow();
            row.Cells.Add(cell);
            return row;
        }

        /// <summary>
        /// The optional label is bold and followed by two spaces before the text. For example,
        /// ("Ok", "Findings_LT") yields "Findings_LT  Ok". ("") yields one empty run, which callers
        /// use as a spacer. Only the label run sets LocalizeFrom explicitly.
        /// </summary>
        private TableRow ParagraphTableRow(string text, string boldSectionHeader = "")
        {
            var p = new ParagraphLt { LocalizeFrom = LocalizeType.Net4 };
            if (!string.IsNullOrEmpty(boldSectionHeader))
            {
                p.Inlines.Add(new Bold(new RunLt(boldSectionHeader + "  "){ LocalizeFrom = LocalizeType.Net4}));
            }
            p.Inlines.Add(new RunLt(text));
            var cell = new TableCell(p);
            var row = new TableRow();
            row.Cells.Add(cell);
            return row;
        }
    }
}
