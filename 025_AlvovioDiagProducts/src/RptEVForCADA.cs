///// <summary>
///// Check if EV is installed on a computer
///// </summary>

using System;
using System.Collections.Generic;
using Alvovio.Diag.Products;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Management;
using Alvovio.Diag.Os;

using Alvovio.Diag.Database.ProdScan;


namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Reports which of two registry-detected components are present: each detection method adds an
    /// Ok row when its value exists, and Run then adds one NoKb row under ID EVCOMP naming
    /// whichever combination is missing.
    /// </summary>
    public class RptEVForCADA : Diag.Framework.GenericReporter
    {
        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return Alvovio.Diag.Database.ProdScan.CategoryType.Utility; }
        }

        public override string Overview
        {
            get { return "EVService_Overview_LT"; }
        }
        public override string Problem
        {
            get { return String.Empty; }
        }
        protected override string ReportName
        {
            get { return "EVService_ReportName_LT"; }
        }

        public RptEVForCADA()
        {

            // One title per status. The NoKb entry carries literal text, while the other four
            // carry resource keys.
            RptTitleList.AddRange(new RptTitle[] { new RptTitle(SdRptTbl.StatusType.Ok, "EVService_OK_LT"),
															new RptTitle(Diag.Tables.SdRptTbl.StatusType.Warning, "EVService_WARNING_LT"), 
															new RptTitle( Diag.Tables.SdRptTbl.StatusType.Error, 
																"EVService_ERROR_LT"), 
															new RptTitle(Diag.Tables.SdRptTbl.StatusType.All, 
																"EVService_ALL_LT"),
																new RptTitle(Diag.Tables.SdRptTbl.StatusType.NoKb, "Enterprise vault components configuration information.")});

        }
        /// <summary>
        /// return true if EVAPI is detected.
        /// </summary>
        /// <returns></returns>
        private bool IsEVAPIRuntime()
        {
            // Starts false and is set only when the registry value is found, so a null or
            // non-existent lookup adds no row and returns false.
            bool isValidEVAPI = false;
            string EVAPITest = "ChkEV";
            // A null result and a result whose Exists is false are handled alike. Reading passes
            // SystemView.x32 as the registry view.
            StRegValue c = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\KVS\Enterprise Vault\API Runtime\Install", "version", SystemView.x32);
            if (c != null && c.Exists)
            {
                // The found version is formatted into the Ok row, so the report shows which
                // runtime version was detected.
                this.AddTest(new RptTestSingleCol(EVAPITest, 
                    Diag.Tables.SdRptTbl.StatusType.Ok, LtString.Format("EVService_API_LT", 
                    c.Value.ToString())));
                isValidEVAPI = true;
            }
            return isValidEVAPI;
        }
        /// <summary>
        /// return true if the EV server installation is detected.
        /// </summary>
        /// <returns></returns>
        private bool IsEVService()
        {
            bool isEVService = false;
            // Only the presence of the Content value decides the result; its contents are never
            // examined. A failure in this lookup sits outside the try, so it reaches Run's
            // handler.
            StRegValue s = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\KVS\Enterprise Vault\Install", "Content", SystemView.x32);

            string inService = "EVServicenstaller";

            try
            {
                if (s != null && s.Exists)
                {
                    AddTest(new RptTestSingleCol(inService, SdRptTbl.StatusType.Ok, "EVService_Installer_LT"));
                    isEVService = true;
                }
                else
                {
                    isEVService = false;
                }
            }
            catch (Exception ex)
            {
                // An error inside the check is logged as a warning and the method returns false.
                // isEVService is assigned only after AddTest succeeds, so Run reports the server
                // as missing rather than failing.
                new CmdLogEntry(new ObjectName(this), Diag.Tables.SdCmdLogTbl.EntryType.Warning, (ex.InnerException ?? ex).ToString()).Write(Db);
            }
            return isEVService;
        }

        public override Diag.Tables.SdCmdTbl.Status Run()
        {
            try
            {
                // Both checks run before any branching so each can add its own Ok row first. For
                // example, API present and server absent gives an Ok API row followed by the
                // NoInstaller NoKb row.
                bool isEVAPI = IsEVAPIRuntime();
                bool isEVService = IsEVService();
                // The three inner branches cover every case this outer test admits. When both
                // components are found, no NoKb row is added.
                if (!isEVAPI || !isEVService)
                {
                    if (!isEVAPI && isEVService)
                    {
                        AddTest(new RptTestSingleCol("EVCOMP", SdRptTbl.StatusType.NoKb, "EVService_NOAPI_LT"));
                    }
                    else if (isEVAPI && !isEVService)
                    {
                        AddTest(new RptTestSingleCol("EVCOMP", SdRptTbl.StatusType.NoKb, "EVService_NoInstaller_LT"));
                    }
                    else if (!isEVAPI && !isEVService)
                    {
                        AddTest(new RptTestSingleCol("EVCOMP", SdRptTbl.StatusType.NoKb, "EVService_NoInstallerAPI_LT"));
                    }
                }
                // Ok is returned whether or not the components were found; the findings are
                // carried by the rows.
                return SdCmdTbl.Status.Ok;
            }
            catch (Exception ex)
            {
                // Logs the inner exception when one is set, otherwise the exception itself, and
                // returns Failed.
                new CmdLogEntry(new ObjectName(this), Diag.Tables.SdCmdLogTbl.EntryType.Warning, (ex.InnerException ?? ex).ToString()).Write(Db);
                return SdCmdTbl.Status.Failed;
            }
        }
    }
}
