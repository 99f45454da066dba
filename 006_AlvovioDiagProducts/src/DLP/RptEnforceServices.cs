/*
 * Defines the Windows service report and its collector for the Enforce server, both taking their
 * service entries from EnforceServices. The report receives the list once, at construction. The
 * collector builds a fresh list, with a new version lookup, each time Services is read.
 */
using Alvovio.Diag.Framework.SReporter;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using System.Collections.Generic;
using Alvovio.Diag.Products.Report;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products.DLP
{
    /// <summary>Reports on the status of data loss prevention server services.
    /// </summary>
    public class RptEnforceServices : RptServices
    {
        const string TitleStr = "Are the Data Loss Enforce drivers and services running?";
        public RptEnforceServices()
            : base(new EnforceServices().List)
        {
            SetCategory = ProdScan.CategoryType.ProductDiagnostics;
            Name = "RptEnforceServices";
            SetShortName = "Enforce";
            LTPrefix = "RptEnforceServices";
        }

        public override string TitleForReporting
        {
            get { return TitleStr; }
        }
        public override string Title
        {
            // Returns a localization key rather than display text. The Ok key is returned only
            // when Status is Ok, and the Error key for every other status.
            get { return (Status == SdRptTbl.StatusType.Ok) ? "RptEnforceServices_Title_Ok_LT" : "RptEnforceServices_Title_Error_LT"; }
        }

    }

    /// <summary>ScEnforceServices - A collector to collect the data loss prevention
    /// server services
    /// </summary>
    public sealed class ScEnforceServices : ScDlpServices
    {
        protected override List<ScService> Services { get { return new EnforceServices().List; } }
    }

}
