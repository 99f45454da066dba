/*
 * Reports, on W2K3 and W2K3x64 machines only, whether an update whose patch name contains KB940349
 * appears among the scanned OS updates. Run always registers the knowledge-base entry first. It
 * then sets NotApplicable on other OS types, or adds one single-column test that is Healthy when
 * the update is found and Degraded when it is not.
 */
using System;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    using IO = System.IO;
    using Db = Alvovio.Diag.Framework.Db;

    public class RBP_W2k3_KB940349: GenericReporter
    {
        private string _Title = "MsftOs_RBP_W2k3_KB940349_Title_LT";
        private string RptGuid = "RBP_W2k3_KB940349";
        private string RptOK = "MsftOs_RBP_W2k3_KB940349_OK_LT";
        private string RptError = "MsftOs_RBP_W2k3_KB940349_Error_LT";
        private string RptInternalError = "MsftOs_RBP_W2k3_KB940349_InternalError_LT";

        #region Properties
        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.HighAvailabilityAndRecovery; }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        public override string Overview
        {
            get { return "MsftOs_RBP_W2k3_KB940349_LT"; }
        }

        public override string Title
        {
            get { return _Title; }
        }

        protected override string ReportName
        {
            get { return "RBP_W2k3_KB940349"; }
        }

        public override string TitleForReporting
        {
            get { return "Checks that the Windows 2003 Volume Shadow Copy Service (VSS) update rollup package 940349 is installed"; }
        }
        #endregion

        private bool HotFixInstalled()
        { 
            bool bFound = false;
            SqlWhere whereStmt = new SqlWhere();
            // The pattern matches the KB number anywhere in the patch name.
            whereStmt.And(MSIOsUpdatesTbl.PatchName_LTH, SqlWhere.Operator.Like, "%KB940349%");
            
            try
            {
                // Any non-null lookup result counts as installed.
                if (!(MSIOsUpdates.Lookup(Db, whereStmt, null) == null)) { bFound = true; }
            }
            catch (Exception detailsException)
            {
                // A failed lookup is logged and reads as not installed, which Run reports as
                // Degraded rather than as an internal error.
                detailsException.ReportTo(ReportException.To.Log, Db);
                return false;
            }
            return bFound;
        }
        
        public override SdCmdTbl.Status Run()
        {
            // Added before the OS check, so the KB entry is present even when the result is
            // NotApplicable.
            AddKb("MsftOs_RBP_W2k3_KB940349_KBTitle_LT", 0,"MsftOs_RBP_W2k3_KB940349_KBPurpose_LT", "TECH130878");

            SdSystem oSystem = DbVarClass<SdSystem >.Lookup(Db, App.Current.ExecutionDir);
            if (oSystem.OsType == SdOs.OsType.W2K3 || oSystem.OsType == SdOs.OsType.W2K3x64)
            {
                SdRptTbl.StatusType rStatus = SdRptTbl.StatusType.Healthy;
                RptTest rpt = null;
                string rptMsg = "";
                try
                {
                    if (!HotFixInstalled())
                    {
                        rStatus = SdRptTbl.StatusType.Degraded;
                        rptMsg = RptError;
                    }
                    else
                    {
                        rStatus = SdRptTbl.StatusType.Healthy;
                        rptMsg = RptOK;
                    }
                }
                catch (Exception exMajor)
                {
                    exMajor.ReportToAlvovio(Db);
                    rStatus = SdRptTbl.StatusType.Failed;
                    rpt = new RptTestSingleCol(RptGuid, rStatus, RptInternalError);
                }
                rpt = new RptTestSingleCol(RptGuid, rStatus, rptMsg);

                AddTest(rpt);
                return rStatus == (SdRptTbl.StatusType.Failed) ? SdCmdTbl.Status.MinFlags : SdCmdTbl.Status.Success;
            }
            else
            {
                Status = SdRptTbl.StatusType.NotApplicable;
                return SdCmdTbl.Status.Success;
            }
        }
        
    }
}
