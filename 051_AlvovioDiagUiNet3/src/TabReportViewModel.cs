/*
 * Drives one report menu entry, Report or BestPractice, and its five status tabs. The constructor
 * creates the MenuButton and hooks Created, Loaded and the button's SubCommand, and CreateTabs
 * builds the tabs on first need. Each load refreshes the products view, recounts every tab and
 * fills the button's product list from this kind's report rows. A SubCommand selects the tab for
 * the requested status, and every SelectedItem assignment raises TabChanged.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using Alvovio.Diag.Tables;
    using App = Alvovio.Diag.Framework.App;
    using SdStatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;

    [Localize]
    public partial class TabReportViewModel : UserControlViewModel<TabReport>
    {
        /// <summary>
        /// Report is 5 and BestPractice 6; the numeric value is passed to the MenuButton, and the
        /// queries filter on category 7 for BestPractice only.
        /// </summary>
        public enum TabType
        {
            Report = 5,
            BestPractice
        }

        private MenuButton<MenuButtonArgs> _MenuButton;
        private TabReportModel _SelectedItem;

        /// <summary>
        /// Gets or sets TabList
        /// </summary>
        [Localize]
        public ObservableCollection<TabReportModel> TabList { get; set; }

        /// <summary>
        /// Gets or sets SelectedItem
        /// </summary>
        public TabReportModel SelectedItem
        {
            get
            {
                return _SelectedItem;
            }

            // Fires TabChanged on every assignment, even of the same tab, but raises no
            // PropertyChanged; callers do that.
            set
            {
                _SelectedItem = value;
                if (TabChanged != null)
                {
                    TabChanged(_SelectedItem);
                }
            }
        }

        internal delegate void TabChangedHandler(TabReportModel tabReportModel);

        internal event TabChangedHandler TabChanged;

        public TabType ReportType { get; set; }

        public TabReportViewModel(TabType tabType)
        {
            ReportType = tabType;
            Created += new Ui.ViewModel.ViewModelEventHandler(TabReportViewModel_Created);
            Loaded += new Ui.ViewModel.ViewModelEventHandler(TabReportViewModel_Loaded);

            _MenuButton = new MenuButton<MenuButtonArgs>(this, (int)tabType, tabType == TabType.BestPractice ? AppUi.Button.BestPractices : AppUi.Button.Report, @"/SharedUi3;component/Images/Reports_reflective_24.png", @"/SharedUi3;component/Images/Reports_reflective_24_gray.png");

            _MenuButton.SubCommand += new System.EventHandler<MenuButtonArgs>(TabReportViewModel_SubCommand);
        }

        private void TabReportViewModel_Loaded(object sender, object eventArgs)
        {
            // for reloading of data that happens when the tab are clicked
            (AppUi.Current as AppUi3).ProductsViewUi.Display();

            // Each tab recounts, then the TabList change is raised so bindings read the new
            // counts.
            foreach (TabReportModel tab in TabList)
            {
                tab.UpdateCount();
            }

            OnPropertyChanged("TabList");

            SetProductFilter();
        }

        /// <summary>
        /// Replaces the button's product list with the distinct, non-empty product keys of this
        /// kind's rows, then asks the button to display it.
        /// </summary>
        private void SetProductFilter()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                var select = new Sql<SdRptTbl>(db);
                select.AddFieldKeyword(SdRptTbl.ForProductFK, SqlInst.Keyword.Distinct);
                SqlWhere.Operator comparator = ReportType == TabType.BestPractice ? SqlWhere.Operator.Equal : SqlWhere.Operator.NotEqual;
                select.Where.And(SdRptTbl.CategoryI, comparator, 7);

                _MenuButton.ProductList = new List<Product>();
                DataTable table = select.ExecuteRows();
                foreach (DataRow row in table.Rows)
                {
                    // A database null becomes an empty string through ToString and is skipped.
                    if (!string.IsNullOrEmpty(row.ItemArray[0].ToString()))
                    {
                        _MenuButton.ProductList.Add(new Product(row.ItemArray[0].ToString()));
                    }
                }

                _MenuButton.DisplayProductList();
            }
        }

        /// <summary>
        /// The tabs are built here too in case a SubCommand arrives before Created.
        /// </summary>
        private void TabReportViewModel_SubCommand(object sender, MenuButtonArgs e)
        {
            if (TabList == null)
            {
                CreateTabs();
            }

            // Defaults to the All tab (4). Error, Alert, NoData and Ok map to 0 to 3, the order
            // CreateTabs uses, and any other parsed value keeps 4. Example: Alert selects
            // TabList[1].
            int selected = (int)TabReportModel.Type.All;
            SdStatusType subCommand = SdConvert.GetEnumItem<SdStatusType>(e.SubCommand);

            switch (subCommand)
            {
                case SdStatusType.Error:
                    selected = 0;
                    break;
                case SdStatusType.Alert:
                    selected = 1;
                    break;
                case SdStatusType.NoData:
                    selected = 2;
                    break;
                case SdStatusType.Ok:
                    selected = 3;
                    break;
                case SdStatusType.All:
                    break;
            }

            SelectedItem = TabList[selected];
            OnPropertyChanged("SelectedItem");
        }

        private void TabReportViewModel_Created(object sender, object eventArgs)
        {
            if (TabList == null)
            {
                CreateTabs();
            }
        }

        /// <summary>
        /// Builds the tabs in TabReportModel.Type order and selects the first one with rows; if
        /// every count is 0, the Error tab is chosen. Each tab already counted itself when
        /// constructed, and UpdateCount recounts it.
        /// </summary>
        private void CreateTabs()
        {
            TabList = new ObservableCollection<TabReportModel>();
            TabList.Add(new TabReportModel(this, SdStatusType.Error, ReportType));
            TabList.Add(new TabReportModel(this, SdStatusType.Alert, ReportType));
            TabList.Add(new TabReportModel(this, SdStatusType.NoData, ReportType));
            TabList.Add(new TabReportModel(this, SdStatusType.Ok, ReportType));
            TabList.Add(new TabReportModel(this, SdStatusType.All, ReportType));

            foreach (TabReportModel tab in TabList)
            {
                tab.UpdateCount();
                if (tab.TotalCount > 0)
                {
                    SelectedItem = tab;
                    break;
                }
            }

            if (SelectedItem == null)
            {
                SelectedItem = TabList[0];
            }

            OnPropertyChanged("TabList");
            OnPropertyChanged("SelectedItem");
        }
    }
}
