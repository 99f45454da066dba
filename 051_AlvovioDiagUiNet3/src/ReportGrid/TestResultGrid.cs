/*
 * Flattens a result grid into a row list that WPF can bind, and builds tab-separated text of the
 * same grid for copying. A row with a cell that holds a non-empty nested grid becomes two rows: a
 * header row and a content row. The content row's IsVisible follows the header's IsExpanded and
 * holds its own recursively built grid. Text output walks the same rows, and each nested level is
 * indented one tab deeper.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using System.Windows.Interop;

namespace Alvovio.Diag.Ui.Net3.ReportGrid {
    /// <summary>
    /// This one can convert ShGrid to a WPF grid
    /// </summary>
    public class TestResultGrid : ICopyableReportTest {
        public TestResultGrid(TestResults testresult) {
            // This fills testresult.Grid before it is read.
            testresult.FillGridWithResults();
            Init(testresult.Grid);
        }

        internal TestResultGrid(ShGrid grid) {
            Init(grid);
        }

        private void Init(ShGrid grid) {
            // With a null grid, Rows stays null and Columns stays 0; GetTestText allows for both.
            if (grid != null) {
                if (grid.ShowHeaders) {
                    Headers = grid.Headers;
                    // For example, three headers give 5 columns. When ShowHeaders is false,
                    // Headers stays null and no header line is written.
                    Columns = Headers == null ? 2 : Headers.Count + 2;
                }
                Rows = new List<TestResultGridRow>();
                foreach (Row row in grid.Rows) {
                    AddTest(row);
                }
            }
        }

        public int Columns { get; set; }
        public List<Header> Headers { get; private set; }
        public List<TestResultGridRow> Rows { get; private set; }

        private void AddTest(Row row) {
            if (row != null && row.Cells != null) {
                // Columns ends up as the largest header or cell count plus 2. For example, 3
                // headers give 5, and a later row of 4 cells raises it to 6.
                Columns = Math.Max(Columns, row.Cells.Count + 2);
                ShGrid subgrid = null;
                // Only the first cell with a nested grid is used; nested grids in later cells of
                // that row are ignored.
                foreach (Cell cell in row.Cells) {
                    var shCell = cell as ShGridCell;
                    if (shCell != null && shCell.ShGrid != null) {
                        subgrid = shCell.ShGrid;
                        break;
                    }
                }
                // A nested grid without content falls back to a plain row.
                if (subgrid != null && subgrid.HasContent) {
                    var headerRow = new TestResultExpanderHeaderRow(row);
                    Rows.Add(headerRow);
                    Rows.Add(new TestResultExpanderContentRow(subgrid, headerRow));
                } else {
                    Rows.Add(new TestResultGridRow(row));
                }
            }
        }

        /// <summary>
        /// Header text is translated with sdb, while cell text gets both languages. The header line
        /// has one extra tab before each header. For example, indent 1 with headers A and B gives
        /// "\t\tA\tB".
        /// </summary>
        public string GetTestText(int indent, DbLang local, DbLang sdb) {
            StringBuilder builder = new StringBuilder();
            string indentText = new String('\t',indent);
            if (Headers != null) {
                builder.Append(indentText);
                foreach (var header in Headers) {
                    builder.Append('\t');
                    builder.Append(header.Text.Translate(sdb));
                }
                builder.AppendLine();
            }
            if (Rows != null) {
                foreach (var row in Rows) {
                    builder.Append(row.GetRowText(indent, local, sdb));
                }
            }
            return builder.ToString();
        }
    }

    public class TestResultGridRow : System.Windows.DependencyObject {
        public TestResultGridRow(Row row) {
            Cells = row.Cells;
        }
        public List<Cell> Cells { get; set; }

        /// <summary>
        /// This is for the content row, which carries a nested grid instead of Cells.
        /// </summary>
        protected TestResultGridRow() {
        }

        /// <summary>
        /// Cells whose text is null are skipped without a separator. For example, cells "a", null,
        /// "c" give "a\tc", so later values shift one column left.
        /// </summary>
        internal virtual string GetRowText(int indent, DbLang local, DbLang sdb) {
            StringBuilder builder = new StringBuilder();
            var ltStringEx = new LtStringEx();
            if (Cells != null) {
                builder.Append(new String('\t', indent));
                bool first = true;
                foreach (var cell in Cells) {
                    string text = cell.GetCellText(local, sdb, ltStringEx);
                    if (text != null ) {
                        if(!first) {
                            builder.Append('\t');
                        }
                        builder.Append(text);
                        first = false;
                    }
                }
                builder.AppendLine();
            }
            return builder.ToString();
        }
    }

    public class TestResultExpanderHeaderRow : TestResultGridRow {
        public TestResultExpanderHeaderRow(Row row)
            : base(row) {
        }
        public bool IsExpanded {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }
        /// <summary>
        /// As a dependency property, IsExpanded raises change notifications that the content row's
        /// binding picks up.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TestResultExpanderHeaderRow));
    }

    public class TestResultExpanderContentRow : TestResultGridRow {
        public TestResultExpanderContentRow(ShGrid content, TestResultExpanderHeaderRow header) {
            // IsVisible tracks the header's IsExpanded. Both default to false, so nested content
            // starts hidden until its header is expanded.
            BindingOperations.SetBinding(this, IsVisibleProperty, new System.Windows.Data.Binding("IsExpanded") { Source = header });
            Grid = new TestResultGrid(content);
        }
        public TestResultGrid Grid { get; set; }

        public bool IsVisible {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(TestResultExpanderContentRow));

        /// <summary>
        /// Nested grid text goes one tab deeper than the row itself; without a grid the row adds
        /// nothing.
        /// </summary>
        internal override string GetRowText(int indent, DbLang local, DbLang sdb) {
            if (Grid != null) {
                return Grid.GetTestText(indent + 1, local, sdb);
            }
            return "";
        }
    }
}
