/*
 * Reports the state of the Windows services listed by GetVipServices.Services, the same list the
 * collector checks. The inherited services report works out Status, and Title turns that status
 * into a text key.
 */
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;



namespace Alvovio.Diag.Products
{
    #region RptVipServices

    public class RptVipServices : RptServices
    {
        public RptVipServices()
            : base(GetVipServices.Services)
        {
            SetCategory = CategoryType.Products;
            Name = new ObjectName().ToString();
        }

        public override string ShortName { get { return VipAccess.ProductShortName; } }

        public override string Title
        {
            get
            {
                // Partial gives the error key and All gives the ok key. Any other status gives the
                // unknown key.
                switch (Status)
                {
                    case SdRptTbl.StatusType.Partial: return "VipDesktopServicesError_LT";
                    case SdRptTbl.StatusType.All: return "VipDesktopServicesOk_LT";
                    default: return "VipDesktopServicesUnknown_LT";
                }
            }
        }
    }
    #endregion
}
