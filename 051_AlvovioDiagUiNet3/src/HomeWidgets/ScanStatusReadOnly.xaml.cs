/*
 * Hosts the four read-only result panels of a scan-status widget. The control creates its view
 * model as its DataContext. The view model's Update builds one child view model per panel, gives
 * each a title and title font size 16, updates it and sets it as that panel's DataContext. A
 * _Valid flag turns Update into a no-op until Invalidate is called.
 */
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
    public partial class ScanStatusReadOnly : UserControl
    {
        public ScanStatusReadOnly()
        {
            InitializeComponent();
            DataContext = new ScanStatusReadOnlyVM(this);
        }
    }

    public class ScanStatusReadOnlyVM : UserControlViewModel<ScanStatusReadOnly>
    {
        public ScanStatusReadOnlyVM(ScanStatusReadOnly control)
            : base(control)
        {
            // Updates at once only when a view is present; the later call from OnLoaded does
            // nothing unless Invalidate ran in between.
            if (View != null)
            {
                Update();
            }
        }

        protected override void OnLoaded()
        {
            Update();
        }

        bool _Valid;
        /// <summary>
        /// Only clears the flag; the rebuild happens at the next Update, for example on the next
        /// Loaded event.
        /// </summary>
        internal void Invalidate()
        {
            _Valid = false;
        }

        internal void Update()
        {
            if (!_Valid)
            {
                // The title is a format string whose {1} and {2} are filled from the two keys that
                // follow it.
                ProductScanResultsVM commonIssues = new ProductScanResultsVM(View.ReportResults)
                {
                    TitleFontSize = 16,
                    Title = LtString.Format("{1} / {2}",
                                "CommonIssues_LT",
                                "InstallRequirements_LT")
                };
                commonIssues.Update();
                View.ReportResults.DataContext = commonIssues;

                ThreatScanResultsVM threatScan = new ThreatScanResultsVM(View.ThreatResults)
                {
                    TitleFontSize = 16,
                    Title = "ThreatAnalysisScan_LT"
                };
                threatScan.Update();
                View.ThreatResults.DataContext = threatScan;

                SpeScanResultsVM speScan = new SpeScanResultsVM(View.SpeResults)
                {
                    TitleFontSize = 16,
                    Title = "PowerEraser_LT"
                };
                speScan.Update();
                View.SpeResults.DataContext = speScan;

                LpaScanResultsVM lpaScan = new LpaScanResultsVM(View.LpaResults)
                {
                    TitleFontSize = 16,
                    Title = "LoadPoint_LT"
                };
                lpaScan.Update();
                View.LpaResults.DataContext = lpaScan;

                // Set last, so an exception in any panel's update leaves the flag false, and the
                // next Update retries all four panels.
                _Valid = true;
            }
        }
    }
}
