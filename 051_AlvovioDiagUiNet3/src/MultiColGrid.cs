/*
 * Builds a WPF grid that shows one multi-column test result: a header row with a status column and
 * one column per test header, then one row per test row, grouped by status. Header and value cells
 * are text blocks bound to the Text property of their LtString. The status header is set directly
 * and translated again whenever the UI language changes. The constructor does all the work, so
 * creating an instance over an empty grid is all a caller needs to do.
 */
using System.Windows.Controls;
using System.Windows;
using Alvovio.Diag.Framework;
using System.Windows.Data;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System.Collections.Generic;


namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class MultiColGrid : NotifyPropertyChanged
    {
        /// <summary>
        /// Sets the order in which the status groups are emitted; a test row whose status is not in
        /// this list gets no grid row.
        /// </summary>
        private List<SdRptTbl.StatusType> _DisplayStatus;

        Grid _Grid;
        RptTestMultipleCol _RptTest;
        LtString Col0Status;
        TextBlock Col0TextBlock;
        
        internal MultiColGrid(Grid grid, Style textWithReportStyle, RptTestMultipleCol test)
        {
            
            this._DisplayStatus = new List<SdRptTbl.StatusType>()
            {
                SdRptTbl.StatusType.Pass,
                SdRptTbl.StatusType.Info,
                SdRptTbl.StatusType.Fail
                ,SdRptTbl.StatusType.Critical, SdRptTbl.StatusType.Warning
            };
           
            UiProperties.Current.IsoChanged += Current_IsoChanged; 

            _Grid = grid;
            // Grids for titled tests are indented 25 units on the left; untitled ones sit flush.
            _Grid.Margin = LtString.IsNullOrEmpty(test.Title) ? new Thickness(0) : new Thickness(25, 0, 0, 0);
            _RptTest = test;
            CreateHeader();
            // Row 0 is the header. CreateValues increments the index before adding each row, so
            // the first data row is 1, and the returned index carries over from one status group
            // to the next.
            int rowIndex = 0;
            foreach (SdRptTbl.StatusType st in _DisplayStatus)
            {
                rowIndex = CreateValues(textWithReportStyle, rowIndex, st);
            }
            // Translates the status header for the first time, so it must run after CreateHeader
            // has created Col0Status and Col0TextBlock. The handler ignores its argument and reads
            // App.Current.Iso, so an empty string is enough.
            Current_IsoChanged(string.Empty);
        }
              
        void Current_IsoChanged(string iso)
        {
            using (DbLang dbl = App.Current.OpenDbLang(TranslationContext.Product))
            {
                Col0Status.SetTranslation(App.Current.Iso, dbl);
                Col0TextBlock.Text = Col0Status.Text;
            }
        }

        private void CreateHeader()
        {
            _Grid.RowDefinitions.Add(new RowDefinition());
            AddGridStatusCol();
            
            int colIndex = 1;
            foreach (TestColHeader header in _RptTest.Headers)
            {
                AddGridCol(header, colIndex);

                // The post-increment keeps each header in the column that AddGridCol has just
                // added: headers A and B go to columns 1 and 2, because column 0 is the status
                // column.
                AddTextBinding(null, header.Title, "Text", colIndex++, 0);
            }
        }

        private void AddGridStatusCol()
        {
            var col = new ColumnDefinition();
            col.Width = (GridLength)new GridLengthConverter().ConvertFromString("Auto");
            _Grid.ColumnDefinitions.Add(col);
            Col0TextBlock = new TextBlock();
            Col0TextBlock.Margin = new Thickness(10, 0, 10, 0);
            Col0Status = "Status_LT";
            Col0TextBlock.SetRowCol(0, 0);
            _Grid.Children.Add(Col0TextBlock);


        }

        private void AddGridCol(TestColHeader header, int colIndex)
        {
            var col = new ColumnDefinition();
            // Columns with the same index share a size group, so grids under a shared-size scope
            // line up column by column.
            col.SharedSizeGroup = "GridCol" + colIndex.ToString();
            col.Width = (GridLength)new GridLengthConverter().ConvertFromString("Auto");
            _Grid.ColumnDefinitions.Add(col);
        }

        private int CreateValues(Style textWithReportStyle, int rowIndex, SdRptTbl.StatusType status)
        {
            foreach (TestRow row in _RptTest.Rows.FindAll(p => p.Status == status))
            {
                rowIndex++;
                _Grid.RowDefinitions.Add(new RowDefinition());
                int colIndex = 0;

                // Column 0 of each data row holds a 16-pixel status icon, and the row's values
                // then fill columns 1, 2 and so on, in order.
                AddIcon(row.Status, colIndex++, rowIndex);

                foreach (LtString str in row.Values)
                {
                    AddTextBinding(textWithReportStyle, str, "Text", colIndex++, rowIndex);
                }
            }
            return rowIndex;
        }

        private void AddIcon(SdRptTbl.StatusType status, int col, int row)
        {
            var si = new StatusIcon()
            {
                Size = 16,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Status = status
            };
            si.SetRowCol(row, col);
            _Grid.Children.Add(si);
        }

        private void AddTextBinding(Style style, object bindSource, string bindName, int col, int row)
        {
            TextBlock tb = new TextBlock();
            tb.Margin = new Thickness(10, 0, 10, 0);

            if (style != null)
                tb.Style = style;

            tb.SetBinding(TextBlock.TextProperty, CreateBinding(bindSource, bindName));
            tb.SetRowCol(row, col);
            _Grid.Children.Add(tb);
        }

        private Binding CreateBinding(object bindSource, string bindName)
        {
            Binding b = new Binding(bindName);
            // With no source, the binding resolves against the text block's DataContext instead.
            if (bindSource != null)
            {
                b.Source = bindSource;
            }
            b.Mode = BindingMode.Default;
            return b;
        }
    }
}
