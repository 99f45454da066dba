/*
 * Builds a one-item threat status panel for one of three checks. ThreatStatus2 creates a single
 * ThreatStatusItem2. Its constructor gathers TAS, SPE or LPA counts and reduces them through
 * AddStatus to one report status and a translated message. The count is hidden, and clicking the
 * item does nothing.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    public class ThreatStatusItem2 : ScanStaus2Item
    {
        public ThreatStatusItem2(ThreatStatus2.ThreatType threatType)
            : base(1)
        {
            // Only the message is shown; the count of 1 set by the base constructor is not
            // displayed.
            ShowCount = false;
            switch (threatType)
            {
                case ThreatStatus2.ThreatType.TAS: AddTas(); break;
                case ThreatStatus2.ThreatType.SPE: AddSpe(); break;
                // LPA and any other value take the default branch.
                default: AddLpa(); break;
            }
        }

        public override void Clicked()
        {
            return;
        }

        private void AddTas()
        {
            // When WasRepDbAvailable is false, no scan data is read and the item shows the
            // no-access message with an investigate status.
            if (!ThreatScanSettings.Current.WasRepDbAvailable)
            {
                this.Status = Diag.Tables.SdRptTbl.StatusType.InvestigateFile;
                this.Text = "NoAccessToRepDb1_LT";
                return;
            }
            using (var db = App.Current.Sdb.OpenDb())
            {
                int badfiles = 0;
                int invfiles = 0;
                // Bad items count as bad, Suspicious and Investigate both count toward
                // investigate, and all other statuses are ignored.
                foreach (CombinedSmrItem citem in CombinedSmrItem.LookupList(db))
                {
                    switch (citem.Status)
                    {
                        case Diag.Tables.SmrLpFileTbl.StatusType.Bad: badfiles++; break;
                        case Diag.Tables.SmrLpFileTbl.StatusType.Suspicious:
                        case Diag.Tables.SmrLpFileTbl.StatusType.Investigate: invfiles++; break;
                        default: break;
                    }
                }
                AddStatus(badfiles, invfiles);
            }
        }

        private void AddSpe()
        {
            var spe_status = new SpeStatus();
            AddStatus(spe_status.CountBad, spe_status.CountInvestigate);
        }

        private void AddLpa()
        {
            var lpa_status = new Smr.LpaStatus();
            // Same no-access handling as AddTas, but decided by LpaStatus rather than by the scan
            // settings.
            if (lpa_status.Status == Smr.LpaStatus.StatusType.NoRepDbAccess)
            {
                Status = Diag.Tables.SdRptTbl.StatusType.InvestigateFile;
                Text = "NoAccessToRepDb1_LT";
                return;
            }
            AddStatus(lpa_status.CountBad, lpa_status.CountInvestigate);

        }

        private void AddStatus(int countbad, int countinvestigate)
        {
            // Bad files take precedence over files to investigate. For example, (0, 3) gives
            // "InvestigateFiles_LT" formatted with 3 and an InvestigateFile status; (1, 5) gives
            // the singular "BadFile_LT" and BadFile; (0, 0) gives Good. Negative counts also fall
            // through to Good.
            if (countbad > 0)
            {
                this.Text = countbad == 1 ? "BadFile_LT" : LtString.Format("BadFiles_LT", countbad);
                this.Status = Diag.Tables.SdRptTbl.StatusType.BadFile;
            }
            else if (countinvestigate > 0)
            {
                this.Text = countinvestigate == 1 ? "InvestigateFile_LT" : LtString.Format("InvestigateFiles_LT", countinvestigate);
                this.Status = Diag.Tables.SdRptTbl.StatusType.InvestigateFile;
            }
            else
            {
                this.Text = "NoSuspiciousFiles_LT";
                this.Status = Diag.Tables.SdRptTbl.StatusType.Good;
            }
        }
    }

    public class ThreatStatus2 : ScanStatus2VM
    {
        public enum ThreatType { LPA, SPE, TAS };

        public ThreatStatus2(string title, ThreatType threatType)
            : base(title)
        {
            // The constructor adds exactly this one item to the panel.
            this.Items.Add(new ThreatStatusItem2(threatType));
        }
    }
}
