/*
 * Summarizes the combined load point results, but only once ThreatScanSettings reports that the
 * scan completed. Update clears the old items and opens the database. When WasRepDbAvailable is
 * false, it adds a single warning. Otherwise it tallies each CombinedSmrItem into bad and
 * investigate counts and adds items for the non-zero counts. It adds an OK item when there are
 * rows but none are suspicious, and nothing when there are no rows. Every item links to the
 * ThreatAnalysis_LT page with a status name.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
    public class ThreatScanResultsVM : ScanResultsVM
    {
        public ThreatScanResultsVM(ScanResults view)
            : base(view)
        {
        }

        public override void Update()
        {
            Clear();
            if (ThreatScanSettings.Current.ScanLPCompleted)
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    if (!ThreatScanSettings.Current.WasRepDbAvailable)
                    {
                        Add(new ScanResult()
                        {
                            Status = SdRptTbl.StatusType.Warning,
                            Text = "NoAccessToRepDb1_LT",
                            Command = new RelayCommand((o) => AppUi3.Current.Navigate("ThreatAnalysis_LT", "NoRep"))
                        });
                    }
                    else
                    {
                        int rowCount = 0;
                        int badCount = 0;
                        int invCount = 0;
                        // Every row counts toward rowCount; statuses other than Bad, Investigate
                        // and Unknown raise only that total.
                        foreach (CombinedSmrItem cItem in CombinedSmrItem.LookupList(db))
                        {
                            rowCount++;
                            switch (cItem.Status)
                            {
                                case SmrLpFileTbl.StatusType.Bad:
                                    badCount++;
                                    break;

                                case SmrLpFileTbl.StatusType.Investigate:
                                // Unknown is counted together with Investigate, so it is reported
                                // under the warning item.
                                case SmrLpFileTbl.StatusType.Unknown:
                                    invCount++;
                                    break;
                            }

                        }
                        // For example, 5 rows with 1 Bad and 2 Unknown give a singular bad item
                        // and a plural investigate item with 2. A zero count inside this branch
                        // adds nothing.
                        if (badCount > 0 || invCount > 0)
                        {
                            AddStatus("BadFile_LT", "BadFiles_LT", badCount, SdRptTbl.StatusType.Bad);
                            AddStatus("InvestigateFile_LT", "InvestigateFiles_LT", invCount, SdRptTbl.StatusType.Warning);
                        }
                        else
                        {
                            // With zero rows the list stays empty, rather than reporting that
                            // there are no suspicious files.
                            if (rowCount > 0)
                            {
                                AddStatus("NoSuspiciousFiles_LT", SdRptTbl.StatusType.Ok);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Count 1 selects the singular key and 2 or more the plural key before formatting with the
        /// count.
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
            ScanResult item = new ScanResult()
            {
                Status = status,
                Text = label,
                Command = new RelayCommand((o) => AppUi3.Current.Navigate("ThreatAnalysis_LT", status.ToString()))
            };

            Add(item);
        }
    }
}
