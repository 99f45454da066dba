/*
 * View model behind the report list: it groups reports by the selected products, filters them by
 * the checked status filters, tracks which report details are expanded and copies reports to the
 * clipboard as text. ProductFilterChanged rebuilds the product sections from the current product
 * selection, while FilterClicked and Filter reapply the status filters to the existing sections.
 * Expanded details are kept in a dictionary keyed by a locally assigned id, so that a language
 * change can refresh them together with the filter tooltips. Details_IsoChanged is added on Loaded
 * and removed on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Language;
namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class ReportsUiVM : UserControlViewModel<ReportsUi>
    {
        /// <summary>
        /// Holds the same StatusFilter objects as StatusFilters, kept as a List so that FindAll can
        /// pick out the checked ones.
        /// </summary>
        private List<StatusFilter> _Filters { get; set; }
        [Localize]
        public ObservableCollection<ProductModel> ProductList { get; set; }
       
        [Localize]
        public ObservableCollection<StatusFilter> StatusFilters { get; set; }

        int _ReportCount;

        public ReportsUiVM(ReportsUi view)
            :base(view)
        { 
            ProductList = new ObservableCollection<ProductModel>();

            _Filters = StatusFilter.CreateList();
            StatusFilters = new ObservableCollection<StatusFilter>(_Filters);

            this.Loaded += ReportsUiVM_Loaded;
            this.Unloaded += ReportsUiVM_Unloaded;

        }
        
        void ReportsUiVM_Unloaded(object sender, object eventArgs)
        {
            UiProperties.Current.IsoChanged -= IsoChanged;
            UiProperties.Current.IsoChanged -= Details_IsoChanged;
        }

        void ReportsUiVM_Loaded(object sender, object eventArgs)
        {
            HookIsoChanged();
            UiProperties.Current.IsoChanged += Details_IsoChanged;
        }

        void Details_IsoChanged(string iso)
        {

            foreach (var expandedDetail in _ExpandedDetails)
            {
                // Only details that have no DetailGrid are refreshed here.
                if (expandedDetail.Value.DetailGrid == null)
                {
                    expandedDetail.Value.UpdateDetailsForNewIso();
                }
            }

            this.OnPropertyChanged("DetailList");
            this.OnPropertyChanged("DetailGrid");

            using (DbLang dbLang = App.Current.Sdb.OpenDbLang())
            {
                foreach (var filter in this.StatusFilters)
                    filter.UpdateToolTip(iso, dbLang);
            }
        }

        /// <summary>
        /// The next id for a report whose details are expanded. An id of 0 marks a model that has
        /// none yet, so numbering starts at 1.
        /// </summary>
        int DetailIdCnt = 1;
        Dictionary<int, ReportModel> _ExpandedDetails = new Dictionary<int, ReportModel>(); 

        public ReportUiVM.DisplayTheItem ProductFilterChanged(bool addIfCount0 = false)
        {
            ProductList.Clear();
            _ReportCount = 0;
            var products = (AppUi.Current as AppUi3).ProductsViewUi.SelectedProductList(ProductsViewModel.ProductListFieldName.ShortName);
            var filters = _Filters.FindAll(p => p.IsChecked);
            foreach (var shortName in products)
            {
                var productSection = new ProductModel(shortName, filters);
                // With addIfCount0, a product with no matching reports still gets an empty
                // section.
                if (productSection.ReportList.Count > 0 || addIfCount0)
                {
                    _ReportCount += productSection.ReportList.Count;
                    ProductList.Add(productSection);
                }
            }
            // No products takes precedence over no reports. Both early returns skip the
            // ProductList notification and UpdateIsoText, even though the collection has already
            // been cleared.
            if (products.Count == 0)
                return ReportUiVM.DisplayTheItem.NoProducts;

            if (_ReportCount == 0 && !addIfCount0)
                return ReportUiVM.DisplayTheItem.NoReports;

            this.OnPropertyChanged("ProductList");
            UpdateIsoText();
            return ReportUiVM.DisplayTheItem.Reports;
        }
        
        public void Rpt_Expanded(Expander expander)
        {
            // The Tag is expected to carry the ReportModel; any other tag leaves the expander
            // untouched.
            ReportModel expanderModel = expander.Tag as ReportModel;
            if (expanderModel != null)
            {
                if (expanderModel.IsBodyRefreshed())
                {
                    OnPropertyChanged("KbList");
                    OnPropertyChanged("LineList");
                }

                // Registering the details also opens the nested DetailExpander, but only when the
                // model reports that its details were refreshed.
                if (Details_Expanded(expanderModel))
                {
                    Expander detailExpander = expander.FindName("DetailExpander") as Expander;
                    if (detailExpander != null)
                        detailExpander.IsExpanded = true;
                }

                UpdateIsoText();
            }                
        }
        
        public bool Details_Expanded(ReportModel model)
        {
            if (model != null)
            {
                if (model.Id == 0) 
                    model.Id = DetailIdCnt++;
                // Ids are assigned only once, so expanding the same report again finds the
                // existing entry instead of adding a duplicate.
                if (!_ExpandedDetails.ContainsKey(model.Id))
                    _ExpandedDetails.Add(model.Id, model);
                if (model.IsDetailsRefreshed())
                { 
                    OnPropertyChanged("DetailList");
                    OnPropertyChanged("DetailGrid");
                    return true;
                }
            }
            return false;
        }
        
        public void Details_Collapsed(ReportModel model)
        {
            if (model != null)
            {
                // A model with id 0 was never registered, so there is nothing to remove.
                if (model.Id != 0)
                {
                    if (_ExpandedDetails.ContainsKey(model.Id))
                        _ExpandedDetails.Remove(model.Id); 
                }
            }
        }

        public void CopyReportModelListToClipboard(ICollection<ReportModel> list)
        {
            StringBuilder clipBoardData = new StringBuilder();
            CopyReportModelListToClipboard(clipBoardData, list);            
            SdClipboard.SetData(DataFormats.Text, clipBoardData.ToString());
        }

        public void CopyReportAll()
        {
            StringBuilder clipBoardData = new StringBuilder();
            foreach (ProductModel p in ProductList)
                CopyReportModelListToClipboard(clipBoardData, p.ReportList);
            SdClipboard.SetData(DataFormats.Text, clipBoardData.ToString());
        }

        void CopyReportModelListToClipboard(StringBuilder clipBoardData, ICollection<ReportModel> list)
        {
            foreach (ReportModel rpt in list)
                rpt.CopyToClipboard(clipBoardData);
        }

        internal void CreateGrid(Grid grid, Style textWithReportStyle)
        {
            // A grid that already has rows has been built before, so it is not filled a second
            // time. The new MultiColGrid is not stored; its IsoChanged subscription keeps it
            // alive.
            if (grid.RowDefinitions.Count == 0)
            {
                RptTestMultipleCol test = grid.Tag as RptTestMultipleCol;
                new MultiColGrid(grid, textWithReportStyle, test);
            }
        }

        internal void FilterClicked()
        {
            var filters = _Filters.FindAll(p => p.IsChecked);
            foreach (ProductModel p in ProductList)
                p.StatusFiltersChanged(filters);

           this.OnPropertyChanged("ProductList");
            UpdateIsoText();
         }

        internal void Filter(SdRptTbl.StatusType status)
        {
            foreach (StatusFilter reportStatus in StatusFilters)
            {
                // Checks exactly one filter: Filter(Fail) leaves only the Fail filter checked and
                // unchecks every other.
                reportStatus.IsChecked = reportStatus.Status.Equals(status) ;
            }
            FilterClicked();
            OnPropertyChanged("StatusFilters");
        }
        
    }
}
