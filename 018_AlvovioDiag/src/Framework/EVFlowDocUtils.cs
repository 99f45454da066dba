/*
 * Static helpers that the EV documents use to build flow-document tables. They make auto-width
 * tables with one row group, heading rows with a thin rule, and single-cell rows that hold a
 * key-value element or a SQL-driven table. They also convert a hex string to binary text. Callers
 * add their rows to RowGroups[0], which CreateTable always creates.
 */
using System;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using Alvovio.Diag.Framework;

using Sd = Alvovio.Diag;

using System.Data;
using System.Windows.Shapes;

namespace Alvovio.Diag.Framework
{
    public class EVFlowDocUtils
    {
        //create table of certain size
        public static System.Windows.Documents.Table CreateTable(int col)
        {
            // A col of 0 gives a table with no columns, but the row group is still added.
            System.Windows.Documents.Table policyTable = new System.Windows.Documents.Table();
            {
                for (int i = 0; i < col; ++i)
                {
                    TableColumn column = new TableColumn();
                    column.Width = new GridLength(0, GridUnitType.Auto);
                    policyTable.Columns.Add(column);
                }

                policyTable.RowGroups.Add(new TableRowGroup());
            }

            return policyTable;
        }


        //create a table row of header type with background color
        public static System.Windows.Documents.TableRow EVHeaderRow(string text)
        {
            // An orange background is added to a sub-heading row, so headings and sub-headings
            // share the same text and rule layout.
            System.Windows.Documents.TableRow headerrow = EVSubHeaderRow(text);
            headerrow.Background = Brushes.Orange;

            return headerrow;
        }

        public static System.Windows.Documents.TableRow EVSubHeaderRow(string text)
        {
            System.Windows.Documents.TableRow headerrow = new System.Windows.Documents.TableRow();
            TableCell cell = new TableCell();
            // The text is passed through RunLt, so callers pass localization keys or already
            // formatted strings.
            cell.Blocks.Add(HeaderText(text));
            headerrow.Cells.Add(cell);

            // A horizontal line from X 0 to 1 with Stretch.Fill is scaled to the cell width, which
            // draws a rule under the heading text.
            BlockUIContainer each = new BlockUIContainer();
            Line line = new Line();
            line.X1 = 0;
            line.X2 = 1;
            line.Y1 = 0;
            line.Y2 = 0;
            line.Stroke = Brushes.Black;
            line.StrokeThickness = 0.5;
            line.Stretch = Stretch.Fill;
            each.Child = line;

            cell.Blocks.Add(each);

            return headerrow;
        }

        public static Paragraph HeaderText(string text)
        {
            Paragraph para = new Paragraph();
            para.Inlines.Add(new RunLt(text));
            
            return para;
        }

        public static System.Windows.Documents.TableRow EVDataRow(int index, string text)
        {
            // The key is the prefix followed by the index, for example "SPPolicyGen" and 3 give
            // "SPPolicyGen3".
            string key = text + index.ToString();
            // The row holds one cell that wraps a TableKeyValue for product "EV" and this key.
            TableKeyValue tableKeyVal = new TableKeyValue("EV", key, false, true);
            TableCell cell = new TableCell(tableKeyVal);
            System.Windows.Documents.TableRow DataRow = new System.Windows.Documents.TableRow();
            DataRow.Cells.Add(cell);

            return DataRow;
        }

        public static System.Windows.Documents.TableRow EVSqlTableRow(string SqlStr, int ColCount)
        {
            TableSql tablesql = new TableSql();
            // Only the SQL text and header display are set here. The query is not run by this
            // method.
            tablesql.SqlStr = SqlStr;
            tablesql.DisplayHeaders = true;
            TableCell cell = new TableCell(tablesql);
            System.Windows.Documents.TableRow datarow = new System.Windows.Documents.TableRow();
            datarow.Cells.Add(cell);

            return datarow;
        }

        // used by adv options
        internal static string Hex2Binary(string hexvalue, int MaxCount)
        {
            // Convert.ToInt64 with base 16 parses the hex and throws on invalid text or values
            // over 64 bits. The result is then written in base 2.
            string Binary = "";
            Binary = Convert.ToString(Convert.ToInt64(hexvalue, 16), 2);
            // For example, "1A" with MaxCount 8 gives "11010", then "00011010". A MaxCount of -1
            // skips padding, and longer results are never cut.
            if (MaxCount != -1)
            {
                if (Binary.Length < MaxCount)
                    Binary = Binary.PadLeft(MaxCount, '0');
            }

            return Binary;
        }   
    }
}
