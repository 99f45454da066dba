/*
 * Services report for the current EPMP product: the constructor derives the name, short name and
 * localized-string prefix from the product's short name, and Title returns the Ok key only for Ok
 * status and the Error key for every other status.
 */
using Alvovio.Diag.Os;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public class RHC_NISServices : RptServices
    {
        private string prodshortname;

        public RHC_NISServices() : base(NISServices.CurrentServices)
        {
            prodshortname = EPMP.CurrentProductSettings.Prod_ShortName;
            this.SetCategory = Alvovio.Diag.Database.ProdScan.CategoryType.SYSTEM;
            // For example, short name "NIS" gives "RHC_NISServices".
            this.Name = "RHC_" + prodshortname + "Services";
            this.SetShortName = prodshortname;
            this.LTPrefix = prodshortname + "_Report_NISServices";
        }

        public override string Title
        {
            get
            {
                if (Status != Tables.SdRptTbl.StatusType.Ok)
                {
                    return prodshortname + "_Report_NISServices_Title_Error_LT";

                }

                else
                {
                    return prodshortname + "_Report_NISServices_Title_Ok_LT";
                }
            }
        }

    }
}
