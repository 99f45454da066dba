/*
 * Builds result items from an SpeStatus snapshot, but only while ThreatScanSettings reports that
 * the load point scan is not completed and the report is saved; otherwise the list stays empty
 * after Clear. It adds one item per non-zero bad or investigate count, or a single OK item when
 * both counts are zero. Each item links to the PowerEraser_LT page with its status name.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
    public class SpeScanResultsVM : ScanResultsVM
    {
        public SpeScanResultsVM(ScanResults view)
            : base(view)
        {
        }

        public override void Update()
        {
            Clear();
            if (!ThreatScanSettings.Current.ScanLPCompleted)
            {
                SpeStatus speStatus = new SpeStatus();
                if (speStatus.IsReportSaved)
                {
                    int totalS = speStatus.CountBad + speStatus.CountInvestigate;

                    AddStatus("BadFile_LT", "BadFiles_LT",
                        speStatus.CountBad,
                        SdRptTbl.StatusType.Bad);

                    AddStatus("InvestigateFile_LT", "InvestigateFiles_LT",
                        speStatus.CountInvestigate,
                        SdRptTbl.StatusType.Warning);

                    // OK is shown only when both counts are zero, so it never appears beside a bad
                    // or investigate item.
                    if (totalS == 0)
                    {
                        AddStatus("NoSuspiciousFiles_LT", SdRptTbl.StatusType.Ok);
                    }
                }
            }
        }

        /// <summary>
        /// Count 1 picks the singular key, 2 or more the plural key, and zero adds nothing. For
        /// example, CountInvestigate 2 formats "InvestigateFiles_LT" with 2.
        /// </summary>
        void AddStatus(string singularlabel, string plurallabel, int count, SdRptTbl.StatusType status)
        {
            if (count > 0)
            {
                string label = count > 1 ? plurallabel : singularlabel;
                label = LtString.Format(label, count);
                AddStatus(label, status);
            }
        }

        /// <summary>
        /// The command lambda captures status, so each item navigates with its own enum name.
        /// </summary>
        void AddStatus(string label, SdRptTbl.StatusType status)
        {
            ScanResult item = new ScanResult()
            {
                Status = status,
                Text = label,
                Command = new RelayCommand((o) => AppUi3.Current.Navigate("PowerEraser_LT", status.ToString()))
            };

            Add(item);
        }
    }
}
