/*
 * Builds a localized, observable list of reports for one product, read from the report table and
 * keyed by the product's short name. One constructor filters by best-practice category and an
 * optional single status. The other filters by a set of statuses, reorders the result by a stored
 * report sequence and collects the distinct statuses that exist for the product.
 * StatusFiltersChanged reloads the list in place and raises a change notice so bound views
 * refresh. Each constructor runs Init before loading, because the loaders add to the ReportList
 * that Init creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Reports;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class ProductModel : NotifyPropertyChanged
    {
        #region Public Members

        public String ShortName { get; set; }

        public LtString Name { get; set; }

        public LtString CopyAllReportsForProductStr { get; set; }

        public LtString CopyAllReportsStr { get; set; }

        [Localize]
        public ObservableCollection<ReportModel> ReportList { get; set; }

        public LtString NoReportsAvailable { get; set; }

        /// <summary>
        /// Filled only by the status-filter constructor; after the other constructor it stays null.
        /// </summary>
        public List<StatusFilter> AvailStatuses { get; set; }

        #endregion Public Members

        #region Constructor

        /// <summary>
        /// reportType picks best-practice reports or all others; tabType limits the status unless
        /// it is Hidden.
        /// </summary>
        public ProductModel(String shortName, TabReportViewModel.TabType reportType, SdRptTbl.StatusType tabType)
        {
            ShortName = shortName;
            Init();
            GetReports(reportType, tabType);
        }

        /// <summary>
        /// Clears before reloading so reports are not listed twice; an empty or null filter list
        /// leaves ReportList empty.
        /// </summary>
        public void StatusFiltersChanged(List<StatusFilter> statusFilters)
        {
            ReportList.Clear();
            GetReports(statusFilters);
            OnPropertyChanged("ReportList");
        }

        public ProductModel(String shortName, List<StatusFilter> statusFilters)
        {
            ShortName = shortName;
            Init();
            GetReports(statusFilters);
            SetReportStatusAvailable();
        }
        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Display strings are set from localization keys; ReportList is created here, so this must
        /// run before either GetReports overload.
        /// </summary>
        private void Init()
        {
            SetName();
            CopyAllReportsForProductStr = "CopyAllReportsForProduct_LT";
            CopyAllReportsStr = "CopyAllReports_LT";
            NoReportsAvailable = "NoReportsAvail_LT";
            ReportList = new ObservableCollection<ReportModel>();
        }

        private void SetName()
        {
            using (DbLang dbLang = App.Current.Sdb.OpenDbLang())
            {
                Name = new LtString(SdProd.GetName(dbLang, ShortName), App.Current.Iso, dbLang);
            }
        }

        /// <summary>
        /// Builds the query for this product, runs it and wraps each row as a ReportModel; any
        /// exception is reported through ExceptionCaught, and ReportList may then be only partly
        /// filled.
        /// </summary>
        private void GetReports(TabReportViewModel.TabType reportType, SdRptTbl.StatusType tabType)
        {
            using (DbLang dbLang = App.Current.Sdb.OpenDbLang())
            {
                try
                {
                    Sql sql = new Sql(dbLang, SdRptTbl.ToString());
                    sql.Where.And(SdRptTbl.ForProductFK, SqlWhere.Operator.e, ShortName);
                    // BestPractice selects category equal to BestPractice, and any other tab type
                    // selects every other category.
                    SqlWhere.Operator op = (reportType == TabReportViewModel.TabType.BestPractice) ?
                        SqlWhere.Operator.e : SqlWhere.Operator.ne;
                    sql.Where.And(SdRptTbl.CategoryI, op, (int)ProdScan.CategoryType.BestPractice);

                    // Hidden acts as "any status" here, so no status condition is added.
                    if (tabType != SdRptTbl.StatusType.Hidden)
                    {
                        sql.Where.And(SdRptTbl.StatusI, SqlWhere.Operator.e, (int)tabType);
                    }
                    // Reports with a higher status value come first.
                    sql.AddOrderBy(SdRptTbl.StatusI, Sql.OrderBy.Descending);
                    List<SdRpt> sdRptList = TableRow<SdRpt, SdRptTbl>.LookupList(sql) as List<SdRpt>;

                    foreach (var sdRpt in sdRptList)
                    {
                        AddReportModel(sdRpt, dbLang);
                    }                    
                }
                catch (Exception ex)
                {
                    new ExceptionCaught(new ObjectName(), ex);
                }
            }
        }

        /// <summary>
        /// Status conditions are ORed together and ANDed with the product condition, so a report
        /// matches if it has any selected status.
        /// </summary>
        private void GetReports(System.Collections.Generic.List<StatusFilter> statusFilters)
        {
            // With no filters no query is made, and ReportList keeps whatever it held.
            if (statusFilters != null && statusFilters.Count > 0)
            {
                using (DbLang dbLang = App.Current.Sdb.OpenDbLang())
                {
                    try
                    {
                        Sql sql = new Sql(dbLang, SdRptTbl.ToString());
                        sql.Where.And(SdRptTbl.ForProductFK, SqlWhere.Operator.e, ShortName);
                        SqlWhere sqlWithOr = new SqlWhere();
                        foreach (StatusFilter sFilter in statusFilters)
                        {
                            sqlWithOr.Or(SdRptTbl.StatusI, SqlWhere.Operator.e, (int)sFilter.Status);
                        }
                        sql.Where.And(sqlWithOr);
                        sql.AddOrderBy(SdRptTbl.StatusI, Sql.OrderBy.Descending);
                        List<SdRpt> sdRptList = TableRow<SdRpt, SdRptTbl>.LookupList(sql) as List<SdRpt>;

                        // Loads the stored report sequence objects; when several rows match,
                        // rptSeq ends up as the last one looked up.
                        var SdVarClassList = TableRow<SdVarClass, SdVarClassTbl>.LookupList(dbLang, new SqlWhere("Source='Alvovio.Diag.Reports.ReportSequence'"));
                        ReportSequence rptSeq = null;
                        if (SdVarClassList != null && SdVarClassList.Count > 0)
                        {
                            foreach (SdVarClass sdCls in SdVarClassList)
                            {
                                rptSeq = (ReportSequence)SdVarClass.Lookup(dbLang, sdCls.RowId, App.Current.ExecutionDir);
                                if (rptSeq.SequenceList != null && rptSeq.SequenceList.Count > 0)
                                {
                                    // Orders entries by ascending ReportSeqId and moves entries
                                    // with id 0 toward the end; for ids 3, 0, 1 the order becomes
                                    // 1, 3, 0.
                                    rptSeq.SequenceList.Sort(
                                        delegate(Reports.Products x, Reports.Products y)
                                        {
                                            if (x.ReportSeqId == 0)
                                            {
                                                return 1;
                                            }
                                            if (y.ReportSeqId == 0)
                                            {
                                                return -1;
                                            }
                                            return x.ReportSeqId.CompareTo(y.ReportSeqId);
                                        }
                                    );
                                }
                            }
                        }
                        // Without a sequence, an empty ReportSequence stands in; if its list is
                        // null, SortedReport keeps the query order.
                        var SortedSdRptList = SortedReport(sdRptList, (rptSeq ?? new ReportSequence()).SequenceList);
                        foreach (var sdRpt in SortedSdRptList)
                        {
                            AddReportModel(sdRpt, dbLang);
                        }
                    }
                    catch (Exception ex)
                    {
                        new ExceptionCaught(new ObjectName(), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Moves matched reports from sdRptList into the result in sequence order, then appends the
        /// unmatched rest in their query order; the input list is changed by this.
        /// </summary>
        private List<SdRpt> SortedReport(List<SdRpt> sdRptList, List<Reports.Products> lstRep)
        {
            if (lstRep == null)
            {
                return sdRptList;
            }

            List<SdRpt> lstReportToDisplay = new List<SdRpt>();
            foreach (var prd in lstRep)
            {

                // Takes the first report whose Source contains the entry's name, ignoring case;
                // entries with id 0 or less never match. For sequence A(1), B(2) and reports
                // sourced X, B, A, the result is A, B, X.
                SdRpt sdRpt = sdRptList.Find(x => SdString.Contains(x.Source.ToString(), prd.ReportName, StringComparison.OrdinalIgnoreCase) && prd.ReportSeqId > 0);
                if (sdRpt != null)
                {
                    lstReportToDisplay.Add(sdRpt);
                    sdRptList.Remove(sdRpt);
                }
            }
            // Reports not named in the sequence keep their status-descending order at the end.
            if (sdRptList.Count > 0)
            {
                foreach (var rpt in sdRptList)
                {
                    lstReportToDisplay.Add(rpt);
                }
            }
            return lstReportToDisplay;
        }
        /// <summary>
        /// Passes this model as the report's parent; the title is localized with the current ISO
        /// language.
        /// </summary>
        private void AddReportModel(SdRpt sdRpt, DbLang dblang)
        {
            ReportModel report = new ReportModel(this, sdRpt.Status, sdRpt.RptInfoRowId);
            report.Title = new LtString(sdRpt.Title, App.Current.Iso, dblang);
            report.Source = sdRpt.Source;
            ReportList.Add(report);
        }

        /// <summary>
        /// Forwards the language change to each report already in ReportList.
        /// </summary>
        public void SetTranslation(String isoLang, DbLang dbLang)
        {
            foreach (ReportModel report in ReportList)
            {
                report.SetTranslation(isoLang, dbLang);
            }
        }

        /// <summary>
        /// Queries the distinct status values for this product and turns each into a StatusFilter.
        /// A DbException is ignored, so AvailStatuses can be empty or partly filled.
        /// </summary>
        private void SetReportStatusAvailable()
        {
            AvailStatuses = new List<StatusFilter>();
            using (DbLang dbLang = App.Current.Sdb.OpenDbLang())
            {
                try
                {
                    Sql sql = new Sql(dbLang, SdRptTbl.ToString());
                    sql.Where.And(SdRptTbl.ForProductFK, SqlWhere.Operator.e, ShortName);
                    sql.AddFieldKeyword(SdRptTbl.StatusI, Sql.Keyword.Distinct);
                    DataTable dt = sql.ExecuteRows(0);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The single selected column holds the status value and is cast directly
                        // to StatusType.
                        AvailStatuses.Add(new StatusFilter((SdRptTbl.StatusType)dr.ItemArray[0]));
                    }
                }
                catch (DbException) { }
            }
        }

        #endregion Private Methods
    }
}
