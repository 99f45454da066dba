/*
 * Defines the model behind the report-merge wizard. Subclasses supply the page texts, create the
 * empty data tables, import each Report's rows into them, find a report for a database and rebuild
 * the final document. The base class keeps the observable report list that the pages read, and its
 * protected helpers pull the system name, model, collection time and adapter addresses out of a
 * report database. The generic subclass lets a model use its own Report type and mirrors its typed
 * collection into the base list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net3
{
    public abstract class MergeReportsModel
    {
        public abstract Document ReloadDocument();

        public abstract Dictionary<string, DataTable> CreateDataTables();

        public abstract void ImportData(Dictionary<string, DataTable> tables, Report report);

        public abstract Report FindReportForDb(Db db);

        private ObservableCollection<Report> _Reports = new ObservableCollection<Report>();

        public ObservableCollection<Report> Reports { get { return _Reports; } }

        public abstract string SelectReportsPageTitle { get; }
        public abstract string SelectReportsPageHeader { get; }
        public abstract string[] SelectReportsTableColumns { get; }

        public abstract string MergeReportsPageTitle { get; }

        public abstract string SdbzDoesNotMatchPrompt { get; }

        public abstract string ReplaceSdbzPrompt { get; }

        /// <summary>
        /// Called with the wizard's canceled flag when the merge wizard closes; the base version
        /// does nothing.
        /// </summary>
        public virtual void OnMergeComplete(bool was_canceled)
        {

        }

        protected string GetOsName(Db db)
        {
            // Both system lookups return an empty string when the database has no SdSystem record.
            var ss = DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir);
            return (ss == null ? String.Empty : ss.Name);
        }
        protected string GetComputerModel(Db db)
        {
            var ss = DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir);
            return (ss == null ? String.Empty : ss.Model);            
        }
        protected DateTime? GetCollectionTime(Db db)
        {
            var date = DbVar.Get<DateTime>(db, "DateCreated.Sd", DateTime.MinValue);
            // DateTime.MinValue marks a missing value, so a database without DateCreated.Sd yields
            // null rather than a year-one date.
            return date == DateTime.MinValue ? (DateTime?)null : date;            
        }

        protected string GetAllIPAddressesDelimited(Db db)
        {
            try
            {
                var sb = new StringBuilder();
                // Only the adapters' own addresses (NicIP rows) are read; loopback and link-local
                // addresses are left out of the list.
                foreach (NicIp nip in NicIp.LookupList(db, new SqlWhere().And(NicIpTbl.TypeI, SqlWhere.Operator.Equals, (int)NicIpTbl.Type.NicIP)))
                {
                    if (nip.Address != "127.0.0.1" &&
                        nip.Address != "::1" &&
                        !nip.Address.StartsWith("fe80:"))
                    {
                        sb.AppendDelimited(nip.Address, ", ");
                    }
                }
                return sb.ToString();
            }
            catch
            {
                // Any failure while reading discards the partial list and yields an empty string.
                return "";
            }
        }

        public abstract class Report : NotifyPropertyChanged
        {
            public string Name { get; set; }

            private string _File;

            public string File
            {
                get { return _File; }
                set { _File = value; OnPropertyChanged("File"); }
            }

            /// <summary>
            /// Status and ErrorText are computed only from File and marked as depending on it: a
            /// null or empty File gives Pending with NoReportFileLoaded_LT, and any other value
            /// gives Completed with no text.
            /// </summary>
            [DependsOn("File")]
            public SdRptTbl.StatusType Status
            {
                get { return string.IsNullOrEmpty(File) ? SdRptTbl.StatusType.Pending : SdRptTbl.StatusType.Completed; }
            }

            [DependsOn("File")]
            public string ErrorText
            {
                get { return string.IsNullOrEmpty(File) ? "NoReportFileLoaded_LT" : ""; }
            }

            public bool IsCurrentSdbz { get; set; }

            public ReportFile ReportFile { get; set; }
            public SdbFile SdbFile { get; set; }

            protected Report(string name)
            {
                Name = name;
            }
            
            /// <summary>
            /// Copies the loaded data from another report through the File setter, so change
            /// notification fires; Name keeps the value given to the constructor.
            /// </summary>
            protected internal virtual void ReplaceFrom(Report that)
            {
                File = that.File;
                IsCurrentSdbz = that.IsCurrentSdbz;
                this.ReportFile = that.ReportFile;
                this.SdbFile = that.SdbFile;

            }
        }
    }

    /// <summary>
    /// A model needs to support any number of methods that are called by the three pages.
    /// </summary>
    public abstract class MergeReportsModel<T> : MergeReportsModel where T: MergeReportsModel.Report
    {
        protected abstract void ImportData(Dictionary<string, DataTable> tables, T report);

        private ObservableCollection<T> _Reports = new ObservableCollection<T>();
        private List<T> _ReportsAsList = new List<T>();

        protected ObservableCollection<T> Reports { get { return _Reports; } }
        protected IEnumerable<T> ReportsAsList { get { return _ReportsAsList; } }

        protected MergeReportsModel()
        {
            _Reports.CollectionChanged += _Reports_CollectionChanged;
        }

        /// <summary>
        /// Keeps the base Reports and _ReportsAsList in step with the typed collection. An Add
        /// appends each new item to both, while every other action (remove, replace, move, reset)
        /// clears both and copies the typed collection again in order.
        /// </summary>
        void _Reports_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // base.Reports is the untyped list the pages read, which the typed Reports property of
            // this class hides.
            var reports = base.Reports;
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    _ReportsAsList.Add(item as T);
                    reports.Add(item as T);
                }
            }
            else
            {
                reports.Clear();
                _ReportsAsList.Clear();
                _ReportsAsList.AddRange(_Reports);
                foreach (var item in _Reports)
                {
                    reports.Add(item);
                }
            }
        }

        /// <summary>
        /// Sealed so every import reaches the typed overload; the cast uses as, so a report that is
        /// not a T arrives there as null.
        /// </summary>
        public sealed override void ImportData(Dictionary<string, DataTable> tables, Report report)
        {
            ImportData(tables, report as T);
        }
    }

    internal class ReportToMerge : MergeReportsModel.Report
    {
        public ReportToMerge() : base("") { }
    }
}
