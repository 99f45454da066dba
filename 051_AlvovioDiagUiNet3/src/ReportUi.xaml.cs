/*
 * Code-behind and view model for the reports page. The view model owns the top-menu Reports
 * button, whose sub-command stores a status to filter by. On load it hooks product-selection
 * changes, shows the products view, fills the button's product list from the distinct products in
 * the report table and checks every displayable product. Each selection change asks the nested
 * reports view model which state to show, and the report list is collapsed unless that state is
 * Reports. Unload removes the selection handler.
 */
using System.Windows.Controls;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Tables;
using System;






namespace Alvovio.Diag.Ui.Net3
{
    public partial class ReportUi : UserControl
    {
        public ReportUi()
        {
            InitializeComponent();
        }
    }

    public class ReportMenuArgs : EventArgs
    {
        /// <summary>
        /// The status that the reports are filtered to when the page is opened through a menu
        /// sub-command.
        /// </summary>
        public SdRptTbl.StatusType Status { get; set; }

        public ReportMenuArgs(SdRptTbl.StatusType status)
        {
            this.Status = status;
        }
    }

    [Localize]
    public class ReportUiVM : UserControlViewModel<ReportUi>
    {
        private MenuButton<ReportMenuArgs> _MenuButton;
        private ReportMenuArgs _SubCmdReportMenuArgs;
        public enum DisplayTheItem { Reports, NoProducts, NoReports };

        /// <summary>
        /// Chooses between the report list, a no-products message and a no-reports message; the
        /// setter raises change notification even when the value is unchanged.
        /// </summary>
        private DisplayTheItem _DisplayItem;
        public DisplayTheItem DisplayItem
        {
            get { return _DisplayItem; }
            set
            {
                _DisplayItem = value;
                OnPropertyChanged("DisplayItem");
            }
        }

        public LtString NoReportsStr { get; set; }
        public LtString SelectProductStr { get; set; }

        public ReportUiVM()
        {
            this.Loaded += ReportUiVM_Loaded;
            this.Unloaded += ReportUiVM_Unloaded;

            _MenuButton = new MenuButton<ReportMenuArgs>(this,
                (int)AppUi.TopMenuButtons.Reports, AppUi.Button.BOTH,
            "/SharedUi3;component/Images/Reports_reflective_24.png",
            "/SharedUi3;component/Images/Reports_reflective_24_gray.png");

            NoReportsStr = "NoReportsForSelectedProducts_LT";
            SelectProductStr = "PleaseSelectProduct_LT";

            _MenuButton.SubCommand += _MenuButton_SubCommand;

            
        }

        private void _MenuButton_SubCommand(object sender, ReportMenuArgs e)
        {
            // The status is only stored here; the next Loaded applies it once and then clears it.
            _SubCmdReportMenuArgs = e;
        }

     

        void ReportUiVM_Unloaded(object sender, object eventArgs)
        {
            (AppUi.Current as AppUi3).ProductSelectionChanged -= ReportUiVM_ProductSelectionChanged;
        }

        void ReportUiVM_Loaded(object sender, object eventArgs)
        {
            (AppUi.Current as AppUi3).ProductSelectionChanged += ReportUiVM_ProductSelectionChanged;
            (AppUi.Current as AppUi3).ProductsViewUi.Display();
            SetProductFilter();
            if (_SubCmdReportMenuArgs != null)
            {
                // Every displayable product is checked in both branches; the sub-command branch
                // also restricts the status filters to the stored status.
                foreach (var product in (AppUi.Current as AppUi3).ProductsViewUi.DisplayableList)
                    product.IsChecked = true;
                (AppUi.Current as AppUi3).ProductsViewUi.SendUpdate();
                View.Reports.ViewModel.Filter(_SubCmdReportMenuArgs.Status);
                // Cleared so that later loads without a sub-command skip the filtering.
                _SubCmdReportMenuArgs = null;
            }
            else
            {
                foreach (var product in (AppUi.Current as AppUi3).ProductsViewUi.DisplayableList)
                    product.IsChecked = true;
                (AppUi.Current as AppUi3).ProductsViewUi.SendUpdate();
            }
        }

        void ReportUiVM_ProductSelectionChanged()
        {
            // Because true is passed, ProductFilterChanged can only return Reports or NoProducts
            // here, never NoReports.
            DisplayItem = View.Reports.ViewModel.ProductFilterChanged(true);
            View.Reports.Visibility = DisplayItem == ReportUiVM.DisplayTheItem.Reports ? Visibility.Visible : Visibility.Collapsed;

        }
        private void SetProductFilter()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                var select = new Sql<SdRptTbl>(db);
                select.AddFieldKeyword(SdRptTbl.ForProductFK, SqlInst.Keyword.Distinct);

                _MenuButton.ProductList = new List<Product>();
                foreach (DataRow row in select.ExecuteRows().Rows)
                {
                    // ToString turns a database null into an empty string, so both null and empty
                    // product keys are left out.
                    if (!string.IsNullOrEmpty(row.ItemArray[0].ToString()))
                    {
                        _MenuButton.ProductList.Add(new Product(row.ItemArray[0].ToString()));
                    }
                }
                _MenuButton.DisplayProductList();
            }
        }
    }
}
