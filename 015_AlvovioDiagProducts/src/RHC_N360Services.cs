/*
 * Reports whether the N360 drivers and services listed by N360Services.CurrentServices are in
 * their expected states. The constructor fills in the category, name, string prefix and one KB
 * entry.
 */
using Alvovio.Diag.Tables;
using NIS = Alvovio.Diag.Products.N360;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Diag.Products
{
    public class RHC_N360Services : RptServices
    {
        public RHC_N360Services()
            : base(N360Services.CurrentServices)
        {
            SetCategory = CategoryType.Troubleshooting;
            Name = "RHC_N360Services";
            SetShortName = "N360";
            LTPrefix = "N360_Report_NISServices";
            AddKb("N360_Report_NISServices_KBTitle_LT", 0, "Are the Alvovio Selsarex 360 drivers loaded and services running?",
                  @"https://support.example/kb/v10987297");
        }

        public override string Title
        {
            get
            {
                // Any status other than Ok, including Warning, shows the Error title.
                if (Status == SdRptTbl.StatusType.Ok)
                    return "N360_Report_NISServices_Title_Ok_LT";
                else
                    return "N360_Report_NISServices_Title_Error_LT";
            }
        }
    }
}
