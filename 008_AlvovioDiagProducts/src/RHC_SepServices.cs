/*
 * A services report that passes SepServices.ForThisSystem to the RptServices base, which does the
 * checking. The constructor sets naming, the string prefix and a KB entry, and Title returns the
 * Ok string only for an Ok status and the Error string otherwise.
 */
using System.Windows.Forms;

using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RHC_SepServices : Alvovio.Diag.Products.RptServices
    {
        public override string TitleForReporting
        {
            get { return "Are the Endpoint Protection drivers and services running?"; }
        }

        /// <summary>
        /// The service list is chosen for this system when the base is constructed, before any of
        /// the settings below.
        /// </summary>
        public RHC_SepServices():base(SepServices.ForThisSystem)
        {
            SetCategory = Alvovio.Diag.Database.ProdScan.CategoryType.Reporter;
            Name = "RHC_SepServices";
            SetShortName = "EPClient";
            LTPrefix = "EPClient_Report_SepServices";
            AddKb("EPClient_Report_SepServices_KBTitle_LT", 0, "Are the Alvovio Endpoint Protection drivers loaded and services running?", "TECH92415");
        }

        public override string Title
        {
            get
            {
                return Status == SdRptTbl.StatusType.Ok ? "EPClient_Report_SepServices_Title_Ok_LT" : "EPClient_Report_SepServices_Title_Error_LT";
            }
        }
    }
}
