/*
 * Configures the shared service report with NISServices.CurrentServices and sets its category,
 * names, text prefix and one Kb entry.
 */
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Database;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public class RHC_NISServices : RptServices
    {
        public RHC_NISServices() : base(NISServices.CurrentServices)
        {
            SetCategory = ProdScan.CategoryType.Installation;
            Name = "RHC_NISServices";
            SetShortName = "NIS";
            LTPrefix = "NIS_Report_NISServices";
            AddKb("NIS_Report_NISServices_KBTitle_LT", 0, "Are the Alvovio Selsarex Internet Security drivers loaded and services running?", "https://support.example/sp/en/us/core/current/solutions/v10987297_NIS_Retail_2014_en_us?filter=&q=autofix");
        }

        /// <summary>
        /// The Ok title is used only for Ok; every other status, including Unknown, gets the error
        /// title.
        /// </summary>
        public override string Title
        {
            get { return Status == SdRptTbl.StatusType.Ok ? "NIS_Report_NISServices_Title_Ok_LT" : "NIS_Report_NISServices_Title_Error_LT"; }
        }

    }
}
