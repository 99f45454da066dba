using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Media;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Smr;
using Table = System.Windows.Documents.Table;
using TableRow = System.Windows.Documents.TableRow;
using Paragraph = System.Windows.Documents.Paragraph;
using TranslationContext = Alvovio.Diag.Framework.TranslationContext;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Insight View Model
    /// </summary>
    [Language.Localize]
    public class InsightScanVM : WindowViewModel<InsightScan>
    {
        private BackgroundWorker _Bw;
        private readonly List<SmrItem> SmrItemList;
        private List<SmrFileRepEx> _List = new List<SmrFileRepEx>();

        /// <summary>
        /// Gets or sets a value indicating whether this
        /// instance is submitting.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is submitting; otherwise, <c>false</c>.
        /// </value>
        public bool IsSubmitting { get; set; }

        /// <summary>
        /// Gets the info.
        /// </summary>
        /// <value>
        /// The info.
        /// </value>
        public FlowDocument Info { get; private set; }

        /// <summary>
        /// Gets or sets the title string.
        /// </summary>
        /// <value>
        /// The title string.
        /// </value>
        public LtString TitleStr { get; set; }

        /// <summary>
        /// Gets or sets thesubmitting string.
        /// </summary>
        /// <value>
        /// The submitting string.
        /// </value>
        public LtString SubmittingStr { get; set; }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="InsightScanVM"/> class.
        /// </summary>
        /// <param name="smrItemList">The list of SMR items.</param>
        public InsightScanVM(IEnumerable<SmrItem> smrItemList) : base()
        {
            TitleStr = "InsightScanResults_LT";
            SubmittingStr = "InsightSubmitting_LT";
            View.Submitting.Visibility = System.Windows.Visibility.Visible;
            View.DisplayResults.Visibility = System.Windows.Visibility.Collapsed;

            // Copied, so later changes to the caller's sequence do not affect the resubmission.
            SmrItemList = new List<SmrItem>(smrItemList);
            Loaded += InsightScanVM_Loaded;
        }

        void InsightScanVM_Loaded(object sender, object eventArgs)
        {
            // Starts only on Loaded, so the "Submitting" view is visible before the work begins.
            _Bw = new BackgroundWorker();
            _Bw.RunWorkerCompleted += RepSubmitDone;
            _Bw.DoWork += RepSubmit;
            _Bw.RunWorkerAsync();
        }

        // Update the Info with the results of the resubmission.
        void RepSubmitDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // Handlers are detached so the worker keeps no reference to this view model.
            _Bw.RunWorkerCompleted -= RepSubmitDone;
            _Bw.DoWork -= RepSubmit;
            View.Submitting.Visibility = System.Windows.Visibility.Collapsed;
            View.DisplayResults.Visibility = System.Windows.Visibility.Visible;
            // One table per result, each holding a title row, hash rows and reputation rows. Built
            // on the completion handler's thread.
            Info = new FlowDocument();
            if (e.Error != null)
            {
                Info.Blocks.Add(new Paragraph(new Run(e.Error.Message)));
                OnPropertyChanged("Info");
                return;
            }

            var iso = App.Current.Iso;
            using (var dbLang = App.Current.OpenDbLang(TranslationContext.WithDefaults))
            {
                foreach (var list in _List)
                {
                    var table = CreateTable();
                    Info.Blocks.Add(table);
                    //file add result
                    AddFileInfo(table, list, dbLang, iso);
                    AddRepInfo(table, list, dbLang, iso);
                }
            }

            OnPropertyChanged("Info");
        }

        // Resubmit the SmrItemList
        void RepSubmit(object sender, DoWorkEventArgs e)
        {
            // Only items marked selected are resubmitted, rebuilt as SmrFileRep from their id,
            // path and hashes.
            var souceSmrFileRepList = new List<Alvovio.Diag.Smr.SmrFileRep>();
            foreach (var smrFileRep in SmrItemList.FindAll(p=>p.IsSelected))
            {
                var singleFileRep = new Alvovio.Diag.Smr.SmrFileRep(
                    smrFileRep.FileId, smrFileRep.FilePath, smrFileRep.MD5, smrFileRep.SHA256);
                souceSmrFileRepList.Add(singleFileRep);
            }
            // Runs on the worker thread. The result replaces _List and is read only after
            // completion.
            _List = Alvovio.Diag.Smr.SmrFileRepEx.Resubmit(souceSmrFileRepList, null);
        }

        #region private methods (2)

        //--- Private ---//

        // Create a flow doc table structure
        private Table CreateTable()
        {
            var table = new Table();
            table.FontFamily = new FontFamily("Verdana");
            table.FontSize = 10.0;
            return table;
        }

        // Add file info to a flow doc table structure
        private void AddFileInfo(Table table, SmrFileRepEx smrFileRepEx, DbLang dbLang, string iso)
        {
            // Fixed widths of 90 for field names and 600 for values.
            table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(90) });
            table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(600) });

            // Create and add an empty TableRowGroup to hold the table's Rows.
            table.RowGroups.Add(new TableRowGroup());

            // Add the first (title) row.
            var paragraph = new Run(smrFileRepEx.FullPath) {TextDecorations = System.Windows.TextDecorations.Underline};

            // The title spans both columns; the empty second cell is added after it.
            var bold = new TableCell(new Paragraph(paragraph))
                           {
                               FontWeight = System.Windows.FontWeights.Bold,
                               ColumnSpan = 2
                           };
            var emptyCell = new TableCell(new Paragraph(new Run()));


            var tableRow = new TableRow();
            tableRow.Cells.Add(bold);
            tableRow.Cells.Add(emptyCell);
            // AddInfo always appends to RowGroups[0], so the row group must exist before any field
            // is added.
            table.RowGroups[0].Rows.Add(tableRow);
            AddInfo(table, dbLang.Text("MD5_LT", iso), smrFileRepEx.MD5Hash);
            AddInfo(table, dbLang.Text("SHA256_LT", iso), smrFileRepEx.SHA256Hash);
        }

        // Add Rep Info to flow doc table structure
        private void AddRepInfo(Table table, SmrFileRepEx smrFileRepEx, DbLang dbLang, string iso)
        {
            AddInfo(table, dbLang.Text("Reputation_LT", iso),
                dbLang.Text(SmrLpTest.ConvertRepType(smrFileRepEx.SmrRep.Rep), App.Current.Iso));
            // Prevalence and first-seen rows appear only when the reputation is known.
            if (smrFileRepEx.SmrRep.Rep != Alvovio.Diag.Tables.SmrRepTbl.RepType.Unknown)
            {
                AddInfo(table, dbLang.Text("Prevalence_LT", iso),
                    dbLang.Text(SmrLpTest.ConvertPrevalenceType(smrFileRepEx.SmrRep.Prevalence), App.Current.Iso));
                AddInfo(table, dbLang.Text("FirstSeen_LT", iso), smrFileRepEx.SmrRep.FirstSeen.ToShortDateString());
            }
        }

        // Add field/value to flow doc table structure
        private void AddInfo(Table table, string field, string value)
        {
            var fieldTxt = new TableCell(new Paragraph(new Run(field)))
                                {FontWeight = System.Windows.FontWeights.Bold};
            var valueTxt = new TableCell(new Paragraph(new Run(value)));
            var tableRow = new TableRow();
            tableRow.Cells.Add(fieldTxt);
            tableRow.Cells.Add(valueTxt);
            table.RowGroups[0].Rows.Add(tableRow);
        }

        #endregion
    }
}
