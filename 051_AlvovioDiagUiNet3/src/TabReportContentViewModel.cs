/*
 * Drives one report tab. For each product checked in the products panel, it builds a ProductModel
 * for the tab's report and tab types and keeps those that have reports. It then chooses whether
 * the tab shows content, a select-product message or a no-reports message. It redisplays when the
 * parent switches tabs or the product selection changes. It tracks expanded report details by id
 * so a language change can refresh them, and its copy methods gather report text onto the
 * clipboard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class TabReportContentViewModel : ViewModel
    {
        public enum DisplayTheItem
        {
            TabContent,
            NoProducts,
            NoReports,
        }
        public TabReportModel Parent { get; set; }

        /// <summary>
        /// The next id given to a ReportModel whose Id is still 0. It starts at 1 so that 0 keeps
        /// meaning "unassigned".
        /// </summary>
        int DetailIdCnt = 1;
        /// <summary>
        /// Reports whose details are expanded, keyed by Id. Details_Expanded adds entries,
        /// Details_Collapsed removes them, and Details_IsoChanged walks them.
        /// </summary>
        Dictionary<int, ReportModel> _ExpandedDetails = new Dictionary<int, ReportModel>();

        TabReportContent _TabReportContent;

        [Localize]
        public ObservableCollection<ProductModel> ProductList { get; set; }

        public LtString SelectProductStr { get; set; }
        public LtString NoReportsStr { get; set; }
        private int _ReportCount;
        private LtStringEx _TabCountStr;

        /// <summary>
        /// The args are reset on every read, so the text pairs the current report count with
        /// Parent.TotalCount. For example, 3 reports out of 10 gives args (3, 10). Parent must be
        /// set before the first read.
        /// </summary>
        public LtStringEx TabCountStr
        {
            get
            {
                _TabCountStr.Args = new List<object>() { _ReportCount, Parent.TotalCount };
                return _TabCountStr;
            }
            set { _TabCountStr = value; }
        }
        private DisplayTheItem _DisplayItem;
        public DisplayTheItem DisplayItem
        {
            get
            {
                return _DisplayItem;
            }
            set
            {
                _DisplayItem = value;
                OnPropertyChanged("DisplayItem");
            }
        }
        /// <summary>
        /// Parent and ProductList are both assigned before Display runs, because Display reads
        /// them.
        /// </summary>
        public TabReportContentViewModel(TabReportContent tabReportContent, TabReportModel tabReportModel)
        {
            SelectProductStr = "PleaseSelectProduct_LT";
            NoReportsStr = "NoReportsForSelectedProducts_LT";
            _TabCountStr = "TabCount_LT";
            _TabReportContent = tabReportContent;
            tabReportModel.ParentVM.TabChanged += new TabReportViewModel.TabChangedHandler(TabChangedEvent);
            Parent = tabReportModel;
            IsVisible(true);
            ProductList = new ObservableCollection<ProductModel>();
            DisplayItem = DisplayTheItem.TabContent;
            Display();
        }

        /// <summary>
        /// Passing true subscribes to language and product-selection events. Passing false
        /// unsubscribes the handlers so this view model stops reacting.
        /// </summary>
        internal void IsVisible(bool isVisible)
        {
            if (isVisible)
            {
                HookIsoChanged();
                UiProperties.Current.IsoChanged += new UiProperties.IsoChangeEventHandler(Details_IsoChanged);
                (AppUi.Current as AppUi3).ProductSelectionChanged += new AppUi.ProductSelectionChangedEventHandler(ProductsViewUi_ProductSelectionChanged);
            }
            else
            {
                UiProperties.Current.IsoChanged -= new UiProperties.IsoChangeEventHandler(IsoChanged);
                UiProperties.Current.IsoChanged -= new UiProperties.IsoChangeEventHandler(Details_IsoChanged);
                (AppUi.Current as AppUi3).ProductSelectionChanged -= new AppUi.ProductSelectionChangedEventHandler(ProductsViewUi_ProductSelectionChanged);
            }
        }

        /// <summary>
        /// Only expanded details that have no DetailGrid are updated for the new language. Those
        /// that already have a grid are skipped.
        /// </summary>
        void Details_IsoChanged(string iso)
        {
            foreach (var vm_keyValuePair in _ExpandedDetails)
            {
                var vm = vm_keyValuePair.Value;
                if (vm.DetailGrid == null)
                {
                    vm.UpdateDetailsForNewIso();
                }
            }
            OnPropertyChanged("DetailList");
            OnPropertyChanged("DetailGrid");
        }

        void ProductsViewUi_ProductSelectionChanged()
        {
            Display();
        }

        void TabChangedEvent(TabReportModel tabReportModel)
        {
            Parent = tabReportModel;
            Display();
        }
        /// <summary>
        /// Adds up reports across the selected products and leaves products with no reports out of
        /// ProductList. NoProducts takes precedence: no selection gives NoProducts, while two
        /// selected products with 0 reports each gives NoReports.
        /// </summary>
        void Display()
        {
            ProductList.Clear();

            _ReportCount = 0;
            ProductModel productModel;
            List<String> productList = (AppUi.Current as AppUi3).ProductsViewUi.SelectedProductList(ProductsViewModel.ProductListFieldName.ShortName);
            foreach (String product in productList)
            {
                productModel = new ProductModel(product, Parent.ReportType, Parent.TabType);
                if (productModel.ReportList.Count > 0)
                {
                    _ReportCount += productModel.ReportList.Count;
                    ProductList.Add(productModel);
                }
            }
            if (productList.Count == 0)
            {
                DisplayItem = DisplayTheItem.NoProducts;
            }
            else if (_ReportCount == 0)
            {
                DisplayItem = DisplayTheItem.NoReports;
            }
            else
            {
                DisplayItem = DisplayTheItem.TabContent;
                OnPropertyChanged("ReportList");
            }
            UpdateIsoText();
        }

        /// <summary>
        /// The ReportModel is carried in the expander's Tag. A refreshed body triggers list
        /// notifications. When the details are newly refreshed, the nested DetailExpander, found by
        /// name, is opened as well.
        /// </summary>
        public void Rpt_Expanded(Expander expander)
        {
            var model = expander.Tag as ReportModel;
            if (model != null)
            {
                bool refreshedReportBody = model.IsBodyRefreshed();
                if (refreshedReportBody)
                {
                    OnPropertyChanged("KbList");
                    OnPropertyChanged("LineList");
                }
                if (Details_Expanded(model))
                {
                    var detailExpander = expander.FindName("DetailExpander") as Expander;
                    if (detailExpander != null)
                    {
                        detailExpander.IsExpanded = true;
                    }
                }
                UpdateIsoText();
            }
        }

        /// <summary>
        /// Gives the model an id on its first expansion and registers it for language updates. It
        /// returns true only when IsDetailsRefreshed reports a refresh.
        /// </summary>
        public bool Details_Expanded(ReportModel model)
        {
            if (model != null)
            {
                if (model.Id == 0)
                {
                    model.Id = DetailIdCnt++;
                }
                if (_ExpandedDetails.ContainsKey(model.Id) == false)
                {
                    _ExpandedDetails.Add(model.Id, model);
                }
                if(model.IsDetailsRefreshed())
                {
                    OnPropertyChanged("DetailList");
                    OnPropertyChanged("DetailGrid");
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// An Id of 0 means the model was never expanded, so there is nothing to remove.
        /// </summary>
        public void Details_Collapsed(ReportModel model)
        {
            if (model != null)
            {
                if (model.Id != 0)
                {
                    if (_ExpandedDetails.ContainsKey(model.Id))
                    {
                        _ExpandedDetails.Remove(model.Id);
                    }
                }
            }
        }
        public void CopyReport(ReportModel reportModel)
        {
            if (reportModel != null)
            {
                StringBuilder reportSb = new StringBuilder();
                reportModel.CopyToClipboard(reportSb);
                SdClipboard.SetData(DataFormats.Text, reportSb.ToString());
            }
        }
        /// <summary>
        /// Reaches the sibling reports through reportModel.Parent and copies every report of that
        /// product. reportModel must not be null here, whereas CopyReport checks for null.
        /// </summary>
        public void CopyProductReportAll(ReportModel reportModel)
        {
            StringBuilder reportSb = new StringBuilder();
            foreach (var vm in reportModel.Parent.ReportList)
            {
                vm.CopyToClipboard(reportSb);
            };
            SdClipboard.SetData(DataFormats.Text, reportSb.ToString());
        }
        public void CopyProductReportAll(ProductModel prodModel)
        {
            StringBuilder reportSb = new StringBuilder();
            foreach (var vm in prodModel.ReportList)
            {
                vm.CopyToClipboard(reportSb);
            };
            SdClipboard.SetData(DataFormats.Text, reportSb.ToString());
        }
        /// <summary>
        /// Joins all reports of all listed products, in display order, into one text placed on the
        /// clipboard.
        /// </summary>
        public void CopyReportAll()
        {
            StringBuilder reportSb = new StringBuilder();
            foreach (var productModel in ProductList)
            {
                foreach (var vm in productModel.ReportList)
                {
                    vm.CopyToClipboard(reportSb);
                };
            }
            SdClipboard.SetData(DataFormats.Text, reportSb.ToString());
        }
        /// <summary>
        /// A grid that already has row definitions is left as it is. Otherwise the MultiColGrid
        /// constructor fills the grid as a side effect, using the RptTestMultipleCol stored in the
        /// grid's Tag.
        /// </summary>
        internal void CreateGrid(Grid grid, Style textWithReportStyle)
        {
            if (grid.RowDefinitions.Count == 0)
            {
                RptTestMultipleCol multiCol = grid.Tag as RptTestMultipleCol;
                new MultiColGrid(grid, textWithReportStyle, multiCol);
            }
        }

    }
}
