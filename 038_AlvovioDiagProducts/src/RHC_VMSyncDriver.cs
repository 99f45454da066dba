/*
 * Reports whether the VMware sync driver is installed on a guest. The result is Warning if
 * VMSyncDriverInstalled is true, Ok if it is false, and NoData when IsVmGuest returns false or the
 * check throws. Run creates a separate VMWareTools instance for each query, adds exactly one
 * single-line test and stores the status on the reporter. NoData makes Run return
 * FailedAboveTheLine.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Products.WinVMWare;

namespace Alvovio.Diag.Products
{
    public class RHC_VMSyncDriver : GenericReporter
    {
        public RHC_VMSyncDriver()
        {
            // The field initializers below run before this constructor body, so RptOK, RptWarn and
            // RptError already hold their keys. AnyStatus falls back to the OK text, and NoData
            // has no title entry of its own.
            this.RptTitleList.AddRange(new RptTitle[]{
                new RptTitle( SdRptTbl.StatusType.Ok, RptOK),
                new RptTitle( SdRptTbl.StatusType.Warning, RptWarn),
                new RptTitle( SdRptTbl.StatusType.Error, RptError),
                new RptTitle( AnyStatus, RptOK)
            }
            );
        }

        #region Reporting

        string RptGuid = "RHC_VMSyncDriver";
        string RptOK = "MsftOs_RHC_VMSyncDriver_OK_LT";
        string RptNoData = "MsftOs_RHC_VMSyncDriver_NoData_LT";
        string RptError = "MsftOs_RHC_VMSyncDriver_Error_LT";
        string RptWarn = "MsftOs_RHC_VMSyncDriver_Warn_LT";
        string RptInternalError = "MsftOs_RHC_VMSyncDriver_InternalError_LT";
        #endregion

        public override CategoryType Category
        {
            get
            {
                return CategoryType.OsConfiguration;
            }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        public override string Overview
        {
            get
            {
                return "MsftOs_RHC_VMSyncDriver_OV_LT";
            }
        }

        protected override string ReportName
        {
            get { return "RHC_VMSyncDriver_LT"; }
        }

        public override string TitleForReporting
        {
            get
            {
                return "Check the VMware Filesystem Sync Driver";
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                // A new knowledge-base list is built on each read, keyed by this reporter's
                // ShortName.
                var productObjectName = new ObjectName(this, this.ShortName);
                return new List<RptKb> {new RptKb("MsftOs_RHC_VMSyncDriver_KBTitle_LT", productObjectName, 0, "MsftOs_RHC_VMSyncDriver_KBPurpose_LT", "TECH69225")};
            }
        }

        public override SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Ok;
            RptTest rptTest = null;

            try
            {
                // The driver is only checked after IsVmGuest succeeds; the two calls use separate
                // VMWareTools instances.
                if (new VMWareTools().IsVmGuest())
                {
                    if (new VMWareTools().VMSyncDriverInstalled())
                    {
                        status = SdRptTbl.StatusType.Warning;
                        rptTest = new RptTestSingleCol(RptGuid, status, RptWarn);
                    }
                    else
                    {
                        status = SdRptTbl.StatusType.Ok;
                        rptTest = new RptTestSingleCol(RptGuid, status, RptOK);
                    }
                }
                else
                {
                    // A non-guest machine is reported the same way as an internal failure in
                    // status terms, so Run returns FailedAboveTheLine for it too.
                    status = SdRptTbl.StatusType.NoData;
                    rptTest = new RptTestSingleCol(RptGuid, status, RptNoData);
                }
            }
            catch (Exception e)
            {
                // The exception is reported and replaced by an internal-error test, so exactly one
                // test is added on every path.
                e.ReportToAlvovio(Db);
                status = SdRptTbl.StatusType.NoData;
                rptTest = new RptTestSingleCol(RptGuid, status, RptInternalError);
            }

            AddTest(rptTest);
            this.Status = status;

            if (status != SdRptTbl.StatusType.NoData)
            {
                return SdCmdTbl.Status.Success;
            }
            else
            {
                return SdCmdTbl.Status.FailedAboveTheLine;
            }
        }
    }
}
