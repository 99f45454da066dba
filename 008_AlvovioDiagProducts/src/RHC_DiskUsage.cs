using System.Collections.Generic;

using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Validate if Endpoint Protection datafiles do take too much space
    /// </summary>
    public class RHC_DiskUsage : Reporter
    {
        /// <summary>
        /// Gets cmdline report name portion.
        /// </summary>
        public override string ShortName
        {
            get
            {
                return "EPClient";
            }
        }

        /// <summary>
        /// Gets report category
        /// </summary>
        public override CategoryType Category
        {
            get
            {
                return CategoryType.ConfigurationValidation;
            }
        }
        /// <summary>
        /// Gets report overview information description.
        /// </summary>
        public override string Overview
        {
            get
            {
                return "RHC_DiskUsage_Overview_LT";
            }
        }
        /// <summary>
        /// Gets report problem information description.
        /// </summary>
        public override string Problem
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets title to be displayed in Manage report section and select report list. 
        /// </summary>
        public override string TitleForReporting
        {
            get { return "Is Endpoint Protection using excessive disk space?"; }
        }
        /// <summary>
        /// Gets list of knowledge base information for this report.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                List<RptKb> kbList = new List<RptKb>();
                kbList.Add(NewKb("RHC_DiskUsage_KbTitle_LT", 0, "Check for disk usage issues", "TECH212722"));
                return kbList;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public RHC_DiskUsage()
        {
            // add report titles
            RptTitleList.AddRange(new RptTitle[] {
                new RptTitle(SdRptTbl.StatusType.Ok, "RHC_DiskUsage_Title_Ok_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "RHC_DiskUsage_Title_Warning_LT"),
                new RptTitle(SdRptTbl.StatusType.Error, "RHC_DiskUsage_Title_Error_LT"),
                new RptTitle(SdRptTbl.StatusType.NoData, "RHC_DiskUsage_Title_NoData_LT")
            });
        }
        /// <summary>
        /// Executes report.
        /// </summary>
        /// <returns>Executing status</returns>
        public override SdCmdTbl.Status Run()
        {
            AddTest(new DU_UserAVLogs(this, "UserAVLogs_LT", "UserAVLogsDir", false).Create());
            AddTest(new DU_MachineAVLogs(this, "MachineAVLogs_LT", "MachineAVLogsDir", false).Create());
            // Virus definition disk usage is measured only on releases before 14.5.0.
            if (EPClient.Local.MajorRelease < EPClient.MajorRelease.SEP_14_5_0)
            {
                AddTest(new DU_VirusDefs(this, "VirusDefs", "CommonVirusDefsDir", false).Create());
            }
            // Results are shown here from the tests added above, and Excluded is returned so the
            // report adds no status of its own.
            Show(true, "RHC_DiskUsage");
            return SdCmdTbl.Status.Excluded;
        }
    }
}
