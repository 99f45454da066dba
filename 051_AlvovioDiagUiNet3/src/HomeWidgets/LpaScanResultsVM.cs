/*
 * Builds the widget's result items from an LpaStatus snapshot, but only while ThreatScanSettings
 * reports that the load point scan is not completed. Update clears the previous items. It then
 * adds a warning for the NoRepDb status, or, for Results, one item per non-zero bad or investigate
 * count, with a single OK item when both counts are zero. Each item's command navigates to the
 * LoadPoint_LT page, passing a status name.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
    public class LpaScanResultsVM : ScanResultsVM
    {
        public LpaScanResultsVM(ScanResults view)
            : base(view)
        {
        }

        public override void Update()
        {
            Clear();
            if (!ThreatScanSettings.Current.ScanLPCompleted)
            {
                LpaStatus status = new LpaStatus();
                // Status values other than NoRepDb and Results add nothing, which leaves the list
                // empty.
                switch (status.Status)
                {
                    case LpaStatus.StatusType.NoRepDb:
                        Add(new ScanResult()
                            {
                                Status = SdRptTbl.StatusType.Warning,
                                Text = "NoAccessToRepDb1_LT",
                                Command = new RelayCommand((o) => AppUi3.Current.Navigate("LoadPoint_LT", "NoRep"))
                            });
                        break;

                    case LpaStatus.StatusType.Results:
                        {
                            // The combined count decides whether the OK item is added. OK
                            // therefore never appears next to a bad or investigate item.
                            int totalS = status.CountBad + status.CountInvestigate;

                            AddStatus("BadFile_LT", "BadFiles_LT",
                                status.CountBad,
                                SdRptTbl.StatusType.Bad);

                            AddStatus("InvestigateFile_LT", "InvestigateFiles_LT",
                                status.CountInvestigate,
                                SdRptTbl.StatusType.Warning);

                            if (totalS == 0)
                            {
                                AddStatus("NoSuspiciousFiles_LT", SdRptTbl.StatusType.Ok);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Picks the label by count: 1 uses the singular key, 2 or more the plural key, and 0 adds
        /// nothing. For example, count 3 with Bad formats "BadFiles_LT" with 3.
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

        void AddStatus(string label, SdRptTbl.StatusType status)
        {
            // The lambda captures status, so a Bad item navigates with "Bad", the enum name.
            ScanResult item = new ScanResult()
                {
                    Status = status,
                    Text = label,
                    Command = new RelayCommand((o) => AppUi3.Current.Navigate("LoadPoint_LT", status.ToString()))
                };

            Add(item);
        }
    }
}
