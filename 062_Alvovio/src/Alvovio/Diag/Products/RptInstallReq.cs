/*
 * Sets up a system requirements report for the product and runs it. The constructor fills the
 * inherited settings, and Run registers a knowledge base entry, lets the base class do the checks,
 * then runs the additional reports.
 */
using Alvovio.Diag;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Products
{
    public class RptInstallReq : RptSystemRequirements
    {
        public RptInstallReq()
        {
            Name = "VipAccess_InstallReq";
            SetCategory = CategoryType.OsCheck;
            SetShortName = VipAccess.ProductShortName;
            TitleProductName = "VIP Access Desktop 2.1";
            IEMajorVersionRequired = 7;
        }

        public override SdCmdTbl.Status Run()
        {
            // The entry is added before base.Run so it is already registered while the requirement
            // checks run.
            AddKb("VipAcccessInstallReqKB_LT", 0, "Vip Access installation requirements", "http://www.vendor.example/vip-authentication-service/system-requirements");
            var status = base.Run();
            RunAdditionalReports();
            return status;
        }

    }
}
