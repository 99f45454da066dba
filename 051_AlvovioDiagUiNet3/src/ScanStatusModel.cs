/*
 * Summary of one scan: a localized scan name plus one colored ScanStatusError for each status that
 * has results. The constructor sets ScanType first, because AddScanStatusError reads it to count
 * and label rows. It then adds Bad, Investigate, Ignored and Ok, in that order, which also becomes
 * the list order.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class ScanStatusModel : NotifyPropertyChanged
    {
        [Localize]
        public ObservableCollection<ScanStatusError> ErrorList { get; set; }
        public TabReportViewModel.TabType ScanType { get; set; }
        public LtString ScanName { get; set; }

        public ScanStatusModel() : base()
        {
            ErrorList = new ObservableCollection<ScanStatusError>();
        }

        public ScanStatusModel(TabReportViewModel.TabType scanType) : this()
        {
            ScanType = scanType;
            // Every type other than BestPractice is labeled as a health scan.
            ScanName = new LtString(scanType == TabReportViewModel.TabType.BestPractice ? "BestPracticeScan_LT" : "HealthScan_LT");
            AddScanStatusError(SdRptTbl.StatusType.Bad);
            AddScanStatusError(SdRptTbl.StatusType.Investigate);
            AddScanStatusError(SdRptTbl.StatusType.Ignored);
            AddScanStatusError(SdRptTbl.StatusType.Ok);
        }

        void AddScanStatusError(SdRptTbl.StatusType status)
        {
            // Black is kept only for a status outside the four cases below.
            SolidColorBrush color = Brushes.Black;

            switch (status)
            {
                case SdRptTbl.StatusType.Bad:
                    color = Brushes.Red;
                    break;
                case SdRptTbl.StatusType.Investigate:
                    color = Brushes.Goldenrod;
                    break;
                case SdRptTbl.StatusType.Ignored:
                    color = Brushes.DarkGoldenrod;
                    break;
                case SdRptTbl.StatusType.Ok:
                    color = Brushes.Green;
                    break;
            }

            int count = TabReportModel.GetCount(new ObjectName(), ScanType, status);
            if (count > 0)
            {
               // Example: a count of 3 gives "3", two spaces, then TabReportModel's status string.
               // A count of 0 adds no entry.
               ErrorList.Add(new ScanStatusError(count + "  " + TabReportModel.GetStatusStr(ScanType, status), color, ScanType, status));
            }
        }
    }
}
