/*
 * Defines one list of expected management server services, which both the scan class and the
 * report class read. The two stay in step because neither keeps its own copy.
 */
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products.SEE.Server
{
    internal class ServerServices
    {
        /// <summary>
        /// GEADSync is expected to be Manual and GENovellSync Disabled. Both are shown when
        /// stopped, and a missing GENovellSync is reported as Skip.
        /// </summary>
        internal static readonly List<ScService> List = new List<ScService>
        {
            new ScService("GEADSync", ScService.StartMode.Manual, RptServices.StatusOkOrNever) {IsDisplayedIfStopped = true},
            new ScService("GENovellSync", ScService.StartMode.Disabled, RptServices.StatusOkOrNever) {IsDisplayedIfStopped = true, StatusIfNotInstalled = SdRptTbl.StatusType.Skip}
        };
    }

    public class ScServerServices : ScProductServices
    {
        /// <summary>
        /// Gives the base scan class the shared list.
        /// </summary>
        protected override List<ScService> Services
        {
            get { return ServerServices.List; }
        }
    }

    public class RptServerServices : RptServices
    {
        private const string TitleStr = "Are the Endpoint Encryption Management Server services running?";
        public override string TitleForReporting
        {
            get { return TitleStr; }
        }

        /// <summary>
        /// Passes the same list to the base report and fills in the category and names under which
        /// it appears.
        /// </summary>
        public RptServerServices() : base(ServerServices.List)
        {
            SetCategory = ProdScan.CategoryType.Central_Management_Server;
            Name = "RptSeeServerServices";
            // Ties the report to the SeeServer product through the shared short name.
            SetShortName = SeeServer.ProductShortName;
            LTPrefix = "RptSeeServerServices";
        }
    }
}
