/*
 * Holds one status tab of a report view: its status, its translated header and the number of
 * matching rows. The header is a translation key taken from a static map from status to key, one
 * map for Report and one for BestPractice, and it is translated when the tab is constructed.
 * GetCount queries SdRptTbl by category and status, and UpdateCount stores that number and raises
 * its change.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using Alvovio.Diag.Tables;
    using App = Alvovio.Diag.Framework.App;
    using Db = Alvovio.Diag.Framework.Db;
    using Product = Alvovio.Diag.Product;
    using SdStatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;
    using WhereOp = Alvovio.Diag.Framework.SqlWhere.Operator;

    /// <summary>
    /// Data model for Tabs
    /// </summary>
    [Localize]
    public class TabReportModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Numbered 0 to 4 in the order TabReportViewModel creates its tabs; All's value serves
        /// there as the index of the last tab.
        /// </summary>
        public enum Type
        {
            Error = 0,
            Warning,
            NoData,
            Ok,
            All
        }

        private static Dictionary<SdStatusType, string> _ReportHeader;
        private static Dictionary<SdStatusType, string> _BestPracticeHeader;

        #region Public Properties

        /// <summary>
        /// Gets or sets Type
        /// </summary>
        public SdStatusType TabType { get; set; }

        /// <summary>
        /// Gets or sets ReportType
        /// </summary>
        public TabReportViewModel.TabType ReportType { get; set; }

        /// <summary>
        /// Gets or sets Header
        /// </summary>
        public LtString Header { get; set; }

        /// <summary>
        /// Gets or sets TotalCount
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// Gets or sets ProducList
        /// </summary>
        [Localize]
        public ObservableCollection<ProductModel> ProductList { get; set; }

        public TabReportModel TabReportModelObj => this;

        public TabReportViewModel ParentVM { get; set; }

        #endregion Public Properties

        #region Constructors

        public TabReportModel()
            : base()
        {
            ProductList = new ObservableCollection<ProductModel>();
        }

        /// <summary>
        /// ReportType and TabType are set before SetHeader and UpdateCount, which both read them.
        /// </summary>
        public TabReportModel(TabReportViewModel parentVM, SdStatusType tabType, TabReportViewModel.TabType reportType)
            : this()
        {
            this.ParentVM = parentVM;
            TabType = tabType;
            ReportType = reportType;
            SetHeader();
            UpdateCount();
        }

        static TabReportModel()
        {
            _ReportHeader = new Dictionary<SdStatusType, string>
            {
                {SdStatusType.Error, "Error_LT"},
                {SdStatusType.Alert, "Warning_LT"},
                {SdStatusType.NoData, "NoData_LT"},
                {SdStatusType.Ok, "Ok_LT"},
                {SdStatusType.All, ""}
            };

            _BestPracticeHeader = new Dictionary<SdStatusType, string>
            {
                {SdStatusType.Error, "NotRecommended_LT"},
                {SdStatusType.Alert, "NotCompliant_LT"},
                {SdStatusType.NoData, "NoData_LT"},
                {SdStatusType.Ok, "Compliant_LT"},
                {SdStatusType.All, ""}
            };
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Updates the Count in the header
        /// </summary>
        public void UpdateCount()
        {
            // TotalCount has no change notification of its own, so the event is raised here.
            this.TotalCount = GetCount(new ObjectName(),ReportType, TabType);
            OnPropertyChanged("TotalCount");
        }

        /// <summary>
        /// Uses the BestPractice map for every kind but Report. A status missing from the chosen
        /// map falls back to the NoData key.
        /// </summary>
        public static string GetStatusStr(TabReportViewModel.TabType reportType, SdStatusType status)
        {
            var stringDictionary = reportType == TabReportViewModel.TabType.Report ? _ReportHeader : _BestPracticeHeader;
            string strValue;

            if (!stringDictionary.TryGetValue(status, out strValue))
            {
                strValue = stringDictionary[SdStatusType.NoData];
            }

            return strValue;
        }

        #endregion Public Methods

        #region Private Methods
        private void SetHeader()
        {
            string strValue = GetStatusStr(ReportType, TabType);

            // The translation database is opened only while Header is built and is disposed when
            // the using block ends.
            using (DbLang translations = App.Current.OpenDbLang(TranslationContext.User))
            {
                Header = new LtString(strValue, App.Current.Iso, translations);
            }
        }
        /// <summary>
        /// Counts SdRptTbl rows whose category equals 7 for BestPractice, or differs from 7 for
        /// Report. A DbException gives 0; other exceptions reach the caller.
        /// </summary>
        public static int GetCount(ObjectName objectName, TabReportViewModel.TabType reportType, SdStatusType tabType)
        {
            int count = 0;
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    var select = new Sql<SdRptTbl>(db);
                    WhereOp comparator = reportType == TabReportViewModel.TabType.BestPractice ? WhereOp.Equal : WhereOp.NotEqual;
                    select.Where.And(SdRptTbl.CategoryI, comparator, 7);
                    // All adds no status condition, so that tab counts every row of the chosen
                    // category.
                    if ((int)tabType != (int)SdStatusType.All)
                    {
                        select.Where.And(SdRptTbl.StatusI, WhereOp.Equal, (int)tabType);
                    }

                    count = select.RowCount();
                }
                catch (DbException)
                {
                    // return 0
                }
            }

            return count;
        }
        #endregion Private Methods
    }
}
