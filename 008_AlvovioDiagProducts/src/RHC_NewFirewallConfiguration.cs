/*
 * A firewall-exclusions report whose behaviour all comes from the RptFirewallExclusions base. The
 * constructor only sets its category, name, short name, string prefix and KB entry, and Title
 * picks between two strings based on Status.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    class RHC_NewFirewallConfiguration : RptFirewallExclusions
    {
        public override string TitleForReporting
        {
            get { return "Is the Windows Firewall or Alvovio Endpoint Protection Firewall configured for New manager communication?"; }
        }

        public RHC_NewFirewallConfiguration()
        {
            SetCategory = Alvovio.Diag.Database.ProdScan.CategoryType.Reporter;
            Name = "RHC_NewFirewallConfiguration";
            SetShortName = "EPClient";
            LTPrefix = "EPClient_Report_NewFirewallConfiguration";
            AddKb("EPClient_Report_NewFirewallConfiguration_KBTitle_LT", 0, "NewFirewallConfiguration", "TECHabcdef");
        }

        public override string Title
        {
            get
            {
                // Any status other than Ok, including Warning, gets the Error title.
                return Status == SdRptTbl.StatusType.Ok ? "EPClient_Report_NewFirewallConfiguration_Title_Ok_LT" : "EPClient_Report_NewFirewallConfiguration_Title_Error_LT";
            }
        }
    }
}
