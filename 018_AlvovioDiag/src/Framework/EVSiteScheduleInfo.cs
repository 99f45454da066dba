/*
 * Builds a flow-document section that shows one site's three default schedules, read from the
 * dbo_SiteEntry row picked out by the document's name. CreateDoc runs the query and passes each
 * stored schedule string to DisplaySchedule. DisplaySchedule uses the first two characters to
 * choose a "disabled" notice, an hour grid or a quarter-hour grid. The grid builders then use
 * AddHeaderRow and AddSchedule to fill a nested table. Each grid has one row per weekday, with one
 * colored cell for each hex-decoded bit. All tables take their styles from the FlowDocument's
 * resources, and any exception is logged to Db instead of being raised.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Alvovio.Diag.Tables;



namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Relies on the base-class members FlowDocDb, Db and FlowDocument, which are used here without
    /// being created.
    /// </summary>
    public class EVSiteScheduleInfo : FlowDoc3
    {
        
        /// <summary>
        /// Adds one table to FlowDocument: a header row, a schedule row and a blank spacer for each
        /// of the three schedules. It returns without output if there is no name, no query result
        /// or no matching row.
        /// </summary>
        public override void CreateDoc()
        {
            try
            {
                // The Rowid pass in will be one less than the rowid stored in the database
                if (this.FlowDocDb == null)
                    return;
                if (this.FlowDocDb.Name == null)
                    return;

                // SdString.BisectAtLast splits the name at its last '.', and the piece returned in
                // ColValue must parse as an integer. If it does not, Int32.Parse throws and the
                // catch block logs the error.
                string ColValue;
                SdString.BisectAtLast(FlowDocDb.Name, '.', out ColValue);
                int RowId = Int32.Parse(ColValue);

                // Adds one to the parsed id to match the stored rowid, as the existing note says:
                // a name ending in ".4" queries rowid '5'. The selected column order is archiving
                // (0), public folder (1), expiry (2).
                DataTable evInfo = Sql.ExecuteRows(Db, "SELECT DefaultArchivingSchedule,  DefaultPublicFolderSchedule, DefaultExpirySchedule from dbo_SiteEntry where rowid = '" + (RowId + 1).ToString() + "'");
                if (evInfo == null)
                    return;
                if(evInfo.Rows.Count <=0)
                    return;

                // Add item to the flow doc
                System.Windows.Documents.Table tbl = EVFlowDocUtils.CreateTable(1);
                // Using "as Style" means a missing resource key leaves Style null rather than
                // throwing.
                tbl.Style = this.FlowDocument.Resources["SdFontStyle"] as Style;

                //Add Default Archiving Section
                System.Windows.Documents.TableRow row = EVFlowDocUtils.EVHeaderRow("Default Archiving Schedule (Site Schedule)");
                row.Style = this.FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
                tbl.RowGroups[0].Rows.Add(row);
                // Column 0 is DefaultArchivingSchedule. DisplaySchedule returns a single row that
                // holds a whole nested table, or an empty row for unknown types.
                tbl.RowGroups[0].Rows.Add(DisplaySchedule(evInfo.Rows[0][0].ToString(), "Site Archiving Schedule"));
                // An empty TableRow acts as vertical spacing between schedule sections.
                tbl.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());

                //Epiry Schedule
                row = EVFlowDocUtils.EVHeaderRow("Expiry Schedule");
                row.Style = this.FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
                tbl.RowGroups[0].Rows.Add(row);
                // Expiry is shown second but read from column 2, because the display order differs
                // from the SELECT order.
                tbl.RowGroups[0].Rows.Add(DisplaySchedule(evInfo.Rows[0][2].ToString(), "Expiry Schedule"));
                tbl.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());

                //Default Public Folder Schedule
                row = EVFlowDocUtils.EVHeaderRow("Default Public Folder Schedule");
                row.Style = this.FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
                tbl.RowGroups[0].Rows.Add(row);
                // Column 1 is DefaultPublicFolderSchedule. No spacer follows the last section.
                tbl.RowGroups[0].Rows.Add(DisplaySchedule(evInfo.Rows[0][1].ToString(), "Public Folder Schedule"));

                //Write to Document
                FlowDocument.Blocks.Add(tbl);

            }
            catch (Exception e)
            {
                // Only the exception message is kept, logged as an error entry tagged with this
                // object's name. The table built so far is not added to the document.
                CmdLogEntry ce = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Err, e.Message);
                ce.Write(Db);
            }
        }

        /// <summary>
        /// Chooses the rendering from the two-character prefix and passes the rest of the string
        /// on. The name argument is not used in the body.
        /// </summary>
        private System.Windows.Documents.TableRow DisplaySchedule(string Schedule, string name)
        {
            // A schedule shorter than two characters makes Substring throw. That exception reaches
            // CreateDoc's catch, so the remaining sections are not shown.
            string ScheduleType = Schedule.Substring(0, 2);
            switch (ScheduleType)
            {
                case "00":
                    return GetScheduleDisabled();
                case "3c":
                    return GetScheduleTable24Hr(Schedule.Substring(2));
                case "0f":
                    return GetScheduleTable15Min(Schedule.Substring(2));
                // "82" and every unlisted prefix produce an empty row, so that section shows only
                // its header.
                case "82":
                    return new System.Windows.Documents.TableRow();
                default:
                    return new System.Windows.Documents.TableRow();
            }
               
        }

        /// <summary>
        /// Builds a single-column, auto-width table holding one red line of text. It is wrapped in
        /// a one-cell row so it can be inserted like the grid tables.
        /// </summary>
        private System.Windows.Documents.TableRow GetScheduleDisabled()
        {
            System.Windows.Documents.Table tbl = new System.Windows.Documents.Table();
            tbl.Style = this.FlowDocument.Resources["SdFontStyle"] as Style;
            tbl.BorderThickness = new Thickness(1);
            tbl.RowGroups.Add(new TableRowGroup());
            //Add a column
            TableColumn col = new TableColumn();
            col.Width = new GridLength(0, GridUnitType.Auto);
            tbl.Columns.Add(col);
           
            //line spacing. Put the other text on a new line and red
            System.Windows.Documents.TableRow emptyRow = new System.Windows.Documents.TableRow();
            TableCell emptyCell= new TableCell();
            Paragraph emptyPara = new Paragraph();
            emptyPara.Inlines.Add(new RunLt("Schedule is disabled"));
            emptyCell.Blocks.Add(emptyPara);
            emptyRow.Cells.Add(emptyCell);
            emptyRow.Foreground = Brushes.Red;
            tbl.RowGroups[0].Rows.Add(emptyRow);
            //Return
            System.Windows.Documents.TableRow retRow = new System.Windows.Documents.TableRow();
            // The caller adds the returned row to its own one-column table, so the nested table
            // sits inside a single cell.
            retRow.Cells.Add(new TableCell(tbl));
            return retRow;
        }
       
        /// <summary>
        /// Builds an hour grid with one label column plus 24 hour columns. Each day uses 6 hex
        /// characters, which AddSchedule expands to 24 cells.
        /// </summary>
        private System.Windows.Documents.TableRow GetScheduleTable24Hr(string schedule)
        {

            string[] headerSec1 = new string[] { "Hour of The Day" , "00", "01", "02", "03", "04", "05", "06", "07","08","09","10","11","12","13","14","15","16","17","18","19","20","21","22","23" };
            // Each weekday takes 6 hex characters (24 bits, one per hour). The seven days
            // therefore need at least 42 characters after the prefix.
            int GrdBy = 6;

            System.Windows.Documents.Table tbl = new System.Windows.Documents.Table();
            tbl.Style = this.FlowDocument.Resources["SdFontStyle"] as Style;
            tbl.BorderThickness = new Thickness(1);
            tbl.RowGroups.Add(new TableRowGroup());

            //Add Header
            AddHeaderRow(headerSec1, true, tbl);

            //Add Scedule
            AddSchedule(schedule, GrdBy, tbl);

            //Return
            System.Windows.Documents.TableRow retRow = new System.Windows.Documents.TableRow();
            retRow.Cells.Add(new TableCell(tbl));
            return retRow;
        }

        /// <summary>
        /// Builds a quarter-hour grid with 97 columns: the label plus 24 hours × 4 quarters. Two
        /// header rows show the hour and the minute mark.
        /// </summary>
        private System.Windows.Documents.TableRow GetScheduleTable15Min(string schedule)
        {

            // Each hour label is followed by three blanks, so the hour sits above its first
            // quarter column. The count, 1 + 24 × 4 = 97, must equal the day-row width.
            string[] headerSec1 = new string[] { "Hour of The Day" , 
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
                                                 "23","","","" };

            string[] headerSec2 = new string[] { "Hour of The Day" , 
                                                 "15","30","45", "60", 
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60",  
                                                 "15","30","45", "60" };

            // Each weekday takes 24 hex characters (96 bits, one per 15 minutes). The seven days
            // therefore need at least 168 characters after the prefix.
            int GrdBy = 24;

            System.Windows.Documents.Table tbl = new System.Windows.Documents.Table();
            tbl.Style = this.FlowDocument.Resources["SdFontStyle"] as Style;
            tbl.BorderThickness = new Thickness(1);
            tbl.RowGroups.Add(new TableRowGroup());

            //Add Header
            AddHeaderRow(headerSec1, true, tbl);
            // Passing false adds only cells, because the 97 columns were already created by the
            // first header call.
            AddHeaderRow(headerSec2, false, tbl);

            //Add Scedule
            AddSchedule(schedule, GrdBy, tbl);

            //Return
            System.Windows.Documents.TableRow retRow = new System.Windows.Documents.TableRow();
            retRow.Cells.Add(new TableCell(tbl));
            return retRow;
        }

        /// <summary>
        /// Appends one bold row with a cell for each name. When newColumns is true, it also adds a
        /// matching column for each name, so it must be called with true exactly once per table.
        /// </summary>
        private void AddHeaderRow(string[] ColNames, bool newColumns, System.Windows.Documents.Table tbl)
        {
            System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
            row.FontWeight = FontWeights.Bold;

            for (int i = 0; i < ColNames.Length; i++)
            {
                if (newColumns)
                {
                    //Add a column
                    TableColumn col = new TableColumn();
                    // The label column is 120 units wide and every time column is 20.
                    if (i == 0) 
                        col.Width = new GridLength(120);
                    else
                        col.Width = new GridLength(20);
                    tbl.Columns.Add(col);

                    //Add value
                    row.Cells.Add(new TableCell(new Paragraph(new Run(ColNames[i]))));
                }
                else
                {
                    //Add value
                    row.Cells.Add(new TableCell(new Paragraph(new Run(ColNames[i]))));
                }
            }
            tbl.RowGroups[0].Rows.Add(row);
        }

        /// <summary>
        /// Adds seven day rows, Sunday first. Each takes GrpBy hex characters in order, expands
        /// them to GrpBy × 4 bits, and adds one colored cell per bit after the day-name cell.
        /// </summary>
        private void AddSchedule(string schedule, int GrpBy , System.Windows.Documents.Table tbl)
        {
            // Len is the number of cells per day: 6 → 24 or 24 → 96. It matches the header's
            // column count minus the label column.
            int Len = GrpBy * 4;
            for(int i = 0; i < 7; i++)
            {
                // Day i starts at character i × GrpBy. For example, in the quarter-hour grid
                // Tuesday (i = 2) reads characters 48 to 71.
                string SubSched = schedule.Substring(i * GrpBy, GrpBy);
                //Since convert 4 bits per hex, need to take care of the last
                //one which won't devide by 4
                string BinaryValue;
                if (GrpBy > 16)
                {
                    // The 24 characters are converted as 16 (64 bits) plus the remaining 8 (Len −
                    // 64 = 32 bits), so no single Hex2Binary call is asked for more than 64 bits.
                    string Hex1 = EVFlowDocUtils.Hex2Binary(SubSched.Substring(0, 16), 64);
                    string Hex2 = EVFlowDocUtils.Hex2Binary(SubSched.Substring(16), Len - 64);
                    BinaryValue = Hex1 + Hex2;
                }
                else
                {
                    BinaryValue = EVFlowDocUtils.Hex2Binary(SubSched, Len);
                }

                
                
                //Create a new Row
                System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
                row = new System.Windows.Documents.TableRow();
                string DayOfWeek = "";
                // The index order fixes the mapping from each chunk of the string to a day name,
                // from Sunday through Saturday.
                switch (i)
                {
                    case 0: DayOfWeek = "Sunday";     break;
                    case 1: DayOfWeek = "Monday";     break;
                    case 2: DayOfWeek = "Tuesday";    break;
                    case 3: DayOfWeek = "Wednesday";  break;
                    case 4: DayOfWeek = "Thursday";   break;
                    case 5: DayOfWeek = "Friday";     break;
                    case 6: DayOfWeek = "Saturday";   break;
                }
                //Add Day of The Week
                row.Cells.Add(new TableCell(new Paragraph(new Run(DayOfWeek))));

                //Now add the cells
                for (int j = 0; j < Len; j++)
                {
                    TableCell cell = new TableCell(new Paragraph(new Run("")));
                    // Indexes BinaryValue up to Len − 1, so it expects at least Len characters
                    // from Hex2Binary. '1' marks a scheduled slot shown in blue, and anything else
                    // is light gray.
                    if (BinaryValue[j] == '1')
                    {
                        cell.Background = Brushes.Blue;
                    }
                    else
                    {
                        cell.Background = Brushes.LightGray;
                    }
                    row.Cells.Add(cell);
                }
                tbl.RowGroups[0].Rows.Add(row);
            }
        }



    }
}
