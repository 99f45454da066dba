/*
 * Health reporter that checks disk usage for the console by running two disk-usage sub-tests and
 * then showing the combined report. The constructor registers one localized title per report
 * status before anything runs. Run adds the Sem5 log test and then the Tomcat logs test, and calls
 * Show under the RHC_DiskUsage name only after both are added.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Sdc = Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    public class RHC_DiskUsage_EPConsole : Sdc.Reporter
    {
        public override string TitleForReporting
        {
            get { return "Is Endpoint Protection Console running low on disk space?"; }
        }

        public override string ShortName
        {
            get { return "EPConsole"; }
        }

        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Health; }
        }

        public override string Overview
        {
            get { return "EPConsole_RHC_DiskUsage_Overview_LT"; }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        #region KB List

        public override List<Sdc.RptKb> RptKbList
        {
            get
            {
                return new List<Sdc.RptKb>
                    {
                        NewKb("EPConsole_RHC_DiskUsage_KbTitle_LT", 0,
                            "Check for disk usage issues", "TECH227983")
                    };
            }
        }

        #endregion KB List

        public RHC_DiskUsage_EPConsole()
        {
            // Maps each status the report can end in to its title key; a status that is not in
            // this list, such as Invalid, has no title registered here.
            RptTitleList.AddRange(new[]
                {
                    new Sdc.RptTitle(Tables.SdRptTbl.StatusType.Ok,
                                     "EPConsole_RHC_DiskUsage_Title_Ok_LT"),
                    new Sdc.RptTitle(Tables.SdRptTbl.StatusType.Warning,
                                     "EPConsole_RHC_DiskUsage_Title_Warning_LT"),
                    new Sdc.RptTitle(Tables.SdRptTbl.StatusType.Error,
                                     "EPConsole_RHC_DiskUsage_Title_Error_LT"),
                    new Sdc.RptTitle(Tables.SdRptTbl.StatusType.NoData,
                                     "EPConsole_RHC_DiskUsage_Title_NoData_LT")
                });
        }

        public override Tables.SdCmdTbl.Status Run()
        {
            // Each helper is given this reporter, a display name and an id, and the result of its
            // Create is what gets added; the order of these calls is the order the tests appear
            // in.
            AddTest(new DU_Sem5Log(this, "Sem5 Log", "Sem5Log", false).Create());
            AddTest(new DU_TomcatLogs(this, "Tomcat Logs", "TomcatLogs", false).Create());

            Show(true, "RHC_DiskUsage");
            // Returns Ok whatever the sub-tests found; their outcomes are carried by the added
            // tests.
            return Tables.SdCmdTbl.Status.Ok;
        }
    }
}
