/*
 * Configures the inherited firewall exclusions report for this product scan. The constructor sets
 * the category, name, short name, string-key prefix and knowledge-base entry, and Title chooses
 * only between Ok and every other status.
 */
using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Database = Alvovio.Help.Database;

namespace Alvovio.Diag.Products
{
    class RHC_FirewallConfiguration : RptFirewallExclusions
    {
        public RHC_FirewallConfiguration()
        {
            SetCategory = Database.ProdScan.CategoryType.RogueHunter;
            Name = "RHC_FirewallConfiguration";
            SetShortName = "BE_MS";
            LTPrefix = "BackupExec_Report_FirewallConfiguration";
            AddKb("BackupExec_Report_FirewallConfiguration_KBTitle_LT", 0, "FirewallConfiguration", "TECH126978");
        }

        /// <summary>
        /// Any status other than Ok, including Warn and NotApplicable, shows the error title.
        /// </summary>
        public override String Title
        {
            get
            {
                if (Status != Tables.SdRptTbl.StatusType.Ok)
                {
                    return "BackupExec_Report_FirewallConfiguration_Title_Error_LT";
                }
                else
                {
                    return "BackupExec_Report_FirewallConfiguration_Title_Ok_LT";
                }
            }
        }
    }
}
