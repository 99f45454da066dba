/*
 * Fills a table from a PsTextTable when it loads: an optional bold header row, then one row per
 * text row with one cell per text. When LocalizeFrom is LocalizeZero, texts go into plain Runs;
 * otherwise they go into RunLt elements that carry the converted localize setting.
 */
using System.Windows.Documents;

namespace Alvovio.Diag.Framework
{
    public class TablePsTextTable : FitTable
    {
        public PsTextTable PsTextTable { get; set; }


        public TablePsTextTable() : base()
        {
            Loaded += new System.Windows.RoutedEventHandler(ElementLoaded);
        }

        public TablePsTextTable(PsTextTable table)
            : base()
        {
            // PsTextTable must be set before the table loads.
            PsTextTable = table;
            Loaded += new System.Windows.RoutedEventHandler(ElementLoaded);
        }

        void ElementLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Define 1 column.
            TableColumn column1 = new TableColumn();
            // A single column is defined; rows may hold more cells than there are columns.
            this.Columns.Add(column1);

            // Add a row group in which the data rows will go
            this.RowGroups.Add(new TableRowGroup());

            // Header
            AddHeaders();

            // Rows
            AddRows();
        }

        void AddHeaders()
        {
            // No header row is added when Headers is null or empty, so the first text row becomes
            // row 0.
            if(this.PsTextTable.Headers == null || this.PsTextTable.Headers.Items.Count == 0)
            {
                return;
            }

            System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
            row.FontWeight = System.Windows.FontWeights.Bold;
            Run run;

            foreach (PsText header in this.PsTextTable.Headers.Items)
            {
                // The localize choice is made per cell but reads the table-wide LocalizeFrom, so
                // all cells of a table are localized the same way.
                if (this.PsTextTable.LocalizeFrom == PsElement.LocalizeType.LocalizeZero)
                {
                    run = new Run(header.Text);
                }
                else
                {
                    run = new RunLt(header.Text) { LocalizeFrom = FlowDoc3.ConvertLocalizeType(this.PsTextTable.LocalizeFrom) };
                }

                row.Cells.Add(new TableCell(new Paragraph(run)));
            }

            this.RowGroups[0].Rows.Add(row);
        }

        private void AddRows()
        {
            System.Windows.Documents.TableRow row;
            Run run;

            foreach (PsTextRow textRow in this.PsTextTable.Rows.Items)
            {
                row = new System.Windows.Documents.TableRow();

                // Each row gets as many cells as its own Columns list, so rows may differ in
                // length.
                foreach(PsText column in textRow.Columns)
                {
                    if(this.PsTextTable.LocalizeFrom == PsElement.LocalizeType.LocalizeZero)
                    {
                        run = new Run(column.Text);
                    }
                    else
                    {
                        run = new RunLt(column.Text) { LocalizeFrom = FlowDoc3.ConvertLocalizeType(this.PsTextTable.LocalizeFrom) };
                    }

                    row.Cells.Add(new TableCell(new Paragraph(run)));
                }

                this.RowGroups[0].Rows.Add(row);
            }
        }
    }
}
