/*
 * Shows stored diagnostic reports grouped by product, with checkbox filters for product, category
 * and status, and copies report text to the clipboard. Reload reads report rows and sequence
 * records from the database, groups and sorts them into ReportCollection items, then rebuilds the
 * filter lists and applies them. A static _Valid flag, shared by every instance, lets Reload skip
 * all of this until Invalidate is called. Each filter's Checked or Unchecked event calls
 * ApplyFilters, which sets IsVisible on collections and reports without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows.Input;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reports;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public class ReportPage : NavBarPage
    {
        public const string Name = "Report_LT";
        /// <summary>
        /// Static, so one Invalidate call marks the data stale for every ReportPage instance;
        /// Reload sets it only after a full rebuild has run.
        /// </summary>
        private static bool _Valid;

        /// <summary>
        /// One entry per product that has report rows; Reload clears and refills this same
        /// collection rather than replacing it, so anything bound to ReportsByProduct keeps the
        /// same object.
        /// </summary>
        private readonly ObservableCollection<ReportCollection> _ReportsByProduct = new ObservableCollection<ReportCollection>();

        private ReportPageUi _Ui;

        public ReportPage()
        {
            base.Name = Name;
            Invalidate(); // a new page holds no reports yet: it loads them when it shows

            var ui = new ReportPageUi();
            // The page itself is the DataContext, so bindings in ReportPageUi resolve against this
            // page's public properties and commands.
            ui.DataContext = this;

            PageContent = _Ui = ui;

            // Data is read when the control loads, not in the constructor; on later Loaded events
            // Reload returns at once while _Valid holds, so the current filters are kept.
            _Ui.Loaded += _Ui_Loaded;
        }

        /// <summary>
        /// Reports of one product plus the product's display name; its copy command and filter step
        /// work on this product's list only.
        /// </summary>
        public class ReportCollection : NotifyPropertyChanged
        {
            public string ProductDisplayName { get; set; }
            public List<ReportData> Reports { get; set; }


            /// <summary>
            /// Both translation databases are opened and disposed inside the work delegate, and the
            /// completion callback puts the returned text on the clipboard.
            /// </summary>
            void CopyReports(object o)
            {
                //generating the report text may take a while, thus show a spinner overlay
                SpinnerOverlayVM spinner = new SpinnerOverlayVM();
                AppUi3.Current.QueueOverlay(spinner);

                SdBackgroundWorker.Do(delegate(BackgroundWorker bw)
                {

                    using (DbLang local = App.Current.OpenDbLang(TranslationContext.Local))
                    using (DbLang raw = App.Current.OpenDbLang(TranslationContext.Raw))
                    {
                        return GetReportText(local, raw);
                    }

                }, e =>
                {
                    // The finally closes the spinner even when reading e.Result or setting the
                    // clipboard throws, so a failure here does not leave the overlay open.
                    try
                    {
                        SdClipboard.SetText(e.Result.ToString());
                    }
                    finally
                    {
                        AppUi3.Current.CloseOverlay(spinner);
                    }
                });
            }

            /// <summary>
            /// Each read returns a new RelayCommand bound to this product's CopyReports.
            /// </summary>
            public ICommand CopyAllForProductCmd
            {
                get { return new RelayCommand(CopyReports); }
            }

            /// <summary>
            /// Takes the text of every report in Reports, visible or filtered out, and passes each
            /// to AppendDelimited together with the page's Separator.
            /// </summary>
            internal string GetReportText(DbLang local, DbLang sdb)
            {
                StringBuilder builder = new StringBuilder();

                foreach (ReportData report in Reports)
                {
                    builder.AppendDelimited(report.GetReportText(local, sdb), Separator);
                }

                return builder.ToString();
            }

            private bool _IsVisible;
            public bool IsVisible
            {
                get { return _IsVisible; }
                set
                {
                    // Notifies only on a real change, so running ApplyFilter over every product
                    // raises nothing for products whose visibility stays the same.
                    if (_IsVisible != value)
                    {
                        _IsVisible = value;
                        OnPropertyChanged("IsVisible");
                    }
                }
            }

            /// <summary>
            /// Returns whether at least one report of this product passes. When the display name is
            /// not in products, the reports' own IsVisible flags are left as they were and only the
            /// collection is hidden. Example: products {A}, categories {HealthCheck}, statuses
            /// {Error}; for A with an Error HealthCheck report and a Problem report, the first
            /// becomes visible, the second hidden, and the result is true.
            /// </summary>
            internal bool ApplyFilter(Set<string> products, Set<ProdScan.CategoryType> categories,
                Set<SdRptTbl.StatusType> statuses)
            {
                bool visible = false;

                if (products.Contains(ProductDisplayName))
                {
                    //show the filtered reports only 
                    foreach (ReportData report in Reports)
                    {
                        if (categories.Contains(report.Category) && statuses.Contains(report.Status))
                        {
                            report.IsVisible = true;
                            visible = true;
                        }
                        else
                        {
                            report.IsVisible = false;
                        }
                    }
                }

                IsVisible = visible;
                return IsVisible;
            }
        }

        /// <summary>
        /// Presets the filters for an incoming command: null checks every filter; "PS|" plus a
        /// product short name keeps only that product, all statuses and the CreateSupportPackage
        /// category; any other text is parsed as a StatusType name, so "Error" leaves only the
        /// Error status checked.
        /// </summary>
        public override void ExecuteSubcommand(string command)
        {
            try
            {
                if (command == null)
                {
                    ResetFilters();
                    return;
                }
                if (command.StartsWith("PS|"))
                {
                    // Substring(3) drops the three-character "PS|" prefix; product filters compare
                    // display names, so the short name is translated before building the
                    // predicate.
                    string shortname = command.Substring(3);
                    string displayname = GetProductDisplayName(shortname);

                    SetFilters(product => displayname == product,
                        status => true,
                        category => category == ProdScan.CategoryType.CreateSupportPackage);
                }
                else
                {
                    // This Enum.Parse overload is case-sensitive and throws for a name that is not
                    // a member, which the catch absorbs, so the checkboxes stay as they were.
                    SdRptTbl.StatusType filterstatus = (SdRptTbl.StatusType) Enum.Parse(typeof(SdRptTbl.StatusType),
                        command);
                    SetFilters(product => true, status => status == filterstatus, category => true);
                }
            }
            catch
            {
                // any exceptions should silently fail and still navigate to the Report page
            }
        }

        /// <summary>
        /// Resolves a short name in three steps: the loaded product plugins, then the product table
        /// through SdProd.GetName, and finally the short name itself; an exception at any step
        /// moves to the next, so a string is always returned.
        /// </summary>
        private string GetProductDisplayName(string product_shortname)
        {
            try
            {
                return App.Current.ProductPlugins[product_shortname].DisplayName;
            }
            catch
            {
                //if our known list doesn't have it, fall back to the database, if we have it.
                try
                {
                    using (Db db = App.Current.Sdb.OpenDb())
                    {
                        return SdProd.GetName(db, product_shortname);
                    }
                }
                catch
                {
                    //if we've gotten here, fall back to the short name.
                    return product_shortname;
                }
            }
        }

        /// <summary>
        /// Reload runs first because, when it rebuilds, PopulateFilters creates new filters that
        /// all start checked; the predicates must be applied after that. Each predicate then
        /// decides one list's checkboxes, and each Checked or Unchecked event that fires re-runs
        /// ApplyFilters.
        /// </summary>
        private void SetFilters(Predicate<string> productfilter, Predicate<SdRptTbl.StatusType> statusfilter,
            Predicate<ProdScan.CategoryType> categoryfilter)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                Reload(db);
            }

            // Product filters are matched by display name, which is why ExecuteSubcommand converts
            // the short name before calling here.
            foreach (ReportProductFilter filter in ProductFilters)
            {
                filter.IsChecked = productfilter(filter.DisplayName);
            }
            foreach (ReportStatusFilter filter in ReportStatusFilters)
            {
                filter.IsChecked = statusfilter(filter.Status);
            }
            foreach (ReportCategoryFilter filter in ReportTypeFilters)
            {
                filter.IsChecked = categoryfilter(filter.Category);
            }
        }

        private void ResetFilters()
        {
            // Records whether any checkbox was moved from false or null to true.
            bool query = false;
            foreach (
                ReportFilter filter in
                    MergeLists(ProductFilters, ReportStatusFilters, ReportTypeFilters))
            {
                if (filter.IsChecked != true)
                {
                    filter.IsChecked = true;
                    query = true;
                }
            }

            //if all the filters were enabled, then the default state already exists
            //and executing the query again would just be wasted effort.
            if (query)
            {
                // Reload returns at once while _Valid is set, so this rebuilds only after
                // Invalidate; the visible reports otherwise change through the filters' Checked
                // handlers.
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    Reload(db);
                }
            }
        }

        /// <summary>
        /// Lazily yields the three lists in order as one sequence of the shared ReportFilter base,
        /// so ResetFilters loops once; each list is taken with its own element type.
        /// </summary>
        private IEnumerable<ReportFilter> MergeLists<T, U, V>(IEnumerable<T> a, IEnumerable<U> b, IEnumerable<V> c)
            where T : ReportFilter where U : ReportFilter where V : ReportFilter
        {
            foreach (T item in a)
                yield return item;
            foreach (U item in b)
                yield return item;
            foreach (V item in c)
                yield return item;
        }

        /// <summary>
        /// Only clears the flag; nothing reloads until the next Reload call, from a Loaded event or
        /// from SetFilters.
        /// </summary>
        public static void Invalidate()
        {
            _Valid = false;
        }

        public ObservableCollection<ReportCollection> ReportsByProduct
        {
            get { return _ReportsByProduct; }
        }

        private void _Ui_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                Reload(db);
            }
        }

        private void Reload(Db db)
        {
            //if data isn't valid anymore, then build new data.
            //if data is still valid, well, do nothing.
            //this allows forward and back buttons to not reload the UI, etc.
            if (_Valid)
                return;

            // Passed to each ReportData constructor; the resulting Sequence values drive the sort
            // below.
            Dictionary<string, Dictionary<string, int>> reportsequence = GetReportSequence(db);

            // Groups rows by ForProduct; each key's list of ReportData becomes one
            // ReportCollection below.
            DictionaryList<string, ReportData> temp = new DictionaryList<string, ReportData>();
            //each row of SdRpt here represents a potential variety of a report running based on what was
            //used as its follow-up, and/or products that were selected.
            foreach (SdRpt sdrpt in SdRpt.LookupList(db))
            {
                temp.Add(sdrpt.ForProduct, new ReportData(sdrpt, reportsequence));
            }

            // Cleared only after every row has been read, so an exception while reading leaves the
            // previous collections in place and _Valid false.
            ReportsByProduct.Clear();
            //after loading the data, sort each of the report lists before constructing new ReportCollections
            //(each of which is an exact mirror of the data read from temp)
            foreach (KeyValuePair<string, List<ReportData>> pair in temp)
            {
                // Sorts in place the very list the new collection keeps as Reports, so the
                // collection holds the sorted order.
                pair.Value.Sort(CompareReportStatus);
                ReportsByProduct.Add(new ReportCollection
                {
                    //the product displayed in the Report page should be the same as displayed
                    //in Problem Noted tooltips
                    ProductDisplayName = AppUi3.GetSavedProductDisplayName(pair.Key),
                    Reports = pair.Value,
                });
            }

            // PopulateFilters reads the refilled ReportsByProduct and replaces every filter list
            // with new checked filters, then ApplyFilters sets visibility from them; earlier
            // checkbox choices do not survive a rebuild.
            PopulateFilters();
            ApplyFilters();

            // Set last, so if anything above throws, the next Loaded event or SetFilters call
            // tries the rebuild again.
            _Valid = true;
        }

        /// <summary>
        /// Returns product name to a map of report name to sequence id. Rows whose object cannot be
        /// read or used are skipped by the inner catch; a failure in the query returns what was
        /// gathered so far, so callers always get a map, possibly empty.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> GetReportSequence(Db db)
        {
            //build a mini index first in the form of a dictionary-
            //key-> productname
            //value->{ reportname->sequenceid }
            Dictionary<string, Dictionary<string, int>> map = new Dictionary<string, Dictionary<string, int>>();

            try
            {
                //recall that there is a single row describing what reports ran, and that row
                //may hold multiple ProductName/ReportName pairs (keyed to the same sequence id).
                SqlWhere wh =
                    new SqlWhere().And(
                        SdVarClassTbl.Source, SqlWhere.Operator.Equals,
                        "Alvovio.Diag.Reports.ReportSequence");

                foreach (SdVarClass row in SdVarClass.LookupList(db, wh))
                {
                    try
                    {
                        // The cast throws when the stored object is another type, and the empty
                        // catch below then skips just this row.
                        ReportSequence sequence = (ReportSequence) row.GetObject(App.Current.ExecutionDir);

                        foreach (Reports.Products report in sequence.SequenceList)
                        {
                            AddToDictionary(map, report);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                return map;
            }

            return map;
        }

        /// <summary>
        /// Creates the inner map the first time a product appears; a later entry with the same
        /// product and report name overwrites the earlier id, so the last one read wins.
        /// </summary>
        private void AddToDictionary(Dictionary<string, Dictionary<string, int>> dict, Reports.Products report)
        {
            Dictionary<string, int> inner;
            if (!dict.TryGetValue(report.ProductName, out inner))
            {
                inner = new Dictionary<string, int>();
                dict[report.ProductName] = inner;
            }

            inner[report.ReportName] = report.ReportSeqId;
        }

        /// <summary>
        /// Example: equal sequences, a is Error (4) and b is Problem (3); 4.CompareTo(3) is 1,
        /// negated to -1, so a sorts first. Two different statuses that both map to 1 compare as 0,
        /// and since List.Sort is not stable, reports comparing equal may come out in any order.
        /// </summary>
        private int CompareReportStatus(ReportData a, ReportData b)
        {
            //order by sequence first, then by status priority (highest priority first).
            int intval = a.Sequence.CompareTo(b.Sequence);
            if (intval != 0)
                return intval;

            if (a.Status == b.Status)
                return 0;

            return -(GetStatusPriority(a.Status).CompareTo(GetStatusPriority(b.Status)));
        }

        //when sorting report statuses, it has seemed useful to place error messages/problems
        //at the front of the grid
        //so each status gets a priority value.
        private int GetStatusPriority(SdRptTbl.StatusType status)
        {
            // Interrupted gets 0, below the default of 1, so interrupted reports sort after every
            // status not listed here.
            switch (status)
            {
                    case SdRptTbl.StatusType.Error:
                    return 4;
                    case SdRptTbl.StatusType.Problem:
                    return 3;
                    case SdRptTbl.StatusType.Degraded:
                    return 2;
                    case SdRptTbl.StatusType.Interrupted:
                    return 0;
                default:
                    return 1;
            }
        }


        /// <summary>
        /// Collects the distinct product names, categories and statuses in ReportsByProduct and
        /// creates one checked filter per value, each wired back to this page. Product and category
        /// filters follow the order the Set enumerates them; status filters use the fixed order
        /// below.
        /// </summary>
        private void PopulateFilters()
        {
            Set<ProdScan.CategoryType> categories = new Set<ProdScan.CategoryType>();
            Set<SdRptTbl.StatusType> statuses = new Set<SdRptTbl.StatusType>();
            Set<string> products = new Set<string>();

            //build a set from each of the different filters so that we know what we should
            //add to the filtering checkbox boxes
            foreach (ReportCollection productcollection in ReportsByProduct)
            {
                foreach (ReportData data in productcollection.Reports)
                {
                    //this uses the display name of the product from the ReportCollection, not ones from
                    //rehashing the reportdata
                    products.Add(productcollection.ProductDisplayName);
                    categories.Add(data.Category);
                    statuses.Add(data.Status);
                }
            }

            //for each item in the set, build up the combo boxes that will eventually
            //display the checkboxes.
            List<ReportProductFilter> productfilters = new List<ReportProductFilter>();
            foreach (string product in products)
            {
                productfilters.Add(new ReportProductFilter(product, this));
            }
            ProductFilters = productfilters;

            List<ReportCategoryFilter> categoryfilter = new List<ReportCategoryFilter>();
            foreach (ProdScan.CategoryType category in categories)
            {
                categoryfilter.Add(new ReportCategoryFilter(category, this));
            }
            ReportTypeFilters = categoryfilter;

            // Status filters are added in a fixed order, Error, Problem, Degraded, Interrupted,
            // then every other status the reports have, so each report has its checkbox.
            List<ReportStatusFilter> statusfilter = new List<ReportStatusFilter>();
            if (statuses.Contains(SdRptTbl.StatusType.Error))
            {
                statusfilter.Add(new ReportStatusFilter(SdRptTbl.StatusType.Error, this));
            }
            if (statuses.Contains(SdRptTbl.StatusType.Problem))
            {
                statusfilter.Add(new ReportStatusFilter(SdRptTbl.StatusType.Problem, this));
            }
            if (statuses.Contains(SdRptTbl.StatusType.Degraded))
            {
                statusfilter.Add(new ReportStatusFilter(SdRptTbl.StatusType.Degraded, this));
            }
            if (statuses.Contains(SdRptTbl.StatusType.Interrupted))
            {
                statusfilter.Add(new ReportStatusFilter(SdRptTbl.StatusType.Interrupted, this));
            }
            // Example: with Problem, Error and one other status X present, the list becomes Error,
            // Problem, X.
            foreach (SdRptTbl.StatusType status in statuses)
                if (!statusfilter.TrueForAny(filter => filter.Status == status))
                    statusfilter.Add(new ReportStatusFilter(status, this));
            ReportStatusFilters = statusfilter;
        }

        /// <summary>
        /// Only checked filters pass.
        /// </summary>
        private void ApplyFilters()
        {
            // Only filters whose IsChecked is exactly true count, so an indeterminate null acts as
            // unchecked. An empty set hides everything of that kind: unchecking every status
            // leaves no report visible and sets IsEmpty.
            Set<string> products = new Set<string>();
            foreach (ReportProductFilter productfilter in ProductFilters)
            {
                if (productfilter.IsChecked == true)
                {
                    products.Add(productfilter.DisplayName);
                }
            }
            Set<ProdScan.CategoryType> categories = new Set<ProdScan.CategoryType>();
            foreach (ReportCategoryFilter categoryfilter in ReportTypeFilters)
            {
                if (categoryfilter.IsChecked == true)
                {
                    categories.Add(categoryfilter.Category);
                }
            }
            Set<SdRptTbl.StatusType> statuses = new Set<SdRptTbl.StatusType>();
            foreach (ReportStatusFilter statusfilter in ReportStatusFilters)
            {
                if (statusfilter.IsChecked == true)
                {
                    statuses.Add(statusfilter.Status);
                }
            }

            //apply the filtering by examining each report, one by one,
            //while note any products that end up having no reports displayed as a result.
            bool any = false;
            // The non-short-circuiting |= runs ApplyFilter on every collection, so products that
            // turn empty also get IsVisible false; any ends true if at least one product shows a
            // report.
            foreach (ReportCollection collection in ReportsByProduct)
            {
                //we don't want to break out of the loop
                //as soon as the first item in the collection becomes visible, because we're still
                //accumulating reports we need to apply filtering to.
                any |= collection.ApplyFilter(products, categories, statuses);
            }

            //apply Empty message if the product went empty because of filtering choices.
            IsEmpty = !any;
            // AreFiltersApplied is computed from the checkbox states that may just have changed,
            // so its notification is raised here by hand.
            OnPropertyChanged("AreFiltersApplied");
        }

        private bool _IsEmpty;

        public bool IsEmpty
        {
            get { return _IsEmpty; }
            // Notifies on every set, even when the value is unchanged, unlike
            // ReportCollection.IsVisible.
            set
            {
                _IsEmpty = value;
                OnPropertyChanged("IsEmpty");
            }
        }

        private List<ReportProductFilter> _ProductFilters;

        public List<ReportProductFilter> ProductFilters
        {
            get { return _ProductFilters; }
            // Also notifies the matching visibility property, which is computed from the list's
            // count; the other two filter list setters do the same.
            set
            {
                _ProductFilters = value;
                OnPropertyChanged("ProductFilters");
                OnPropertyChanged("IsProductFilterVisible");
            }
        }

        private List<ReportCategoryFilter> _ReportTypeFilters;

        public List<ReportCategoryFilter> ReportTypeFilters
        {
            get { return _ReportTypeFilters; }
            set
            {
                _ReportTypeFilters = value;
                OnPropertyChanged("ReportTypeFilters");
                OnPropertyChanged("IsReportTypeFilterVisible");
            }
        }

        private List<ReportStatusFilter> _ReportStatusFilters;

        public List<ReportStatusFilter> ReportStatusFilters
        {
            get { return _ReportStatusFilters; }
            set
            {
                _ReportStatusFilters = value;
                OnPropertyChanged("ReportStatusFilters");
                OnPropertyChanged("IsReportStatusFilterVisible");
            }
        }

        /// <summary>
        /// A filter group is shown only when it offers more than one choice; a null list, before
        /// the first Reload, also hides it.
        /// </summary>
        public bool IsProductFilterVisible
        {
            get { return _ProductFilters != null && _ProductFilters.Count > 1; }
        }

        public bool IsReportTypeFilterVisible
        {
            get { return _ReportTypeFilters != null && _ReportTypeFilters.Count > 1; }
        }

        public bool IsReportStatusFilterVisible
        {
            get { return _ReportStatusFilters != null && _ReportStatusFilters.Count > 1; }
        }

        /// <summary>
        /// Computed from the category and status groups only, the product group does not affect the
        /// sidebar; the attribute names the properties it is derived from.
        /// </summary>
        [DependsOn("IsReportTypeFilterVisible", "IsReportStatusFilterVisible")]
        public bool IsSidebarVisible
        {
            get { return IsReportTypeFilterVisible || IsReportStatusFilterVisible; }
        }

        /// <summary>
        /// Same flow as ReportCollection.CopyReports but over every product: spinner queued, text
        /// built in the work delegate from the local and raw translation databases, clipboard set
        /// and spinner closed on completion.
        /// </summary>
        void CopyReports(object o)
        {
            //generating the report text may take a while, thus show a spinner overlay
            SpinnerOverlayVM spinner = new SpinnerOverlayVM();
            AppUi3.Current.QueueOverlay(spinner);

            SdBackgroundWorker.Do(delegate(BackgroundWorker bw)
            {

                using (DbLang local = App.Current.OpenDbLang(TranslationContext.Local))
                using (DbLang raw = App.Current.OpenDbLang(TranslationContext.Raw))
                {
                    return GetReportText(local, raw);                
                }

            }, e =>
            {
                try
                {
                    SdClipboard.SetText(e.Result.ToString());
                }
                finally
                {
                    AppUi3.Current.CloseOverlay(spinner);
                }
            });
        }

        /// <summary>
        /// Each read returns a new RelayCommand bound to the page-wide copy.
        /// </summary>
        public ICommand CopyAllCmd
        {
            get { return new RelayCommand(CopyReports); }
        }

        /// <summary>
        /// A line break, a row of = characters, a line break and a blank line; passed to
        /// AppendDelimited both here and in ReportCollection.
        /// </summary>
        internal static string Separator = Environment.NewLine +
                                           "====================================================================================================" + Environment.NewLine +
                                           Environment.NewLine;

        /// <summary>
        /// Concatenates each product's text, including products currently hidden by filters, since
        /// it iterates all of ReportsByProduct.
        /// </summary>
        string GetReportText(DbLang local, DbLang sdb)
        {
            StringBuilder builder = new StringBuilder();

            foreach (ReportCollection collection in ReportsByProduct)
            {
                builder.AppendDelimited(collection.GetReportText(local, sdb), Separator);
            }

            return builder.ToString();
        }

        /// <summary>
        /// True when any filter in any of the three lists is unchecked or indeterminate; null lists
        /// are skipped, so before the first Reload this returns false. Example: one status
        /// unchecked gives true even if no report has that status hidden.
        /// </summary>
        public bool AreFiltersApplied
        {
            get
            {
                if (ProductFilters != null && ProductFilters.TrueForAny(filter => (filter.IsChecked == false || filter.IsChecked == null)))
                {
                    return true;
                }
                if (ReportTypeFilters != null && ReportTypeFilters.TrueForAny(filter => (filter.IsChecked == false || filter.IsChecked == null)))
                {
                    return true;
                }
                if (ReportStatusFilters != null && ReportStatusFilters.TrueForAny(filter => (filter.IsChecked == false || filter.IsChecked == null)))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs ResetFilters and shows any exception through ReportToUser, whereas
        /// ExecuteSubcommand swallows the same errors.
        /// </summary>
        public ICommand ClearFiltersCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    try
                    {
                        ResetFilters();
                    }
                    catch( Exception ex )
                    {
                        ex.ReportToUser();
                    }
                });
            }
        }

        /// <summary>
        /// One checkbox bound to a value and its page. IsChecked is set to true before the handlers
        /// are attached, so a new filter starts checked without calling ApplyFilters while
        /// PopulateFilters is still building the lists; after that each Checked or Unchecked event
        /// re-filters the whole page.
        /// </summary>
        public abstract class ReportFilter : CheckableItem
        {
            private readonly ReportPage _page;

            protected ReportFilter(ReportPage parent)
            {
                _page = parent;

                IsChecked = true;
                Checked += OnChanged;
                Unchecked += OnChanged;
            }

            private void OnChanged(object sender, EventArgs e)
            {
                _page.ApplyFilters();
            }
        }

        /// <summary>
        /// Status is what ApplyFilters collects; Text is the translated label from
        /// ReportData.TranslateStatus.
        /// </summary>
        public class ReportStatusFilter : ReportFilter
        {
            public ReportStatusFilter(SdRptTbl.StatusType status, ReportPage parent)
                : base(parent)
            {
                Status = status;
            }

            public SdRptTbl.StatusType Status { get; set; }

            public string Text
            {
                get { return ReportData.TranslateStatus(Status); }
            }
        }

        /// <summary>
        /// Keyed by display name, which must equal ReportCollection.ProductDisplayName for
        /// ApplyFilter to show that product.
        /// </summary>
        public class ReportProductFilter : ReportFilter
        {
            public ReportProductFilter(string displayname, ReportPage parent)
                : base(parent)
            {
                DisplayName = displayname;
            }

            public string DisplayName { get; set; }

            public string Text
            {
                get { return DisplayName; }
            }
        }

        public class ReportCategoryFilter : ReportFilter
        {
            public ReportCategoryFilter(ProdScan.CategoryType category, ReportPage parent)
                : base(parent)
            {
                Category = category;
            }

            public ProdScan.CategoryType Category { get; set; }

            public string Text
            {
                get
                {
                    // Three categories map to fixed strings; every other category falls back to
                    // its enum name from ToString.
                    switch (Category)
                    {
                        case ProdScan.CategoryType.HealthCheck:
                            return "HealthCheck_LT";
                        case ProdScan.CategoryType.BestPractice:
                            return "BestPractice_LT";
                        case ProdScan.CategoryType.Preinstall:
                            return "PreinstallReport_LT";
                    }

                    return Category.ToString();
                }
            }
        }
    }
}
