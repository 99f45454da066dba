/*
 * Provides a navigation page that shows one summary document per stored flow document. Its UI
 * binds to the page itself. When the UI loads, the page subscribes to language changes and calls
 * Reload, which reads all flow documents, turns each into a SummaryReport on the UI thread and
 * swaps in a new SummaryReports collection. Rebuilding is skipped while the static _Valid flag,
 * this page's _Built flag and the rendered language code all still hold, so Invalidate or a
 * language change forces the next Reload to rebuild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net3
{
    public class InformationPage : NavBarPage
    {
        InformationPageUi _Ui;

        /// <summary>
        /// _Valid is static, so this marks the reports stale for every InformationPage instance;
        /// the rebuild waits until the next Reload.
        /// </summary>
        public static void Invalidate()
        {
            _Valid = false;
        }

        SingleSelectionCollection<SummaryReport> _SummaryReports =
            new SingleSelectionCollection<SummaryReport>();

        public InformationPage()
        {
            Name = "Information_LT";
            InformationPageUi ui = new InformationPageUi();
            ui.DataContext = this;
            PageContent = _Ui = ui;

            _Ui.Loaded += _Ui_Loaded;
            _Ui.Unloaded += _Ui_Unloaded;

        }

        public SingleSelectionCollection<SummaryReport> SummaryReports {
            get { return _SummaryReports; }
        }

        void IsoChanged(string iso)
        {
            Reload();
        }

        /// <summary>
        /// Subscribing here and unsubscribing in _Ui_Unloaded keeps the page attached to the shared
        /// IsoChanged event only while its UI is loaded.
        /// </summary>
        void _Ui_Loaded(object sender, RoutedEventArgs e)
        {
            UiProperties.Current.IsoChanged += IsoChanged;
            using (Db db = App.Current.Sdb.OpenDb())
            {
                Reload();
            }
        }

        void _Ui_Unloaded(object sender, RoutedEventArgs e)
        {
            UiProperties.Current.IsoChanged -= IsoChanged;
        }

        /// <summary>
        /// Used to mantain the state of reloading base on the value that its set to.
        /// </summary>
        int _ReloadingCount;
        /// <summary>
        /// Any nonzero count sets Reloading; for example, 2 gives true, and going back to 0 gives
        /// false.
        /// </summary>
        private int ReloadingCount
        {
            get { return _ReloadingCount; }
            set
            {
                _ReloadingCount = value;
                Reloading = value != 0;
            }
        }
        /// <summary>
        /// Used to report working status in the UI.
        /// </summary>
        bool _Reloading;
        public bool Reloading
        {
            get { return _Reloading; }
            set
            {
                _Reloading = value;
                OnPropertyChanged("Reloading");
            }
        }
        /// <summary>
        /// Progress of a reload.
        /// </summary>
        int _Progress;
        public int Progress
        {
            get { return _Progress; }
            set
            {
                _Progress = value;
                OnPropertyChanged("Progress");
            }
        }
        /// <summary>
        /// Reloads the summary reports unless they are still valid for the current language.
        /// </summary>
        private void Reload()
        {
            // _Built belongs to each instance, so a new page builds its own list even when another
            // page left _Valid set.
            if (_Valid && _Built && App.Current.Iso == _RenderedIso)
            {
                return;
            }

            _Valid = false;

            // The reports are built into a separate collection and only then swapped in, so a
            // failure keeps the previously shown reports; the flags are set only after the swap.
            SingleSelectionCollection<SummaryReport> reports = new SingleSelectionCollection<SummaryReport>();
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    // Called without a worker, so no cancellation checks or progress reports
                    // happen on this path.
                    foreach (SummaryReport report in Reload(null, db))
                    {
                        reports.Add(report);
                    }
                    _SummaryReports = reports;
                    OnPropertyChanged("SummaryReports");
                    _Valid = true;
                    _Built = true;
                    _RenderedIso = App.Current.Iso;
                }
                catch
                {
                    _Valid = false;
                }
            }
        }
        /// <summary>
        /// Reloads the Summary Report UI. Creates a summary report list for every scan report that was ran.
        /// </summary>
        private List<SummaryReport> Reload(BackgroundWorker bw, Db db)
        {
            List<SummaryReport> result = new List<SummaryReport>();
            try
            {
                ICollection<Alvovio.Diag.Tables.FlowDoc> docs =
                    Alvovio.Diag.Framework.TableRow<Tables.FlowDoc, Tables.SdFlowDocTbl>.LookupList(db);

                if (bw != null)
                    bw.CheckForCancel();

                int i = 0;
                foreach (Tables.FlowDoc document in docs)
                {
                    if (document.Name == "OsSummary")
                    {
                        result.Add(CreateReport(document, "SystemInformation_LT"));
                    }
                    else
                    {
                        result.Add(CreateReport(document));
                    }
                    ++i;

                    if (bw != null)
                    {
                        bw.CheckForCancel();
                        // Progress after i documents; for example, the second of three gives 2 *
                        // 100 / 3 = 66.
                        bw.ReportProgress(i * 100 / docs.Count);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed on to the caller, while any other exception is swallowed
                // and the reports built so far are returned.
                throw;
            }
            catch
            {
            }
            // Drops the entries for which CreateReport produced no report.
            result.RemoveAll(report => report == null);
            return result;
        }
        /// <summary>
        /// Creates a SummaryReport class item that later will be added to a Sinlgeselection collection.
        /// </summary>
        private SummaryReport CreateReport(Tables.FlowDoc doc, string label = null)
        {
            SummaryReport report = null;

            // A FlowDocument is a WPF object, so it is built inside the callback given to
            // InvokeUiThread, with its own database connection; report stays null if the callback
            // has not set it, and such entries are removed later.
            UiProperties.Current.InvokeUiThread(() =>
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    report = new SummaryReport()
                    {
                        Title = label ?? AppUi3.GetSavedProductDisplayName(doc.ShortName),
                        /// uses the flow doc namespace Framework.FlowDoc3
                        Report = Framework.FlowDoc3.CreateSummary(db, new List<FlowDoc>() { doc })
                    };
                }
            }
            , true);
            return report;
        }

        #region Private variables

        /// <summary>
        /// _Valid and _RenderedIso are shared by all pages, while _Built is kept per instance.
        /// </summary>
        static bool _Valid = false;
        static string _RenderedIso = "";
        bool _Built = false;
        #endregion

        public class SummaryReport : SelectableItem
        {
            public string Title { get; set; }
            public System.Windows.Documents.FlowDocument Report { get; set; }
        }
    }
}
