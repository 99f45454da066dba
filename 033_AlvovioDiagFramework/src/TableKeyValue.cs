/*
 * Tables that size their columns to their text. FitTable measures each column except the last from
 * the width of its cells' text, then raises the minimum page width of any enclosing FlowDocument
 * to fit; subclasses fill rows on load and call ResizeColumns again. TableDataTable copies a
 * DataTable after translating it, with an optional bold header row of column names. TableKeyValue
 * shows key and value pairs from a product lookup, optionally sorted by key, with the value cell
 * colored by status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;

using Alvovio.Help;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class FitTable : System.Windows.Documents.Table
    {
        public FitTable() : base()
        {
            this.Loaded += new RoutedEventHandler(FitTable_Loaded);
        }

        /// <summary>
        /// Runs on every Loaded, including the first one, before subclasses have added any rows.
        /// </summary>
        void FitTable_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeColumns();
        }

        public void ResizeColumns()
        {
            // Used to compute the size of the FlowDocument
            double tableWidth = 0;

            // The last column is never measured or counted in tableWidth; with three columns only
            // indexes 0 and 1 are sized.
            for(int columnIndex = 0; (columnIndex+1) < Columns.Count; columnIndex++)
            {
                TableColumn column = Columns[columnIndex];

                double columnWidth = 0;

                foreach(TableRowGroup trg in RowGroups)
                {
                    foreach(System.Windows.Documents.TableRow row in trg.Rows)
                    {
                        // counter is the logical column where the current cell starts, advanced by
                        // each cell's ColumnSpan so that spanning cells shift later cells right.
                        int counter = 0;
                        foreach(TableCell cell in row.Cells)
                        {
                            double cellMax = 0;

                            if(counter == columnIndex)
                            {
                                // A cell that starts at this column but spans several columns is
                                // ignored for sizing.
                                if(cell.ColumnSpan != 1)
                                {
                                    break;
                                }

                                // Only the first block is measured, and only if it is a Paragraph.
                                Paragraph p = cell.Blocks.FirstBlock as Paragraph;
                                if(p == null)
                                {
                                    break;
                                }

                                foreach (Inline i in p.Inlines)
                                {
                                    Run r = i as Run;

                                    if ( (r != null) && !String.IsNullOrEmpty(r.Text) )
                                    {
                                        FormattedText ft = new FormattedText(
                                            r.Text,
                                            System.Globalization.CultureInfo.CurrentCulture,
                                            System.Windows.FlowDirection.LeftToRight,
                                            new Typeface(r.FontFamily, r.FontStyle, r.FontWeight, r.FontStretch),
                                            r.FontSize,
                                            Brushes.Black
                                            );

                                        // Each non-empty Run adds its rendered width plus 5; runs
                                        // of 40 and 30 units give a cell width of 80.
                                        cellMax += (ft.Width + 5);
                                    }

                                }

                                columnWidth = Math.Max(columnWidth, cellMax);
                                break;
                            }
                            else if (counter > columnIndex)
                            {
                                // No cell in this row starts exactly at this column, because a
                                // spanning cell covers it.
                                break;
                            }
                            else
                            {
                                counter += cell.ColumnSpan;
                            }
                        }
                    }
                }

                // Auto columns and columns with measured text get the widest cell plus 5, so a
                // widest cell of 80 gives a width of 85 and an empty Auto column gets 5. A
                // fixed-width column with no measured text keeps its width and counts as 50.
                if(column.Width.IsAuto || columnWidth > 0)
                {
                    column.Width = new GridLength(columnWidth + 5);
                    tableWidth += columnWidth + 5;
                }
                else
                {
                    tableWidth += 50;
                }

            }

            // Walk up the parent chain and widen every FlowDocument found on the way.

            FrameworkContentElement element = Parent as FrameworkContentElement;

            // Each FlowDocument on the parent chain gets a minimum page width of at least
            // tableWidth plus 50, never smaller than before; a tableWidth of 170 gives 220.
            while(element != null)
            {
                if(element.Parent is FlowDocument)
                {
                    FlowDocument d = element.Parent as FlowDocument;
                    d.MinPageWidth = Math.Max(d.MinPageWidth, tableWidth+50);
                }

                element = element.Parent as FrameworkContentElement;
            }
        }
    }

    public class TableDataTable : FitTable
    {
        public bool DisplayHeaders { get; set; }

        /// <summary>
        /// Supplied by subclasses before load; its rows become table rows in column order.
        /// </summary>
        protected DataTable DataTable { get; set; }

        public TableDataTable() : base()
        {
            DisplayHeaders = false;
            this.Loaded += new RoutedEventHandler(TableDataTable_Loaded);
        }

        void TableDataTable_Loaded(object sender, RoutedEventArgs e)
        {
            // Define 1 column.
            TableColumn column1 = new TableColumn();
            this.Columns.Add(column1);

            // Add a row group in which the data rows will go
            this.RowGroups.Add(new TableRowGroup());

            using (DbLang d = App.Current.Sdb.OpenDbLang())
            {
                // Any exception stops the fill without a message; rows already added stay.
                try
                {
                    // Translation is applied to the DataTable itself before headers and rows are
                    // read from it.
                    d.SetLangText(DataTable, DbLang.TableIsoType.OneColumOnly);

                    AddHeaders();

                    foreach (DataRow row in DataTable.Rows)
                    {
                        System.Windows.Documents.TableRow r = new System.Windows.Documents.TableRow();
                        foreach(object o in row.ItemArray)
                        {
                            r.Cells.Add(new TableCell(new Paragraph(new Run(o.ToString()))));
                        }

                        this.RowGroups[0].Rows.Add(r);
                    }
                }
                catch(Exception)
                {
                }
            }

            ResizeColumns();
        }

        void AddHeaders()
        {
            // Without DisplayHeaders no header row is added, and the first data row is row 0.
            if(DisplayHeaders)
            {
                System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
                row.FontWeight = FontWeights.Bold;

                foreach(DataColumn dc in DataTable.Columns)
                {
                    row.Cells.Add(new TableCell(new Paragraph(new Run(dc.ColumnName))));
                }

                this.RowGroups[0].Rows.Add(row);
            }
        }
    }

    public class TableKeyValue : Fd3Table
    {
        public string Product { get; set; }
        public string LookupName { get; set; }
        public bool ShowStatusWithColor { get; set; }
        public bool SortOnKey { get; set; }

        public TableKeyValue() : base()
        {
        }

        /// <summary>
        /// Status turns on value-cell coloring, and SortonKey sorts rows by key.
        /// </summary>
        public TableKeyValue(string product, string lookupname, bool Status = false, bool SortonKey = false) : base()
        {
            Product = product;
            LookupName = lookupname;
            ShowStatusWithColor = Status;
            SortOnKey = SortonKey;
        }
        protected override void TableLoaded()
        {
            TableColumn column0 = new TableColumn();
            // The key column is Auto so ResizeColumns sizes it; the value column is last and is
            // never measured.
            column0.Width = new GridLength(0, GridUnitType.Auto);
            Columns.Add(column0);
            Columns.Add(new TableColumn());
            RowGroups.Add(new TableRowGroup());
            using (DbLang d = App.Current.Sdb.OpenDbLang())
            {
                try
                {
                    // The lookup result is copied into a List so it can be sorted in place.
                    System.Collections.Generic.List<Alvovio.Diag.Tables.SdKeyValue> listKeyValue = new System.Collections.Generic.List<Alvovio.Diag.Tables.SdKeyValue>(SdKeyValue.LookupList(d, Product, LookupName));
                    if (SortOnKey)
                    {
                        // Sorts ascending by each key's CompareTo; without SortOnKey the lookup
                        // order is kept.
                        listKeyValue.Sort((p1, p2) => p1.Key.CompareTo(p2.Key));
                    }
                    foreach (SdKeyValue kvp in listKeyValue)
                    {
                        System.Windows.Documents.TableRow r = new System.Windows.Documents.TableRow();
                        // Key and value are both shown through DbLang.Text.
                        r.Cells.Add(new TableCell(new Paragraph(new Run(d.Text(kvp.Key)))));
                        TableCell c = new TableCell(new Paragraph(new Run(d.Text(kvp.Value))));
                        if (ShowStatusWithColor)
                        {
                            // Only the value cell is colored: failure red, warning yellow, success
                            // blue; any other status leaves the default background.
                            switch (kvp.Status)
                            {
                                case SdKeyValueTbl.Status.failure:
                                    c.Background = Brushes.Red;
                                    break;
                                case SdKeyValueTbl.Status.warning:
                                    c.Background = Brushes.Yellow;
                                    break;
                                case SdKeyValueTbl.Status.success:
                                    c.Background = Brushes.Blue;
                                    break;
                                default:
                                    break;
                            }
                        }
                        r.Cells.Add(c);
                        this.RowGroups[0].Rows.Add(r);
                    }
                }
                catch (System.NullReferenceException)
                {
                }
                catch(Exception e)
                {
                   Alvovio.Diag.Framework.SdMessageBox.Show("TableVarClass exception: " + e.ToString());
                }

            }

            // Sizing runs after the database handle is closed, and also after a caught exception.
            ResizeColumns();
        }
    }
}
