/*
 * Renders the scheduled tasks of each computer as flow-document tables, one per computer.
 * CreateDoc reads every computer entry and fetches that computer's tasks, leaving out four task
 * types. For each task it adds a name heading, a schedule row and a mailbox-sync row.
 * DisplaySchedule picks a layout from the first two characters of the schedule text: a disabled
 * notice, a 24-slot or 96-slot weekly grid drawn by AddHeaderRow and AddSchedule, or an AM/PM time
 * pair from GetAMPMProvision. Each helper wraps its own bordered table in the single cell of a new
 * row, so the row can be dropped into the server table. Any exception stops the build and is
 * written to the command log.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Alvovio.Diag.Tables;
using System.Data;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    public class EVTaskScheduleInfo : FlowDoc3
    {
        public override void CreateDoc()
        {
            try
            {
                // Without the document database or its name there is nothing to parse, so the
                // method returns before touching the document.
                if (FlowDocDb == null)
                {
                    return;
                }
                if (FlowDocDb.Name == null)
                {
                    return;
                }

                String tempName;
                // The text BisectAtLast hands back through tempName must parse as an integer;
                // otherwise Int32.Parse throws, the catch below logs it, and no task table is
                // rendered.
                SdString.BisectAtLast(FlowDocDb.Name, '.', out tempName);
                Int32 locId = Int32.Parse(tempName);

                String serverName = String.Empty;
                // All computers come from one query; a null or empty result ends the method with
                // nothing rendered.
                DataTable dt = Sql.ExecuteRows(Db, "SELECT ComputerEntryId, ComputerName from dbo_ComputerEntry", DbException.Throw.Exception);
                if (dt == null || dt.Rows.Count <= 0)
                {
                    return;
                }
                foreach (DataRow dr in dt.Rows)
                {
                    serverName = String.Empty;
                    serverName = dr["ComputerName"].ToString();
                    // Task types 1, 8, 11 and 15 are left out. The computer id is placed inside a
                    // quoted SQL literal with its single quotes doubled, so a quote in the value
                    // stays part of the literal.
                    DataTable dtskd = Sql.ExecuteRows(Db, string.Format("SELECT * from dbo_Task where TaskType not in ( 1,8,11,15) AND ComputerEntryId ='{0}'", dr["ComputerEntryId"].ToString().Replace("'", "''")), DbException.Throw.Exception);
                    // A computer with no remaining tasks gets no table at all, not even its server
                    // heading.
                    if (dtskd == null || dtskd.Rows.Count <= 0)
                    {
                        continue;
                    }

                    // One table per computer: the server heading, then for each task its name
                    // heading, schedule row and mailbox-sync row, in that order.
                    var mainTable = EVFlowDocUtils.CreateTable(1);
                    mainTable.Style = FlowDocument.Resources["SdFontStyle"] as Style;
                    var rowEvMailbox =
                        EVFlowDocUtils.EVHeaderRow("Server : " + serverName);
                    rowEvMailbox.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
                    mainTable.RowGroups[0].Rows.Add(rowEvMailbox);
                    foreach (DataRow drTask in dtskd.Rows)
                    {

                        rowEvMailbox = EVFlowDocUtils.EVHeaderRow(drTask["Name"].ToString());
                        rowEvMailbox.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
                        mainTable.RowGroups[0].Rows.Add(rowEvMailbox);

                        // Both helpers may return an empty row with no cells when there is nothing
                        // to show, so every task still adds exactly three rows.
                        mainTable.RowGroups[0].Rows.Add(DisplaySchedule(drTask["Schedule"].ToString(), drTask["UseSiteSchedule"].ToString(), drTask["TaskType"].ToString()));
                        mainTable.RowGroups[0].Rows.Add(DisplayMailBoxSync(drTask));
                    }
                    // Each server's table is added as soon as it is complete, so tables for
                    // earlier servers stay in the document if a later server throws.
                    FlowDocument.Blocks.Add(mainTable);
                }


            }
            catch (Exception ex)
            {
                // The message and stack trace are joined with no separator and written to the same
                // database the report reads from.
                var log = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message + ex.StackTrace);
                log.Write(Db);
            }
        }

        /// <summary>
        /// Only tasks whose TaskType text starts with '0' show sync times, looked up in
        /// dbo_ArchivingRetrievalTask by TaskEntryId with the first matching row used. Other task
        /// types, or a matching type with no row, yield an empty row.
        /// </summary>
        private System.Windows.Documents.TableRow DisplayMailBoxSync(DataRow drTask)
        {
            if (!string.IsNullOrEmpty(drTask["TaskType"].ToString()) && drTask["TaskType"].ToString().StartsWith("0"))
            {
                DataTable dt = Sql.ExecuteRows(Db, string.Format("select * from dbo_ArchivingRetrievalTask where TaskEntryId='{0}'", drTask["TaskEntryId"].ToString().Replace("'", "''")), DbException.Throw.Exception);
                if (dt != null && dt.Rows.Count > 0)
                    return GetMailboxSync(dt.Rows[0]);
                return new System.Windows.Documents.TableRow();
            }
            return new System.Windows.Documents.TableRow();
        }

        private System.Windows.Documents.TableRow DisplaySchedule(string Schedule, string siteSchedule, string taskType = "")
        {
            // A siteSchedule text starting with '1' takes precedence; the Schedule string is then
            // not read at all, and a green notice row is returned instead.
            if (!string.IsNullOrEmpty(siteSchedule) && siteSchedule.StartsWith("1"))
            {
                System.Windows.Documents.Table tbl = new System.Windows.Documents.Table();
                tbl.Style = FlowDocument.Resources["SdFontStyle"] as Style;
                tbl.BorderThickness = new Thickness(1);
                tbl.RowGroups.Add(new TableRowGroup());

                TableColumn tc1 = new TableColumn();
                tc1.Width = new GridLength(0, GridUnitType.Auto);
                tbl.Columns.Add(tc1);

                var trSiteSche = new System.Windows.Documents.TableRow();
                var tdSite = new TableCell();
                var parSiteSche = new Paragraph();
                parSiteSche.Inlines.Add(new Run("This task is set to use the site schedule"));
                tdSite.Blocks.Add(parSiteSche);
                trSiteSche.Cells.Add(tdSite);
                trSiteSche.Foreground = Brushes.Green;

                tbl.RowGroups[0].Rows.Add(trSiteSche);
                var mailBox = new System.Windows.Documents.TableRow();
                mailBox.Cells.Add(new TableCell(tbl));

                return mailBox;
            }
            // A schedule shorter than two characters makes Substring throw, which ends CreateDoc
            // through its catch. The match is case-sensitive, so a prefix such as '3C' falls to
            // the default and renders an empty row.
            string scheduleMode = Schedule.Substring(0, 2);
            switch (scheduleMode)
            {
                case "00":
                    return GetScheduleDisabled();
                case "3c":
                    // The grid layouts get the text after the two-character prefix, while the
                    // AM/PM layout gets the whole string because GetAMPMProvision indexes from
                    // position 2 itself.
                    return GetScheduleTable24Hr(Schedule.Substring(2));
                case "0f":
                    return GetScheduleTable15Min(Schedule.Substring(2));
                case "82":
                    return GetScheduleTableAMPM(Schedule);
                default:
                    return new System.Windows.Documents.TableRow();
            }
        }

        /// <summary>
        /// Returns a row wrapping a one-cell bordered table that holds the red 'Schedule is
        /// disabled' notice.
        /// </summary>
        private System.Windows.Documents.TableRow GetScheduleDisabled()
        {
            System.Windows.Documents.Table tbl = new System.Windows.Documents.Table();
            tbl.Style = FlowDocument.Resources["SdFontStyle"] as Style;
            tbl.BorderThickness = new Thickness(1);
            tbl.RowGroups.Add(new TableRowGroup());

            TableColumn tc1 = new TableColumn();
            tc1.Width = new GridLength(0, GridUnitType.Auto);
            tbl.Columns.Add(tc1);

            var tr = new System.Windows.Documents.TableRow();
            var td = new TableCell();
            var par = new Paragraph();
            par.Inlines.Add(new Run("Schedule is disabled"));
            td.Blocks.Add(par);
            tr.Cells.Add(td);
            tr.Foreground = Brushes.Red;

            tbl.RowGroups[0].Rows.Add(tr);
            var trChild = new System.Windows.Documents.TableRow();
            trChild.Cells.Add(new TableCell(tbl));

            return trChild;
        }

        private System.Windows.Documents.TableRow GetScheduleTable24Hr(string schedule)
        {
            // Six hex digits per day give 6 × 4 = 24 bits, one per hour column, so the text after
            // the prefix must hold at least 7 × 6 = 42 characters.
            int GrpBy = 6;

            System.Windows.Documents.Table tbl = new System.Windows.Documents.Table();
            tbl.Style = FlowDocument.Resources["SdFontStyle"] as Style;
            tbl.BorderThickness = new Thickness(1);
            tbl.RowGroups.Add(new TableRowGroup());

            string[] ColName = { "Hour of The Day", "00", "01", "02", "03", "04", "05", "06", "07",
                 "08", "09", "10", "11", "12", "13", "14", "15", "16", "17", "18", "19", "20", "21", "22", "23" };
            // Passing true makes AddHeaderRow create the 25 columns (one wide label column and 24
            // narrow hour columns) that the day rows fill.
            AddHeaderRow(ColName, true, tbl);
            AddSchedule(schedule, GrpBy, tbl);

            var trChild = new System.Windows.Documents.TableRow();
            trChild.Cells.Add(new TableCell(tbl));
            return trChild;
        }

        private System.Windows.Documents.TableRow GetScheduleTable15Min(string schedule)
        {
            // Twenty-four hex digits per day give 96 bits, one per quarter hour, so at least 7 ×
            // 24 = 168 characters must follow the prefix.
            int GrpBy = 24;

            System.Windows.Documents.Table tbl = new System.Windows.Documents.Table();
            tbl.Style = FlowDocument.Resources["SdFontStyle"] as Style;
            tbl.BorderThickness = new Thickness(1);
            tbl.RowGroups.Add(new TableRowGroup());

            // 97 entries: the label, then for every hour its number followed by three blanks, so
            // each hour label sits above that hour's first quarter.
            string[] ColName = { "Hour of The Day",
                                "00","","","",
                                "01","","","",
                                "02","","","",
                                "03","","","",
                                "04","","","",
                                "05","","","",
                                "06","","","",
                                "07","","","",
                                "08","","","",
                                "09","","","",
                                "10","","","",
                                "11","","","",
                                "12","","","",
                                "13","","","",
                                "14","","","",
                                "15","","","",
                                "16","","","",
                                "17","","","",
                                "18","","","",
                                "19","","","",
                                "20","","","",
                                "21","","","",
                                "22","","","",
                                "23","","","",};
            // This call creates all 97 columns; the second header row reuses them and therefore
            // passes false.
            AddHeaderRow(ColName, true, tbl);


            // Labels the four quarter-hour columns under each hour as 15, 30, 45 and 60, giving
            // the same 97 cells as the row above.
            string[] ColName1 = { "Hour of The Day",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                    "15","30","45","60",
                                     };
            //96 + 1 = 97  
            AddHeaderRow(ColName1, false, tbl);

            // Day rows come after both header rows, so Sunday is the third row of this table.
            AddSchedule(schedule, GrpBy, tbl);

            var trChild = new System.Windows.Documents.TableRow();
            trChild.Cells.Add(new TableCell(tbl));

            return trChild;
        }

        private System.Windows.Documents.TableRow GetScheduleTableAMPM(string schedule)
        {
            // ProvStr always holds two entries, AM first, because each switch in GetAMPMProvision
            // adds exactly one.
            var ProvStr = GetAMPMProvision(schedule);
            System.Windows.Documents.Table tbl = new System.Windows.Documents.Table();
            tbl.Style = FlowDocument.Resources["SdFontStyle"] as Style;
            tbl.BorderThickness = new Thickness(1);
            tbl.RowGroups.Add(new TableRowGroup());

            TableColumn tc1 = new TableColumn();
            tc1.Width = new GridLength(0, GridUnitType.Auto);
            tbl.Columns.Add(tc1);

            TableColumn tc2 = new TableColumn();
            tc2.Width = new GridLength(0, GridUnitType.Auto);
            tbl.Columns.Add(tc2);

            var tr = new System.Windows.Documents.TableRow();
            var td1 = new TableCell();
            var par1 = new Paragraph();
            par1.Inlines.Add(new Run(string.Format("AM Provisioning to run at :{0}", ProvStr[0])));
            td1.Blocks.Add(par1);

            var td2 = new TableCell();
            var par2 = new Paragraph();
            par2.Inlines.Add(new Run(string.Format("PM Provisioning to run at :{0}", ProvStr[1])));
            td2.Blocks.Add(par2);

            tr.Cells.Add(td1);
            tr.Cells.Add(td2);
            tr.Foreground = Brushes.Black;

            tbl.RowGroups[0].Rows.Add(tr);
            var trChild = new System.Windows.Documents.TableRow();
            trChild.Cells.Add(new TableCell(tbl));

            return trChild;
        }

        /// <summary>
        /// Produces the same green site-schedule notice row that DisplaySchedule builds inline for
        /// a siteSchedule starting with '1'.
        /// </summary>
        private System.Windows.Documents.TableRow GetSiteScheduleTable()
        {
            System.Windows.Documents.Table tbl = new System.Windows.Documents.Table();
            tbl.Style = FlowDocument.Resources["SdFontStyle"] as Style;
            tbl.BorderThickness = new Thickness(1);
            tbl.RowGroups.Add(new TableRowGroup());

            TableColumn tc1 = new TableColumn();
            tc1.Width = new GridLength(0, GridUnitType.Auto);
            tbl.Columns.Add(tc1);

            var tr = new System.Windows.Documents.TableRow();
            var td = new TableCell();
            var par = new Paragraph();
            par.Inlines.Add(new Run("This task is set to use the site schedule"));
            td.Blocks.Add(par);
            tr.Cells.Add(td);
            tr.Foreground = Brushes.Green;

            tbl.RowGroups[0].Rows.Add(tr);
            var trChild = new System.Windows.Documents.TableRow();
            trChild.Cells.Add(new TableCell(tbl));

            return trChild;
        }

        /// <summary>
        /// Reads two three-character codes from the full schedule string: characters 2–4 for AM and
        /// 5–7 for PM, so the string needs at least 8 characters or Substring throws. Each listed
        /// code maps to one hour; for example '82' + '040' + '002' yields AM 05:00 and PM 22:00.
        /// '000' becomes 'Disabled', and any code not in the table becomes a single space.
        /// </summary>
        private List<string> GetAMPMProvision(String schedule)
        {
            List<string> AmPm = new List<string>();
            string NormalAM = schedule.Substring(2, 3);
            string NormalPM = schedule.Substring(5, 3);

            switch (NormalAM)
            {
                case "800": AmPm.Add("00:00"); break;
                case "400": AmPm.Add("01:00"); break;
                case "200": AmPm.Add("02:00"); break;
                case "100": AmPm.Add("03:00"); break;
                case "080": AmPm.Add("04:00"); break;
                case "040": AmPm.Add("05:00"); break;
                case "020": AmPm.Add("06:00"); break;
                case "010": AmPm.Add("07:00"); break;
                case "008": AmPm.Add("08:00"); break;
                case "004": AmPm.Add("09:00"); break;
                case "002": AmPm.Add("10:00"); break;
                case "001": AmPm.Add("11:00"); break;
                case "000": AmPm.Add("Disabled"); break;
                default: AmPm.Add(" "); break;
            }

            switch (NormalPM)
            {
                case "800": AmPm.Add("12:00"); break;
                case "400": AmPm.Add("13:00"); break;
                case "200": AmPm.Add("14:00"); break;
                case "100": AmPm.Add("15:00"); break;
                case "080": AmPm.Add("16:00"); break;
                case "040": AmPm.Add("17:00"); break;
                case "020": AmPm.Add("18:00"); break;
                case "010": AmPm.Add("19:00"); break;
                case "008": AmPm.Add("20:00"); break;
                case "004": AmPm.Add("21:00"); break;
                case "002": AmPm.Add("22:00"); break;
                case "001": AmPm.Add("23:00"); break;
                case "000": AmPm.Add("Disabled"); break;
                default: AmPm.Add(" "); break;
            }

            return AmPm;
        }

        /// <summary>
        /// Returns a row wrapping a table with a label cell and a cell of three paragraphs: AM
        /// state and hour, PM state and hour, and the last run time. A SynchronizeAM or
        /// SynchronizePM text starting with '0' reads as Disabled and anything else as Enabled. The
        /// hour gets '.00' appended, so hour 7 shows as '7.00'.
        /// </summary>
        private System.Windows.Documents.TableRow GetMailboxSync(DataRow dr)
        {
            System.Windows.Documents.Table tbl = new System.Windows.Documents.Table();
            tbl.Style = FlowDocument.Resources["SdFontStyle"] as Style;
            tbl.BorderThickness = new Thickness(1);
            tbl.RowGroups.Add(new TableRowGroup());

            TableColumn tc1 = new TableColumn();
            tc1.Width = new GridLength(0, GridUnitType.Auto);
            tbl.Columns.Add(tc1);

            var tr = new System.Windows.Documents.TableRow();

            var td1 = new TableCell();
            var par1 = new Paragraph();
            par1.Inlines.Add(new Run("Mailbox Synchronisation Times"));
            td1.Blocks.Add(par1);
            tr.Cells.Add(td1);

            var td2 = new TableCell();
            var par2 = new Paragraph();
            var par3 = new Paragraph();
            var par4 = new Paragraph();

            if (dr["SynchronizeAM"].ToString().StartsWith("0"))
            {
                par2.Inlines.Add(new Run(string.Format("AM Sync: Disabled set for: {0}.00 ", dr["SynchronizeAMHour"].ToString())));
            }
            else
            {
                par2.Inlines.Add(new Run(string.Format("AM Sync: Enabled set for: {0}.00 ", dr["SynchronizeAMHour"].ToString())));
            }

            if (dr["SynchronizePM"].ToString().StartsWith("0"))
            {
                par3.Inlines.Add(new Run(string.Format("PM Sync: Disabled set for: {0}.00 ", dr["SynchronizePMHour"].ToString())));

            }
            else
            {
                par3.Inlines.Add(new Run(string.Format("PM Sync: Enabled set for: {0}.00 ", dr["SynchronizePMHour"].ToString())));
            }

            // The last run value is printed with its default text conversion; no date format is
            // applied here.
            par4.Inlines.Add(new Run(string.Format("Last Sync Time:  {0}", dr["LastSynchronisationRun"].ToString())));

            td2.Blocks.Add(par2);
            td2.Blocks.Add(par3);
            td2.Blocks.Add(par4);

            tr.Cells.Add(td2);
            tr.Foreground = Brushes.Black;


            tbl.RowGroups[0].Rows.Add(tr);

            var trChild = new System.Windows.Documents.TableRow();
            trChild.Cells.Add(new TableCell(tbl));

            return trChild;
        }

        /// <summary>
        /// Adds one bold row of header cells. With newColumns true it also adds one column per
        /// name: 120 wide for the first and 20 for the rest. A second call with true on the same
        /// table would add a second full set of columns.
        /// </summary>
        private void AddHeaderRow(string[] ColNames, bool newColumns, System.Windows.Documents.Table tbl)
        {
            var trs = new System.Windows.Documents.TableRow();
            trs.FontWeight = FontWeights.Bold;
            for (int j = 0; j < ColNames.Length; j++)
            {
                if (newColumns)
                {
                    TableColumn tc = new TableColumn();
                    if (j == 0)
                        tc.Width = new GridLength(120);
                    else
                        tc.Width = new GridLength(20);
                    tbl.Columns.Add(tc);
                    trs.Cells.Add(new TableCell(new Paragraph(new Run(ColNames[j]))));
                }
                else
                {
                    trs.Cells.Add(new TableCell(new Paragraph(new Run(ColNames[j]))));
                }
            }
            tbl.RowGroups[0].Rows.Add(trs);

        }

        private void AddSchedule(String schedule, int GrpBy, System.Windows.Documents.Table tbl)
        {
            // Each hex digit carries four bits, so dataPerDay is 24 for the hourly grid (GrpBy 6)
            // and 96 for the quarter-hour grid (GrpBy 24).
            int dataPerDay = GrpBy * 4;

            // Day i reads GrpBy characters starting at i × GrpBy, Sunday first; in the
            // quarter-hour grid Tuesday (i = 2) takes characters 48–71. A string shorter than 7 ×
            // GrpBy makes Substring throw.
            for (var i = 0; i < 7; i++)
            {
                string HexSchedule = schedule.Substring(i * GrpBy, GrpBy);
                string sInputBits;
                // A slice longer than 16 hex digits is converted in two parts: the first 16 digits
                // as 64 bits and the rest as dataPerDay − 64 bits (8 digits as 32 bits for GrpBy
                // 24). The two bit strings are joined in that order.
                if (GrpBy > 16)
                {
                    var Part1 = EVFlowDocUtils.Hex2Binary(HexSchedule.Substring(0, 16), 64);
                    var Part2 = EVFlowDocUtils.Hex2Binary(HexSchedule.Substring(16), (dataPerDay - 64));
                    sInputBits = Part1 + Part2;
                }
                else
                {

                    sInputBits = EVFlowDocUtils.Hex2Binary(HexSchedule, (dataPerDay));
                }
                System.Windows.Documents.TableRow rowData = new System.Windows.Documents.TableRow();

                // Row Header.

                rowData = new System.Windows.Documents.TableRow();
                // i only runs from 0 to 6, so every row gets one of the seven day names and the
                // empty default never shows.
                string sDay = "";
                switch (i)
                {
                    case 0: sDay = "Sunday"; break;
                    case 1: sDay = "Monday"; break;
                    case 2: sDay = "Tuesday"; break;
                    case 3: sDay = "Wednesday"; break;
                    case 4: sDay = "Thursday"; break;
                    case 5: sDay = "Friday"; break;
                    case 6: sDay = "Saturday"; break;
                }

                rowData.Cells.Add(new TableCell(new Paragraph(new Run(sDay))));

                // One cell per bit, left to right in bit-string order: '1' paints the slot blue
                // and anything else light gray. The bit string must hold at least dataPerDay
                // characters, or indexing throws.
                for (var j = 0; j < dataPerDay; j++)
                {

                    TableCell cellData = new TableCell(new Paragraph(new Run("")));

                    if (sInputBits[j] == '1')
                    {
                        cellData.Background = Brushes.Blue;
                    }
                    else
                    {
                        cellData.Background = Brushes.LightGray;
                    }
                    rowData.Cells.Add(cellData);
                }




                tbl.RowGroups[0].Rows.Add(rowData);
            }
        }
    }
}
