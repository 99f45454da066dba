/*
 * Reports whether debug logging is enabled for the endpoint client. Run adds one test built by
 * Vpdebug and one built by Wpp_etl, each given this reporter and a test name, and then returns
 * Completed. All detection logic lives in those two builders.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    [ProdScanClassPublic]
    public class RHC_DebugStatus : Reporter
    {
        public override string ShortName => "EPClient";

        public override CategoryType Category => CategoryType.EpClientCheckup;

        public override string Overview
        {
            get { return "RHC_DebugStatus_Overview_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public RHC_DebugStatus(): base()
        {
            // A NoData title is included alongside Ok, Warning and Error, so a report whose tests
            // find no data gets its own heading.
            RptTitleList.AddRange(new[]
            {
                new RptTitle(SdRptTbl.StatusType.Ok, "RHC_DebugStatus_Title_Ok_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "RHC_DebugStatus_Title_Warning_LT"),
                new RptTitle(SdRptTbl.StatusType.Error, "RHC_DebugStatus_Title_Error_LT"),
                new RptTitle(SdRptTbl.StatusType.NoData, "RHC_DebugStatus_Title_NoData_LT")
            });
        }
     
        // ------------------------------------------------------------------------
        public override string TitleForReporting
        {
            get { return "Is Vpdebug logging enabled for Alvovio Endpoint Protection?" ; }
        }
        
        // ------------------------------------------------------------------------
        public override List<RptKb> RptKbList
        {
            get
            {
                var list = new List<RptKb>();
                list.Add(NewKb("RHC_DebugStatus_KbTitle_LT", 0, "Check for debug logging", "TECH102939"));
                return list;
            }
        }
		

        public override SdCmdTbl.Status  Run()
        {
            // Vpdebug and Wpp_etl each return their test from Create, and each is added as a
            // separate row, Vpdebug first.
            AddTest(new Vpdebug(this, "Vpdebug").Create());
            AddTest(new Wpp_etl(this, "WPP").Create());

            return SdCmdTbl.Status.Completed;
        }

    }
}
