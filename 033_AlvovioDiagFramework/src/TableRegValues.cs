/*
 * Lists the registry values of one key, or of the key and all its subkeys, as rows of Name, Type
 * and Data. Rows are built on Loaded, and the bold header row is added only when the first value
 * row is about to be appended, so a key with no matching values shows no header. Subclasses insert
 * extra cells through the Before and After hooks, which run in the same order for the header and
 * every row, so cells stay aligned with columns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;

using Alvovio.Help;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Framework
{
    public class TableRegValues : FitTable
    {
        /// <summary>
        /// Set only by the constructors that take a key; when it is null, loading adds no rows.
        /// </summary>
        StRegKey _RegKey;
        bool headers_added;

        public string Key { get; set; }
        public SystemView View { get; set; }

        public List<string> Values { get; set; }
        public bool FromSubkeys { get; set; }

        public TableRegValues() : base()
        {
            this.Values = new List<string>();
            Loaded += new RoutedEventHandler(TableRegValues_LoadedNoRegKey);
        }

        public TableRegValues(StRegKey regKey, List<string> values) : base()
        {
            _RegKey = regKey;
            // A null list becomes empty, which means all values of the key are shown.
            this.Values = values == null ? new List<string>() : values;
            Loaded += new RoutedEventHandler(TableRegValues_LoadedRegKey);
        }

        public TableRegValues(StRegKey regKey, bool from_subkeys, List<string> values)
            : base()
        {
            _RegKey = regKey;
            this.Values = values == null ? new List<string>() : values;
            this.FromSubkeys = from_subkeys;
            Loaded += new RoutedEventHandler(TableRegValues_LoadedRegKey);
        }

        void TableRegValues_LoadedNoRegKey(object sender, RoutedEventArgs e)
        {
            Loaded -= TableRegValues_LoadedNoRegKey;

            using(Db d = App.Current.Sdb.OpenDb())
            {
                AddTable();
            }

            // Thickness is left, top, right, bottom: a left indent of 25 and 20 below here, and 10
            // below when the table is built from a key.
            this.Padding = new Thickness(25, 0, 0, 20);
        }

        void TableRegValues_LoadedRegKey(object sender, RoutedEventArgs e)
        {
            Loaded -= TableRegValues_LoadedRegKey;

            AddTable();

            this.Padding = new Thickness(25, 0, 0, 10);
        }

        private void AddTable()
        {
            // The row group must exist before AddValues, since headers and rows go into
            // RowGroups[0].
            this.RowGroups.Add(new TableRowGroup());
            AddValues();
            ResizeColumns();
        }

        private void AddHeaders()
        {
            System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
            row.FontWeight = System.Windows.FontWeights.Bold;

            AddBeforeHeaders(row);

            // Every header cell gets its own new column, so the column count matches the header
            // cell count, hooks included.
            Columns.Add(CreateColumn());
            row.Cells.Add(new TableCell(new Paragraph(new Run("Name"))));

            Columns.Add(CreateColumn());
            row.Cells.Add(new TableCell(new Paragraph(new Run("Type"))));

            Columns.Add(CreateColumn());
            row.Cells.Add(new TableCell(new Paragraph(new Run("Data"))));

            AddAfterHeaders(row);
            RowGroups[0].Rows.Add(row);

            headers_added = true;
        }

        protected virtual void AddBeforeHeaders(System.Windows.Documents.TableRow row)
        {
        }

        protected virtual void AddAfterHeaders(System.Windows.Documents.TableRow row)
        {
        }

        protected TableColumn CreateColumn()
        {
            TableColumn c = new TableColumn();

            return c;
        }


        void AddValues()
        {
            if(_RegKey != null)
            {
                if (FromSubkeys)
                {
                    // Recursion prefixes names with the subkey path: a value X in subkey A\B is
                    // listed as A\B\X, while values of the starting key have no prefix.
                    AddValuesRecursive(_RegKey, "");
                }
                else
                {
                    AddValues(_RegKey, "");
                }
            }
        }

        void AddValuesRecursive(StRegKey regkey, string relative_path)
        {
            AddValues(regkey, relative_path);

            // Subkeys are always enumerated with TargetIgnoreRedirect, whatever View holds.
            foreach (StRegKey subkey in regkey.GetSubkeys(SystemView.TargetIgnoreRedirect))
            {
                AddValuesRecursive(subkey, relative_path + subkey.Name + "\\");
            }
        }

        void AddValues(StRegKey regkey, string relative_path)
        {
            // With filters, each name is looked up on its own and rows follow the filter order;
            // null results are skipped, and a returned value that is not present shows its type as
            // (not found).
            if (Values.Count > 0)
            {
                foreach (string filter in Values)
                {
                    StRegValue rv = regkey.GetValue(filter);
                    if (rv != null)
                    {
                        AddValue(rv, relative_path);
                    }
                }
            }
            else
            {
                foreach (StRegValue rv in regkey.GetValues())
                {
                    AddValue(rv, relative_path);
                }
            }
        }

        void AddValue(StRegValue value, string relative_path)
        {
            System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();

            AddBeforeValue(row, value);

            string type = value.TypeName;
            if (!value.IsPresent())
            {
                type = "(not found)";
            }

            row.Cells.Add(new TableCell(new Paragraph(new Run(relative_path + value.Name))));
            row.Cells.Add(new TableCell(new Paragraph(new Run(type))));
            row.Cells.Add(new TableCell(new Paragraph(new Run(value.Value))));

            AddAfterValue(row, value);

            // The header is built after this row's cells but appended before the row, so it
            // becomes the group's first row.
            if(!headers_added)
            {
                AddHeaders();
            }

            RowGroups[0].Rows.Add(row);
        }

        protected virtual void AddBeforeValue(System.Windows.Documents.TableRow row, StRegValue value)
        {
        }

        protected virtual void AddAfterValue(System.Windows.Documents.TableRow row, StRegValue value)
        {
        }
    }
}
