/*
 * Health check that lists every network adapter with whether IPv4 DHCP is on, and warns if any
 * adapter uses it. Run calls IsDHCPOn, which builds a three-column table (status, adapter name,
 * DHCP on/off) from the Nic rows and returns true if at least one adapter has DHCP on. Run turns
 * that into Warning or Ok, adds one TestResult and copies the status onto the reporter. An
 * exception during the lookup is reported and turns the result into NoData, and that is the only
 * case in which Run returns Error.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public class RHC_IPV4_DHCPOn : GenericReporter
    {
        public override string TitleForReporting
        {
            get { return "Is the server hosting Endpoint Protection Manager using DHCP?"; }
        }

        private string RptGuid = "RHC_IPV4_DHCPOn";
        private string RptOK = "RHC_IPV4_DHCPOn_OK_LT";
        private string RptError = "RHC_IPV4_DHCPOn_Error_LT";
        private string RptInfo = "RHC_IPV4_DHCPOn_Info_LT";
        private string RptWarn = "RHC_IPV4_DHCPOn_Warn_LT";
        private string RptInternalError = "RHC_IPV4_DHCPOn_InternalError_LT";
        private string COLStatus = "NICStatus_LT";
        private string COLNicName = "NICName_LTH";
        private string COLDHCPON = "NICDHCPON_LTH";
        private string DHCP_On = "DHCP_ON_LT";
        private string DHCP_Off = "DHCP_Off_LT";

        /// <summary>
        /// Outcome of the latest Run: it is reset to Ok at the start of each Run and then raised to
        /// Warning or NoData.
        /// </summary>
        internal SdRptTbl.StatusType Rpt_Status;

        public RHC_IPV4_DHCPOn()
        {
            // Information has its own title key, while Invalid reuses the OK key.
            RptTitleList.AddRange(new List<RptTitle>()
            {
                new RptTitle(SdRptTbl.StatusType.Ok, RptOK),
                new RptTitle(SdRptTbl.StatusType.Warning, RptWarn),
                new RptTitle(SdRptTbl.StatusType.Error, RptError),
                new RptTitle(SdRptTbl.StatusType.Information, RptInfo),
                new RptTitle(SdRptTbl.StatusType.Invalid, RptOK)
            });
        }

        public override Database.ProdScan.CategoryType Category
        {
            get { return Database.ProdScan.CategoryType.Health; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string Overview
        {
            get { return "RHC_IPV4_DHCPOn_OV_LT"; }
        }

        protected override string ReportName
        {
            get { return "RHC_IPV4_DHCPOn"; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName scrTitle = new ObjectName(this, this.ShortName);
                return new List<RptKb>()
                {
                    new RptKb("RHC_IPV4_DHCPOn_KBTitle_LT", scrTitle, 0, "RHC_IPV4_DHCPOn_KBPurpose_LT", "TECH102268")
                };
            }
        }

        public override SdCmdTbl.Status Run()
        {
            Rpt_Status = SdRptTbl.StatusType.Ok;

            TestsMultipleCol RptResult = new TestsMultipleCol(true);
            string RptTitle = string.Empty;

            try
            {
                // RptResult is an out argument, so the table IsDHCPOn assigns replaces the one
                // created above, even when IsDHCPOn throws after its early assignment.
                if (IsDHCPOn(out RptResult))
                {
                    Rpt_Status = SdRptTbl.StatusType.Warning;
                    RptTitle = RptWarn;
                }
                else
                    RptTitle = RptOK;
            }
            catch (Exception e)
            {
                // Clears whatever rows the out table holds, including the row IsDHCPOn's catch
                // added, so the grid shows only this single internal-error row; RptTitle stays
                // empty on this path.
                RptResult.Rows.Clear();
                e.ReportToAlvovio(Db);
                Rpt_Status = SdRptTbl.StatusType.NoData;
                Row r = new Row();
                r.Cells.Add(new StatusCell(Rpt_Status));
                r.Cells.Add(new TextCell(RptInternalError));
                RptResult.Rows.Add(r);
            }

            AddTest(new TestResult(RptGuid, Rpt_Status, RptTitle, RptResult));
            Status = Rpt_Status;
            // Warning and Ok both count as a completed run; only NoData returns Error.
            if (Rpt_Status != SdRptTbl.StatusType.NoData)
                return SdCmdTbl.Status.Ok;

            return SdCmdTbl.Status.Error;
        }

        internal Boolean IsDHCPOn(out TestsMultipleCol RptResult)
        {
            // Stays false unless some adapter has DHCP on; with no adapters at all the table is
            // empty and the result is false, which gives Ok.
            Boolean retVal = false;

            TestsMultipleCol testResult = new TestsMultipleCol(true);
            testResult.Headers = new List<Header>(new[]
                                                    {
                                                        new Header(COLStatus),
                                                        new Header(COLNicName),
                                                        new Header(COLDHCPON)
                                                    });

            testResult.ShowHeaders = true;
            testResult.ShowGridLines = true;

            // Assigned early so that the out parameter is already set if an exception occurs; on
            // success it is replaced by the filled table.
            RptResult = new TestsMultipleCol(true);

            try
            {
                SqlWhere where1 = new SqlWhere();
                where1.And(NicTbl.ipV4DHCPOn_LTH, SqlWhere.Operator.Eq, true);

                List<Nic> result = new List<Nic>(TableRow<Nic, NicTbl>.LookupList(Db));
                foreach (Nic obj in result)
                {
                    Row row = new Row();
                    // Only a true value is written, so once any adapter has DHCP on, later
                    // adapters with it off can't reset the result. Example: adapter A (on) and
                    // adapter B (off) give true, with one Warning row and one Ok row.
                    if (obj.ipV4DHCPOn)
                    {
                        retVal = obj.ipV4DHCPOn;
                    }
                    row.Cells.Add(new StatusCell(obj.ipV4DHCPOn ? SdRptTbl.StatusType.Warning : SdRptTbl.StatusType.Ok));
                    row.Cells.Add(new TextCell(obj.Name));
                    row.Cells.Add(new TextCell(obj.ipV4DHCPOn ? DHCP_On.Translate() : DHCP_Off.Translate()));
                    testResult.Rows.Add(row);
                }
            }
            catch (Exception e)
            {
                RptResult.Rows.Clear();
                e.ReportToAlvovio(Db);
                Row r = new Row();
                r.Cells.Add(new StatusCell(SdRptTbl.StatusType.NoData));
                r.Cells.Add(new TextCell(RptInternalError));
                RptResult.Rows.Add(r);
                // Rethrows after recording the error, so Run's catch decides the final NoData
                // status and rows.
                throw;
            }

            RptResult = testResult;

            return retVal;
        }
    }
}
