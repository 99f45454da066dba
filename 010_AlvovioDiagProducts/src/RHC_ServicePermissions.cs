/*
 * Health check on the permissions of three services used by the manager. Run walks the fixed name
 * list in order. For each service that ServiceExist can look up, it adds the permissions test
 * built by RptRU5ServicePermissions. For each service it can't find, it adds an Ok single-column
 * test saying the service is not installed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
namespace Alvovio.Diag.Products
{
    public class RHC_ServicePermissions : Reporter
    {
        public override string TitleForReporting
        {
            get { return "Are the services for Endpoint Protection Manager configured with the correct permissions?"; }
        }

        public override string ShortName
        {
            get { return "EPConsole"; }
        }

        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Health; }
        }

        public override string Overview
        {
            get { return "EPConsole_RHC_ServicePermissions_Overview_LT"; }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        #region KB List

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb>
                    {
                        NewKb("EPConsole_RHC_ServicePermissions_KbTitle1_LT", 0,
                            "Explanation of new permissions context for SEPM 12.1 RU5", "TECH224312"),
                        NewKb("EPConsole_RHC_ServicePermissions_KBTitle2_LT", 1, 
                            "Login error solution for SEPM 12.1 RU5", "TECH216042")
                    };
            }
        }
        #endregion

        /// <summary>
        /// Checked in this order with one test per name, so adding a name here adds one test to the
        /// report.
        /// </summary>
        String[] _SEPMServicesToCheck = new String[] { "semsrv", "semwebsrv", "SQLANYs_sem5" };

        public RHC_ServicePermissions()
        {
            RptTitleList.AddRange(new[]
                {
                    new RptTitle(SdRptTbl.StatusType.Ok,
                                 "EPConsole_RHC_ServicePermissions_Title_Ok_LT"),
                    new RptTitle(SdRptTbl.StatusType.Warning,
                                 "EPConsole_RHC_ServicePermissions_Title_Warning_LT"),
                    new RptTitle(SdRptTbl.StatusType.Error,
                                 "EPConsole_RHC_ServicePermissions_Title_Error_LT"),
                    new RptTitle(SdRptTbl.StatusType.NoData,
                                 "EPConsole_RHC_ServicePermissions_Title_NoData_LT")
                });
        }

        public override SdCmdTbl.Status Run()
        {
            foreach (String sepmServiceName in _SEPMServicesToCheck)
            {
                if (ServiceExist(sepmServiceName))
                {
                    AddTest(new RptRU5ServicePermissions(this, sepmServiceName).Create());
                }
                else
                {
                    // The test name is formatted with the service name, so each missing service
                    // gets its own distinct test entry.
                    String testName = LtString.Format("RptRU5ServicePermissions_NoData_LT", sepmServiceName);
                    // A missing service is reported as Ok, so an absent service does not by itself
                    // lower the report's result.
                    AddTest(new RptTestSingleCol(testName, SdRptTbl.StatusType.Ok,
                        LtString.Format("RptServices_NotInstalled_LT", sepmServiceName)));
                }
            }

            // Returns Ok in every case; the per-service outcomes live in the added tests.
            return SdCmdTbl.Status.Ok;
        }

        private Boolean ServiceExist(String inService)
        {
            // A lookup that throws is logged and treated the same as one that returns null: either
            // way the service counts as not existing.
            Boolean retVal = false;
            Service serviceObj = null;
            try
            {
                serviceObj = Service.Lookup(Db, inService);
            }
            catch (Exception e)
            {
                Log(e, false, "");
            }
            retVal = !(serviceObj == null);
            return retVal;
        }

    }
}
