/*
 * Extends the shared security-advisory check for the console product with one version-dependent
 * test. The constructor sets the name, the short name and the report type, and makes a vulnerable
 * advisory report as an Error. For advisory SYM09-007, the override looks for the AMSUsageCount
 * registry value under InstalledApps. It tries the raw view first and then the Wow64 view, and
 * reports the advisory as vulnerable only when the value is present. Every other advisory gets an
 * empty list of extra tests.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Products
{
    public class RHC_ConsoleSecurityAdvisories : RHC_SecurityAdvisories
    {

        public RHC_ConsoleSecurityAdvisories():base()
        {
            Name = "EPConsole_SecurityAdvisories";
            SetShortName = "EPConsole";
            TypeOfReport = ReportType.ProductVer;
            // StatusIfVulnerable is also used for the AMS test below, so a present registry value
            // gives Error.
            StatusIfVulnerable = SdRptTbl.StatusType.Error;
         }

        public override string TitleForReporting
        {
            get { return "Is AMS2 installed?"; }
        }


        protected override List<RptTest> CheckVersionDependentConfig(SdSecurityAdvisory advisory, SdProd product)
        {
            if (advisory.AdvisoryId.Equals("SYM09-007"))
            {
                StRegValue regValue = null;

                try
                {
                    regValue = StRegValue.LookupByPath(Db, @"HKLM\SOFTWARE\Alvovio\InstalledApps", "AMSUsageCount",
                        SystemView.Raw);
                }
                catch { }

                // Lookup errors are swallowed in both tries, so a failing lookup leaves regValue
                // as it was and is handled like an absent value.
                if (!StRegValue.IsPresent(regValue))
                {
                    try
                    {
                        regValue = StRegValue.LookupByPath(Db, @"HKLM\SOFTWARE\Alvovio\InstalledApps", "AMSUsageCount",
                        SystemView.Wow64);
                    }
                    catch { }
                }
                if (StRegValue.IsPresent(regValue))
                {
                    // The advisory id appears twice in the line, first plain and then with "_LT"
                    // appended. For example, "SYM09-007" is followed by "SYM09-007_LT".
                    return new List<RptTest>() { new RptTestSingleCol("AMS", StatusIfVulnerable, 
                        "| RHC_ConsoleSecurityAdvisories_AMS2Installed_LT|" + advisory.AdvisoryId + "|" + advisory.AdvisoryId + "_LT")};
                }
                else
                {
                    SdRptTbl.StatusType stat = SdRptTbl.StatusType.Ok;
                    return new List<RptTest>() { new RptTestSingleCol("AMS", stat,
                        "| RHC_ConsoleSecurityAdvisories_AMS2NotInstalled_LT|" + advisory.AdvisoryId + "|" + advisory.AdvisoryId + "_LT") };
                }         
            }
            return new List<RptTest>();
        }
    }
}
