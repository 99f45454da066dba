/*
 * Renders a PsDoc table into a WPF flow document. An optional bold 12-point title paragraph comes
 * first, followed by a FitTable. The table's rows are an optional caption header, a column-header
 * row, one row per data row, and a placeholder row when there is no data. Rows are collected in a
 * list first, so the caption can be inserted at the top once the final column count is known.
 * FormatCells then draws borders and header styling over the whole row group before the table
 * joins the document. Cells hold either PsDoc paragraphs, formatted span by span, or any other
 * object, shown through ToString.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using TableRow = System.Windows.Documents.TableRow;
using Table = Alvovio.Diag.Framework.PsDoc.Table;
using FontStyle = Alvovio.Diag.Framework.PsDoc.FontStyle;
using Span = Alvovio.Diag.Framework.PsDoc.Span;
using Paragraph = System.Windows.Documents.Paragraph;

namespace Alvovio.Diag.Ui.Net3
{
    class PsTableFormatter : PsFormatter<Table>
    {
        protected override void DoFormat(FlowDocument doc, Table table, FontStyle parent_style)
        {
            if (!SpanBase.IsNullOrEmpty(table.Title))
            {
                var p = new Paragraph();
                // The title goes into its own paragraph ahead of the table, so it is not one of
                // the table rows.
                var style = FontStyle.Merge(parent_style, new FontStyle { Size = 12, Bold = true });
                foreach (var r in SpanToRuns(table.Title, style))
                {
                    p.Inlines.Add(r);
                }

                doc.Blocks.Add(p);
            }

            var t = new FitTable { CellSpacing = 0 };

            var rows = new List<TableRow>();

            if (table.DataSource != null)
            {
                // Holds column indices, not row indices: each data cell in a listed column is
                // rendered as a RunLt instead of a plain Run.
                var rows_to_translate = new Set<int>();
                var header = new TableRow();
                int column_num = 0;

                foreach (var column in table.DataSource.Columns)
                {
                    t.Columns.Add(new TableColumn());
                    header.Cells.Add(CreateHeaderCell(column, parent_style));

                    if (column.TranslateCellsInColumn == Translate.None || (column.Text ?? "").EndsWith("_LTHD"))
                    {
                        rows_to_translate.Add(column_num);
                    }

                    column_num++;
                }

                // One extra column is added beyond the data columns, so three data columns give a
                // four-column table.
                t.Columns.Add(new TableColumn());
                rows.Add(header);

                foreach (var row in table.DataSource.Rows)
                {
                    var r = new TableRow();
                    var num = 0;
                    foreach (var cell in row)
                    {
                        var translate = rows_to_translate.Contains(num);
                        r.Cells.Add(CreateCell(cell, parent_style, translate: translate));
                        num++;
                    }

                    rows.Add(r);
                }

                // Only the column-header row was added, which means the data source has no rows.
                if (rows.Count == 1)
                {
                    var r = new TableRow();

                    var span = new Span("NoDataFound_LT", Translate.None)
                    {
                        Style = new FontStyle { Italic = true, Bold = false },
                    };


                    // Reached only when the data source has no columns, because the extra column
                    // already makes the count at least one; this raises it to two. The placeholder
                    // cell then spans Columns.Count - 1, for example three columns in a
                    // four-column table.
                    while (t.Columns.Count < 2)
                    {
                        t.Columns.Add(new TableColumn());
                    }

                    //now add one cell. 
                    r.Cells.Add(CreateCell(span, parent_style, t.Columns.Count - 1));
                    rows.Add(r);
                }
            }

            if (!SpanBase.IsNullOrEmpty(table.Header))
            {
                // Inserted at index 0 so the caption sits above the column headers. It spans all
                // but the extra column, or a single column when the table has at most one column.
                rows.Insert(0, CreateRow(CreateHeaderCell(table.Header, parent_style, t.Columns.Count > 1 ? t.Columns.Count - 1 : 1)));
            }

            var rowgroup = new TableRowGroup();
            foreach (var r in rows)
            {
                rowgroup.Rows.Add(r);
            }

            // Runs only after every row is in the group, because header detection depends on row
            // order.
            FormatCells(rowgroup, table);

            t.RowGroups.Add(rowgroup);
            doc.Blocks.Add(t);
        }

        TableCell CreateHeaderCell(SpanBase text, FontStyle parent_style, int columnspan = 1)
        {
            return CreateCell(text, parent_style, columnspan);
        }

        TableCell CreateCell(SpanBase text, FontStyle parent_style, int columnspan = 1)
        {
            var p = new Alvovio.Diag.Framework.Paragraph();
            foreach (var r in SpanToRuns(text, parent_style))
            {
                p.Inlines.Add(r);
            }

            var cell = new TableCell { Padding = new Thickness(2), ColumnSpan = columnspan };
            cell.Blocks.Add(p);
            return cell;
        }

        /// <summary>
        /// Object overload for data cells. PsDoc paragraphs keep each span's formatting, and null
        /// becomes an empty run. Other values are shown through ToString, localized through RunLt
        /// only when translate is set.
        /// </summary>
        TableCell CreateCell(object o, FontStyle parent_style, int columnspan = 1, bool translate = false)
        {
            var paragraph = o as Alvovio.Diag.Framework.PsDoc.Paragraph;
            var p = new Alvovio.Diag.Framework.Paragraph();
            
            if (paragraph != null)
            {
                foreach (var s in paragraph.Spans)
                {
                    Format(p, s, parent_style);
                }
            }
            else
            {
                IEnumerable<Inline> runs;
                if (o == null)
                    runs = FormatRuns(new[] { new Run("") }, parent_style);
                else if (translate)
                    runs = FormatRuns(new[] { new RunLt(o.ToString()) }, parent_style);
                else
                    runs = FormatRuns(new[] { new Run(o.ToString()) }, parent_style);

                foreach (var r in runs)
                {
                    p.Inlines.Add(r);
                }
            }

            var cell = new TableCell { Padding = new Thickness(2), ColumnSpan = columnspan };
            cell.Blocks.Add(p);
            return cell;
        }

        TableRow CreateRow(params TableCell[] cells)
        {
            var r = new TableRow();
            r.Cells.AddRange(cells);
            return r;
        }

        void FormatCells(TableRowGroup rowgroup, Table table)
        {
            // A caption shifts header detection: row starts at -2 so that both the caption and the
            // column-header row count as headers; without a caption only the first row does.
            var header_on = !SpanBase.IsNullOrEmpty(table.Header);

            // Alternate style draws a full grid. Every cell gets right and bottom edges, the first
            // row adds top edges, and the first cell of each row adds a left edge. Header rows are
            // also gray, bold and centered.
            if (table.AlternateStyle)
            {
                bool first_column = true;
                int row = header_on ? -2 : -1;
                foreach (var r in rowgroup.Rows)
                {
                    var first_row = true;
                    foreach (var c in r.Cells)
                    {
                        var bottom = first_column ? 1 : 0;
                        var left = first_row ? 1 : 0;
                        c.BorderBrush = Brushes.Black;
                        // Thickness takes left, top, right, bottom, so the value named bottom here
                        // sets the top edge.
                        c.BorderThickness = new Thickness(left, bottom, 1, 1);

                        //headers if any.
                        if (row < 0)
                        {
                            c.Background = Brushes.LightGray;
                            c.FontWeight = FontWeights.Bold;
                            c.TextAlignment = TextAlignment.Center;
                        }
                        first_row = false;
                    }
                    first_column = false;
                    row++;
                }
            }
            else
            {
                // Plain style draws no outer right edge. Cells after the first in a row get a left
                // divider, and the first row gets a top edge. Header rows get a bottom edge plus
                // bold, italic, centered text.
                bool first_column = true;
                int row = header_on ? -2 : -1;
                TableRow last_row = null;
                foreach (var r in rowgroup.Rows)
                {
                    var first_row = true;
                    foreach (var c in r.Cells)
                    {
                        var bottom = first_column ? 1 : 0;
                        var left = first_row ? 0 : 1;
                        var top = row < 0 ? 1 : 0;
                        c.BorderBrush = Brushes.Black;
                        c.BorderThickness = new Thickness(left, bottom, 0, top);
                        
                        if (row < 0)
                        {
                            c.FontWeight = FontWeights.Bold;
                            c.FontStyle = FontStyles.Italic;
                            c.TextAlignment = TextAlignment.Center;
                        }
                        else
                        {
                            // Ends holding the final non-header row. For example, with a caption
                            // and two data rows, row runs -2, -1, 0, 1 and the row at 1 is kept.
                            last_row = r;
                        }
                        first_row = false;
                    }
                    first_column = false;
                    row++;
                }
                //finally, add bottom to last row
                if (last_row != null)
                {
                    foreach (var c in last_row.Cells)
                    {
                        // Thickness is a struct, so it is copied, changed and assigned back; only
                        // the last data row gets this bottom edge, which closes the table.
                        var t = c.BorderThickness;
                        t.Bottom = 1;
                        c.BorderThickness = t;
                    }
                }

            }
        }
    }
}
