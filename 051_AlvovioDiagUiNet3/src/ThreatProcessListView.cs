/*
 * A WPF list control builds its grid columns once, on its first Loaded event, in either a process
 * or a module layout chosen by DisplayMode. It keeps a multi-column sort order that header clicks
 * update, and hands its Compare method to a caller-supplied SortClicked callback, which does the
 * reordering. It can also export its rows as tab-delimited text. The other types support menus and
 * bindings: a language-code lookup, an abstract menu base that localizes headers recursively, a
 * menu item whose enabled and checked flags can be saved and restored through WindowMenuItemState,
 * and value converters for visibility, width, status icons and status colors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Rows get a stretched content alignment and a background bound to each item's Status.
	/// Columns, sorting and the click handlers are set up lazily in the Loaded handler.
	/// </summary>
	[Alvovio.Diag.Framework.Language.Localize]
    class ThreatProcessListView : ListView
    {
        /// <summary>
        /// Stays null until the first Loaded event, so GetTabDelimitedText needs the control to
        /// have loaded first.
        /// </summary>
        GridView _GridView;
        /// <summary>
        /// Column header IDs, most recently promoted first: index 0 is the primary sort key and
        /// later entries only break ties.
        /// </summary>
        List<string> _SortOrder = new List<string>();
        /// <summary>
        /// Sort direction per header ID. Entries are added but never removed, so columns that were
        /// sorted earlier keep their direction.
        /// </summary>
        Dictionary<string, GridViewColumnLT.SortOrder> _SortDirection = new Dictionary<string,GridViewColumnLT.SortOrder>();
        /// <summary>
        /// Read when columns are built on the first Loaded event, so it must be set before then;
        /// GetTabDelimitedText reads the current value.
        /// </summary>
        public Mode DisplayMode { get; set; }

        public enum Mode
        {
            Process,
            Module,
        }

        public ThreatProcessListView()
        {
            this.SelectionMode = System.Windows.Controls.SelectionMode.Single;
            this.ItemContainerStyle = new Style(typeof(ListViewItem));
            ItemContainerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            ItemContainerStyle.Setters.Add(new Setter(Control.BackgroundProperty, new Binding("Status") { Converter = new SMRUiScanBackgroundConverter() }));

            // Column construction waits for Loaded because DisplayMode is normally assigned after
            // the constructor has run.
            this.Loaded += new RoutedEventHandler(ThreatProcessListView_Loaded);
        }

        void ThreatProcessListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-added to the visual tree; without this
            // guard the columns and the header click handler would be added a second time.
            if (!loaded)
            {
                 _GridView = new GridView();
                 _GridView.AllowsColumnReorder = false;
                // Process layout: ID, Name, Reputation, Product, Company, Path. Module layout:
                // Name, Score, Reputation, Product, Company, Path. GetTabDelimitedText writes its
                // row fields in the same orders.
                if (DisplayMode == Mode.Process)
                {
                       _GridView.Columns.Add
                       (
                         new GridViewColumnLT()
                         {
                             HeaderLTID = "ProcessID_LT",
                             DisplayMemberBinding = new Binding("ProcessId")
                         });
                }

                // The name column's cell is a template, not a plain binding, so it can act as a
                // clickable link and, in process mode, show the ProcessBit suffix.
                GridViewColumnLT nameColumn = new GridViewColumnLT()
                {
                    HeaderLTID = DisplayMode == Mode.Process ? "ProcessName_LT" : "ModuleName_LT",
                    Sort = GridViewColumnLT.SortOrder.Ascending,
                    CellTemplate = new DataTemplate() { VisualTree = CreateNameColumnFactory() }
                };
                _GridView.Columns.Add(nameColumn);

				if (DisplayMode == Mode.Module)
				{
                    _GridView.Columns.Add(new GridViewColumnLT()
                    {
                        HeaderLTID = "Score_LT",
                        DisplayMemberBinding = new Binding("Score")
                    });
                }

                _GridView.Columns.Add(new GridViewColumnLT()
                {
                    HeaderLTID = "Reputation_LT",
                    DisplayMemberBinding = new Binding("Reputation")
				});

                _GridView.Columns.Add(new GridViewColumnLT()
                {
                    HeaderLTID = "Product_LT",
                    DisplayMemberBinding = new Binding("ProductName")
				});

                _GridView.Columns.Add(new GridViewColumnLT()
                {
                    HeaderLTID = "Company_LT",
                    DisplayMemberBinding = new Binding("CompanyName")
				});

                _GridView.Columns.Add(new GridViewColumnLT()
                {
                    HeaderLTID = "Path_LT",
                    DisplayMemberBinding = new Binding("NativePath")
                });

                // Column headers raise the bubbling Click event, which is caught here on the list
                // itself; ListView_ColumnClick ignores clicks that did not come from a header.
                this.AddHandler(Button.ClickEvent, new RoutedEventHandler(ListView_ColumnClick));

                // Seeds the sort with the name column ascending. If SortClicked is still null at
                // this point, only the sort state is recorded and no items are reordered.
                SortBy(nameColumn);
                this.View = _GridView;
                loaded = true;
            }

        }

        /// <summary>
        /// Tag is bound to the whole row item (a Binding with no path), so _Item_Click can pass the
        /// data object rather than the TextBlock. In module mode only the name TextBlock is
        /// returned; in process mode it sits in a horizontal StackPanel followed by a "*" and the
        /// ProcessBit text.
        /// </summary>
        private FrameworkElementFactory CreateNameColumnFactory()
        {   
            FrameworkElementFactory lblText = new FrameworkElementFactory(typeof(TextBlock));
            lblText.SetResourceReference(TextBlock.StyleProperty, "LinkStyle");
            lblText.SetBinding(TextBlock.TagProperty, new Binding());
            
            lblText.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            // The preview press event is used, so ItemClick fires when the button goes down,
            // before the ListView's own handling of the press.
            lblText.AddHandler(TextBlock.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(_Item_Click));
            if (DisplayMode == Mode.Module)
            {
                return lblText;
            }
            else
            {
                FrameworkElementFactory imgProcessArch = new FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
                imgProcessArch.SetValue(TextBlock.MarginProperty, new Thickness(5, 0, 0, 0));

                imgProcessArch.SetValue(TextBlock.TextProperty, "*");
                

                FrameworkElementFactory lblProcessArch = new FrameworkElementFactory(typeof(TextBlock));
                
                lblProcessArch.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("ProcessBit") });
                FrameworkElementFactory spProcessName = new FrameworkElementFactory(typeof(StackPanel));
                
                spProcessName.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
                spProcessName.AppendChild(lblText);
                spProcessName.AppendChild(imgProcessArch);
                spProcessName.AppendChild(lblProcessArch);
                return spProcessName;
            }
        }

        bool loaded;

        public event MouseButtonEventHandler ItemClick;
        /// <summary>
        /// Called with this control's Compare whenever the sort changes; the caller must reorder
        /// the items itself, because the control does not sort its own collection.
        /// </summary>
        public Action<Comparison<ThreatProcessItem>> SortClicked { get; set; }

        /// <summary>
        /// The sender is the templated TextBlock, whose Tag holds the row item; that item is passed
        /// to ItemClick subscribers as their sender.
        /// </summary>
        void _Item_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement && ItemClick != null)
            {
                ItemClick(((FrameworkElement)sender).Tag, e);
            }
        }
        /// <summary>
        /// Clears the Sort indicator on every column before SortBy sets it on the clicked one, so
        /// only one header shows a direction. A click on a header with no column, such as the
        /// filler header past the last column, clears every indicator and leaves the order
        /// unchanged.
        /// </summary>
        void ListView_ColumnClick(object sender, RoutedEventArgs e)
        {
            ListView listbox = sender as ListView;
            if (listbox != null && listbox.View is GridView && e.OriginalSource is GridViewColumnHeader)
            {
                GridViewColumnLT columnHeader = ((GridViewColumnHeader)e.OriginalSource).Column as GridViewColumnLT;
                foreach (GridViewColumn column in ((GridView)listbox.View).Columns)
                {
                    if (column is GridViewColumnLT)
                    {
                        ((GridViewColumnLT)column).Sort = GridViewColumnLT.SortOrder.None;
                    }
                }
                if (columnHeader != null)
                {
                    SortBy(columnHeader);
                }
            }
        }

        /// <summary>
        /// A new column becomes the primary key, ascending. Clicking the current primary key flips
        /// directions. Clicking an older key moves it back to the front, ascending. Example: the
        /// order is [Name]; clicking Path gives [Path, Name] with Path ascending; clicking Path
        /// again flips both Path and Name; then clicking Name gives [Name, Path] with Name
        /// ascending.
        /// </summary>
        internal void SortBy(GridViewColumnLT column)
        {
            string header = column.HeaderLTID;
            int index = _SortOrder.IndexOf(header);
            if (index < 0) //Not in the list
            {
                _SortDirection[header] = GridViewColumnLT.SortOrder.Ascending;
                _SortOrder.Insert(0, header);
            }
            else if (index == 0) //First column needs sorting toggle
            {
                // Every stored direction is flipped, not just this column's. The keys are copied
                // first because assigning through the indexer while enumerating Keys would throw
                // InvalidOperationException.
                foreach (string key in new List<string>(_SortDirection.Keys))
                {
                    GridViewColumnLT.SortOrder o = _SortDirection[key];
                    if (o == GridViewColumnLT.SortOrder.Ascending)
                    {
                        _SortDirection[key] = GridViewColumnLT.SortOrder.Descending;
                    }
                    else
                    {
                        _SortDirection[key] = GridViewColumnLT.SortOrder.Ascending;
                    }
                }
            }
            else //secondary column - move to top of sorted list
            {
                _SortOrder.RemoveAt(index);
                _SortOrder.Insert(0, header);
                _SortDirection[header] = GridViewColumnLT.SortOrder.Ascending;
            }
            // Only this column's indicator is updated; the other columns were reset by
            // ListView_ColumnClick, or were never set during the first sort.
            column.Sort = _SortDirection[header];
            SortDisplayItems();
        }

        private void SortDisplayItems()
        {
            // If SortClicked has not been assigned, the sort state still changes but the displayed
            // order does not.
            if (_SortOrder.Count > 0 && SortClicked != null)
            {
                SortClicked(Compare);
            }
        }

        /// <summary>
        /// Compares lexicographically by _SortOrder: the first column whose values differ decides,
        /// and the result is negated when that column is descending. Example: with [Name, Path],
        /// equal names and paths "a" and "b" give -1, or 1 if Path is descending. Returns 0 only
        /// when every column ties.
        /// </summary>
        public int Compare(ThreatListItem a, ThreatListItem b)
        {
            foreach (string column in _SortOrder)
            {
                int compareValue = Compare(column, a, b);
                if (compareValue != 0)
                {
                    return _SortDirection[column] == GridViewColumnLT.SortOrder.Descending ? -compareValue : compareValue;
                }
            }
            return 0;
        }

        /// <summary>
        /// Maps a header ID to the item field it displays. Text fields compare case-insensitively
        /// under the invariant culture. An unknown ID returns 0, so it never decides the order.
        /// </summary>
        private int Compare(string column, ThreatListItem a, ThreatListItem b)
        {
            switch (column)
            {
                case "ProcessID_LT":
                    return a.ProcessId.CompareTo(b.ProcessId);

                case "Score_LT":
                    return a.Score.CompareTo(b.Score);

                case "ProcessName_LT":
                case "ModuleName_LT":
                    return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);

                case "Reputation_LT":
                    return string.Compare(a.Reputation.Text, b.Reputation.Text, StringComparison.InvariantCultureIgnoreCase);

                case "Product_LT":
                    return string.Compare(a.ProductName, b.ProductName, StringComparison.InvariantCultureIgnoreCase);

                case "Company_LT":
                    return string.Compare(a.CompanyName, b.CompanyName, StringComparison.InvariantCultureIgnoreCase);

                case "Path_LT":
                    return string.Compare(a.NativePath, b.NativePath, StringComparison.InvariantCultureIgnoreCase);


                default:
                    return 0;
            }
        }

        /// <summary>
        /// The header row uses each column's localized header text with a tab after every header,
        /// including the last, and ends with "\n". Data rows have no trailing tab and end with
        /// AppendLine. Items are written in Items order, and any item whose type does not match
        /// DisplayMode is skipped.
        /// </summary>
        public StringBuilder GetTabDelimitedText()
        {
            StringBuilder strbldr = new StringBuilder();
			GridViewColumnLT column;
			for (int j = 0; j < _GridView.Columns.Count; j++)
            {
                // Each column added in the Loaded handler is a GridViewColumnLT, so this cast
                // succeeds for columns built there.
                column = _GridView.Columns[j] as GridViewColumnLT;
                strbldr.Append(column.HeaderLT.Text + "\t");
            }

            strbldr.Append("\n");
			ThreatProcessModule processModule;
			ThreatProcessItem processItem;

			switch (DisplayMode)
            {
                case Mode.Module:
                    foreach (Object item in this.Items)
                    {
                        processModule = item as ThreatProcessModule;
                        if (processModule != null)
                        {
                            strbldr.AppendLine(
                              processModule.Name + "\t" +
                              processModule.Score + "\t" +
                              processModule.Reputation.Text + "\t" +
                              processModule.ProductName + "\t" +
                              processModule.CompanyName + "\t" +
                              processModule.NativePath);
                        }
                    }
                    break;

                case Mode.Process:
                    foreach (Object item in this.Items)
                    {
                        processItem = item as ThreatProcessItem;
                        if (processItem != null)
                        {
                            strbldr.AppendLine(
                              processItem.ProcessId + "\t" +
                              processItem.Name + "\t" +
                              processItem.Reputation.Text + "\t" +
                              processItem.ProductName + "\t" +
                              processItem.CompanyName + "\t" +
                              processItem.NativePath);
                        }
                    }
                    break;
            }
            return strbldr;
        }

    }
    /// <summary>
    /// Maps ten upper-case language codes to their native display names. Lookups use the default
    /// case-sensitive string comparer, so "en" is not found.
    /// </summary>
    public class LangMenuNames
    {
        Dictionary<string, string> _Names;
        /// <summary>
        /// Throws KeyNotFoundException naming the key when the code is absent; call IsPresent first
        /// to avoid the exception.
        /// </summary>
        public string Find(string key)
        {
            string value = string.Empty;
            if (_Names.TryGetValue(key, out value))
            {
                return value;
            }
            throw new KeyNotFoundException("Not found: " + key);
        }
        public bool IsPresent(string key)
        {
            string value = string.Empty;
            if (_Names.TryGetValue(key, out value))
            {
                return true;
            }
            return false;
        }
        public LangMenuNames()
        {
            _Names = new Dictionary<string, string>()
            {
              {"EN", "English"},
              {"DE", "Deutsch"},
              {"ES", "Español"},
              {"FR", "Français"},
              {"IT", "Italiano"},
              {"PT", "Português (brasileiro)"},
              {"JA", "日本語"},
              {"ZH", "简体中文"},
              {"RU", "русский"},
              {"SV", "Svenska"},
            };
        }
    }

    /// <summary>
    /// Subclasses supply Name and Items, and may override Submenus, MenuOpenCommand and
    /// InitMenuItems; the defaults return null or do nothing.
    /// </summary>
    [Alvovio.Diag.Framework.Language.Localize]
    public abstract class MenuHandler : System.Windows.Controls.MenuItem
    {
        /// <summary>
        /// Pairs a menu entry name with the action to run, which receives the WindowMenuItem that
        /// was invoked.
        /// </summary>
        public struct MenuItem
        {
            public string Name;
            public Action<WindowMenuItem> Action;
            public MenuItem(string name, Action<WindowMenuItem> action)
            {
                Name = name;
                Action = action;
            }
        }

        protected System.Windows.Input.ICommand m_menuOpenCommand;

        public abstract string Name { get; }
        [Alvovio.Diag.Framework.Language.Localize]
        public abstract List<MenuItem> Items { get; }
        public virtual Dictionary<string, MenuHandler> Submenus
        {
            get { return null; }
        }

        /// <summary>
        /// The WPF menu item this handler controls. SetMenuText, SetAllIsChecked and
        /// SetAllIsEnabled all read it, so it must be assigned before any of them is called.
        /// </summary>
        public WindowMenuItem WindowMenuItem { get; set; }

        public virtual System.Windows.Input.ICommand MenuOpenCommand
        {
            get { return null; }
        }

        public MenuHandler()
        {
        }

        public virtual void InitMenuItems()
        {
        }

        /// <summary>
        /// Translates the root header and then every non-separator descendant for the given
        /// language.
        /// </summary>
        public void SetMenuText(Alvovio.Diag.Framework.DbLang dbLang, string iso)
        {
            SetMenuText(dbLang, iso, this.WindowMenuItem);
            foreach (Object btn in this.WindowMenuItem.Items)
            {
                if (!btn.GetType().Equals(typeof(Separator)))
                {
                    SetMenuText(dbLang, iso, btn as WindowMenuItem);
                }
            }
        }

        /// <summary>
        /// Items marked IsHeaderTranslated keep their header, but their children are still visited.
        /// The lookup key is the item's Name passed through dbLang.AppendLT. Every child other than
        /// a Separator is expected to be a WindowMenuItem.
        /// </summary>
        private void SetMenuText(Alvovio.Diag.Framework.DbLang dbLang, string iso, WindowMenuItem menuItem)
        {
            if (!menuItem.IsHeaderTranslated)
            {
                menuItem.Header = dbLang.Text(dbLang.AppendLT(menuItem.Name), iso);
            }
            foreach (Object btn in menuItem.Items)
            {
                if (!btn.GetType().Equals(typeof(Separator)))
                {
                    SetMenuText(dbLang, iso, btn as WindowMenuItem);
                }
            }
        }
        
        /// <summary>
        /// foreach casts each direct child to WindowMenuItem, so every item under WindowMenuItem
        /// must be of that type for this to run; a Separator here throws InvalidCastException.
        /// </summary>
        public void SetAllIsChecked(bool isChecked)
        {
            foreach (WindowMenuItem subMenu in WindowMenuItem.Items)
            {
                subMenu.IsChecked = isChecked;
            }
        }

        /// <summary>
        /// Has the same requirement as SetAllIsChecked: every direct child must be a
        /// WindowMenuItem.
        /// </summary>
        public void SetAllIsEnabled(bool isEnabled)
        {
            foreach (WindowMenuItem subMenu in WindowMenuItem.Items)
            {
                subMenu.IsEnabled = isEnabled;
            }
        }
    }

    /// <summary>
    /// IsHeaderTranslated starts false. Setting it to true keeps a header assigned in code from
    /// being replaced by MenuHandler.SetMenuText.
    /// </summary>
    public class WindowMenuItem : System.Windows.Controls.MenuItem
    {
        public bool IsHeaderTranslated { get; set; }
        
        public WindowMenuItem()
        {
            IsHeaderTranslated = false;
        }

        public WindowMenuItem ParentMenu { get; internal set; }

        /// <summary>
        /// Searches direct children only, with an ordinal, case-sensitive Name match. Returns the
        /// first match, or null when none matches.
        /// </summary>
        public WindowMenuItem GetWindowMenuItem(string subMenuName)
        {
			foreach (object subMenu in Items)
			{
				WindowMenuItem info = subMenu as WindowMenuItem;

				if (info != null && info.Name.Equals(subMenuName))
				{
					return info;
				}
			}

			return null;
		}
        /// <summary>
        /// Getting takes a fresh snapshot of this item's flags. Setting restores the given snapshot
        /// onto whatever item that snapshot references, which need not be this one.
        /// </summary>
        public WindowMenuItemState WindowMenuItemState
        {
            get { return new WindowMenuItemState(this); }
            set { value.RestoreWindowMenuItemState(); }
        }

        /// <summary>
        /// Getting snapshots each direct child, and every child must be a WindowMenuItem for the
        /// cast in foreach. Setting restores each snapshot onto its own item.
        /// </summary>
        public List<WindowMenuItemState> WindowMenuItemStateList
        {
            get
            {
                List<WindowMenuItemState> state = new List<WindowMenuItemState>();
                foreach (WindowMenuItem subMenu in Items)
                {
                    state.Add(new WindowMenuItemState(subMenu));
                }
                return state;
            }

            set
            {
                foreach (WindowMenuItemState state in value)
                {
                    state.RestoreWindowMenuItemState();
                }
            }
        }
    }

    /// <summary>
    /// A snapshot of a menu item's enabled and checked flags, with an optional click handler to
    /// attach when the snapshot is restored.
    /// </summary>
    public class WindowMenuItemState
    {
        public WindowMenuItem WindowMenuItem { get; set; }
        public string Name
        {
            get { return WindowMenuItem.Name; }
        }
        public bool IsEnabled {get; set;}
        public bool IsChecked {get; set;}
        /// <summary>
        /// Only the four-argument constructor sets this, so snapshots taken from an item never
        /// attach a handler.
        /// </summary>
        RoutedEventHandler ClickEvent { get;set;}

        public WindowMenuItemState(WindowMenuItem windowMenuItem, RoutedEventHandler clickEvent, bool isEnabled, bool isChecked)
        {
            this.WindowMenuItem = windowMenuItem;
            this.ClickEvent = clickEvent;
            this.IsEnabled = isEnabled;
            this.IsChecked = isChecked;
        }

        public WindowMenuItemState(WindowMenuItem windowMenuItem)
        {
            this.WindowMenuItem = windowMenuItem;
            IsEnabled = windowMenuItem.IsEnabled;
            this.IsChecked = windowMenuItem.IsChecked;
        }

        /// <summary>
        /// The handler is added with +=, so restoring the same state twice subscribes it twice and
        /// each click then runs it twice.
        /// </summary>
        public void RestoreWindowMenuItemState()
        {
            WindowMenuItem.IsEnabled = IsEnabled;
            WindowMenuItem.IsChecked = IsChecked;
            if (ClickEvent != null) WindowMenuItem.Click += ClickEvent;
        }

        /// <summary>
        /// Refreshes the stored flags from the live item, so a later restore returns it to this
        /// moment's state.
        /// </summary>
        public void SaveWindowMenuItemState()
        {
            IsEnabled = WindowMenuItem.IsEnabled;
            this.IsChecked = WindowMenuItem.IsChecked;
        }
    }

    /// <summary>
    /// Element is visible if any of the values is visible. 
    /// </summary>
    public class MultiVisibilityOrConverter : IMultiValueConverter
    {
        /// <summary>
        /// Values that are not Visibility, such as unset or null values, are ignored, and Hidden
        /// counts as not visible. The result is Collapsed when no value is Visible, including when
        /// the array is empty; it is never Hidden.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            foreach (object value in values)
            {
                if (value is Visibility && (Visibility)value == Visibility.Visible)
                {
                    return Visibility.Visible;
                }
                else if (value is Nullable<Visibility>)
                {
                    Nullable<Visibility> nullableValue = (Nullable<Visibility>)value;
                    if (nullableValue == Visibility.Visible && nullableValue.HasValue)
                    {
                        return Visibility.Visible;
                    }
                }
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ConvertStatusToIcon
    {
        /// <summary>
        /// Uses IconSize.Size32 as the default size.
        /// </summary>
        public static string Convert(Alvovio.Diag.Tables.SdRptTbl.StatusType status)
        {
            return Convert(status, IconSize.Size32);
        }
        /// <summary>
        /// Returns a pack URI string for the status image, or an empty string for any status the
        /// switch does not list.
        /// </summary>
        public static string Convert(Alvovio.Diag.Tables.SdRptTbl.StatusType status, IconSize size)
        {
            switch (status)
            {
                case Tables.SdRptTbl.StatusType.Error:
                    return "/SharedUi3;component/Images/Error48.png";
                case Tables.SdRptTbl.StatusType.Warning:
                    return "/SharedUi3;component/Images/Warning48.png";
                case Tables.SdRptTbl.StatusType.Unknown:
                    return "/SharedUi3;component/Images/Unknown48.png";
                case Tables.SdRptTbl.StatusType.Ok:
					return "/SharedUi3;component/Images/Ok48.png";
				case Tables.SdRptTbl.StatusType.Info:
                    return "/SharedUi3;component/Images/Information48.png";
            }
            return string.Empty;
        }

    }

    /// <summary>
    /// The bound value is the ListView itself. The result is the width left for the last column
    /// (the list's ActualWidth minus every other column's ActualWidth), raised to the integer
    /// parameter if that is larger. Example: width 500, other columns 100 and 150 → 250; with
    /// parameter "300" → 300. A null value gives null.
    /// </summary>
    public class ListViewWidthConverter : IValueConverter
    {
        #region IValueConverter Members

        public Object Convert(Object value, Type type, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                ListView myView = value as ListView;

                var myGridView = myView.View as GridView;
                int myPadding = 0;
				// A parameter that does not parse as an integer is handled as a percentage string
				// instead, and the padding stays 0.
				bool myPaddingValueIsBool = (parameter != null && !int.TryParse(parameter.ToString(), out myPadding));

                //Determine if the parameter is a string ended in %
                if (myPaddingValueIsBool)
                {
                    string myPaddingValueAsString = parameter.ToString();
                    // The last character is dropped and the rest is multiplied by ActualWidth
                    // as-is, so "0.5%" yields half the list's width.
                    double myWidthPercentage = Double.Parse(myPaddingValueAsString.Substring(0, myPaddingValueAsString.Length - 1));
                    return myView.ActualWidth * myWidthPercentage;
                }
                double totalColumnWithExceptLastColumnWidth = 0;
                for (int i = 0; i < myGridView.Columns.Count - 1; i++)
                {
                    totalColumnWithExceptLastColumnWidth += myGridView.Columns[i].ActualWidth;
                }

                double elementWidth = myView.ActualWidth - totalColumnWithExceptLastColumnWidth;

                if (elementWidth > myPadding)
                {
                    return elementWidth;
                }
                return myPadding;
            }
            return null;
        }

        public Object ConvertBack(
            Object o,
            Type type,
            Object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion //IValueConverter Members
    }

    /// <summary>
    /// Supplies the row background set up in ThreatProcessListView's item style. The value must be
    /// a SmrLpFileTbl.StatusType: the unboxing cast throws for any other type or for null. Each
    /// listed status gets its own brush parsed from a color string, and any other status gets
    /// White. Each call creates a new converter and a new brush.
    /// </summary>
    public class SMRUiScanBackgroundConverter : IValueConverter
    {
        #region IValueConverter Members

        public Object Convert(Object value, Type type, Object parameter, System.Globalization.CultureInfo culture)
        {
            BrushConverter converter = new BrushConverter();
            switch ((Tables.SmrLpFileTbl.StatusType)value)
            {
                case Tables.SmrLpFileTbl.StatusType.Clean:
                    return converter.ConvertFromString("#3290EE90") as SolidColorBrush;

                case Tables.SmrLpFileTbl.StatusType.Mal:
                    return converter.ConvertFromString("#31FFB6C1") as SolidColorBrush;

                case Tables.SmrLpFileTbl.StatusType.Suspicious:
                case Tables.SmrLpFileTbl.StatusType.Spyware:
                    return converter.ConvertFromString("#58FFD700") as SolidColorBrush;

                default:
                    return converter.ConvertFromString("White") as SolidColorBrush;
            }
        }

        public Object ConvertBack(
            Object o,
            Type type,
            Object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion //IValueConverter Members
    }

    /// <summary>
    /// Same input rule as the background converter, but returns shared predefined brushes: dark
    /// green, dark red or dark goldenrod for the listed statuses, and Black otherwise.
    /// </summary>
    public class SMRUiScanEndConverter : IValueConverter
    {
        #region IValueConverter Members

        public Object Convert(Object value, Type type, Object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((Tables.SmrLpFileTbl.StatusType)value)
            {
                case Tables.SmrLpFileTbl.StatusType.Clean:
                    return Brushes.DarkGreen;

                case Tables.SmrLpFileTbl.StatusType.Mal:
                    return Brushes.DarkRed;

                case Tables.SmrLpFileTbl.StatusType.Suspicious:
                case Tables.SmrLpFileTbl.StatusType.Spyware:
                    return Brushes.DarkGoldenrod;

                default:
                    return Brushes.Black;
            }
        }

        public Object ConvertBack(
            Object o,
            Type type,
            Object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion //IValueConverter Members
    }
}
