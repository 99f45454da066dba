/*
 * Configures a firewall-exclusions report for the RHC category. The constructor sets the name, a
 * role-based short name, the text-key prefix and one knowledge-base reference, and Title picks a
 * text key from the status the report ends with.
 */
using Alvovio.Diag.Database;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    internal class RHC_FirewallConfiguration : RptFirewallExclusions
    {
        public enum ExclusionInstallType
        {
            /// <summary>
            /// Explicit value 2, which is what a cast of this member to int yields.
            /// </summary>
            NBU = 2
        };

        public RHC_FirewallConfiguration()
        {
            SetCategory = ProdScan.CategoryType.RHC;
            Name = "RHC_FirewallConfiguration";
            // Master is checked before media. When neither reports ProductStatus.Installed,
            // SetShortName is not assigned here.
            if (MasterServer.IsMasterServerBasicInstalled == ProductStatus.Installed)
                SetShortName = MasterServer.ProductShortName;
            else if (MediaServer.IsMediaServerBasicInstalled == ProductStatus.Installed)
                SetShortName = MediaServer.ProductShortName;

            LTPrefix = "NetBackup_Report_FirewallConfiguration";
            // Added whatever the installed role is, unlike the services report, which adds its KB
            // entry only for a detected role.
            AddKb("NetBackup_Report_FirewallConfiguration_KBTitle_LT", 0, "FirewallConfiguration", "TECH126978");
        }

        public override string Title
        {
            get
            {
                // Any status other than Ok, not just an error status, selects the error title key.
                if (Status != SdRptTbl.StatusType.Ok)
                    return "NetBackup_Report_FirewallConfiguration_Title_Error_LT";
                return "NetBackup_Report_FirewallConfiguration_Title_Ok_LT";
            }
        }
    }
}
