/*
 * Checks IIS presence and version from scanned product data. Run calls IsIISInstalled, which adds
 * an Info row with the version and then one IsIISInstalled row. That row is Ok for versions 5.x to
 * 7.x, Error for other versions or when IIS is absent, and Unknown if anything throws. Title maps
 * Ok and Error to their own keys and every other status to the unknown key.
 */
using System;
using System.Collections.Generic;


using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RPIHC_IISInstalled : Reporter
    {
        public override String TitleForReporting
        {
            get { return "Is the correct version of IIS installed?"; }
        }
        public override String ShortName { get { return "EPConsole"; } }
        public override CategoryType Category { get { return CategoryType.UsageProblem; } }
        public override String Overview
        {
            get { return "EPConsole_RPIHC_IISInstalled_Overview_LT"; }
        }
        public override String Problem { get { return String.Empty; } }
        public override String Title
        {
            get
            {
                if (this.Status == SdRptTbl.StatusType.Ok)
                {
                    return "EPConsole_RPIHC_IISInstalled_LT";
                }
                if (this.Status == SdRptTbl.StatusType.Error)
                {
                    return "EPConsole_RPIHC_IISInstalledErr_LT";
                }
                return "EPConsole_RPIHC_IISInstalledUnknown_LT";
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb>
                {
                    base.NewKb("EPConsole_RPIHC_IISInstalled_KBTitle_LT", 0, "", "TECH92099"),
                };
            }
        }

        public override SdCmdTbl.Status Run()
        {
            this.IsIISInstalled();

            // Always returns Done; the outcome lives in the rows added.
            return SdCmdTbl.Status.Done;
        }

        private void IsIISInstalled()
        {
            try
            {
                if (SdProd.IsInstalled(this.Db, "MsftIIS"))
                {
                    String version = SdProd.GetVersion(this.Db, "MsftIIS");
                    // The version row is added before the support check, so it stays in the report
                    // even if the check below throws.
                    this.AddTest(new RptTestSingleCol("IISVersion", SdRptTbl.StatusType.Info, "| EPConsole_RPIHC_IISInstalled_Version_LT|" + version));
                    // A prefix check on the raw string: "7.5" passes, while "8.0" and "10.0" fail.
                    // A value such as "70" also fails, because the dot is required.
                    if (version.StartsWith("7.") || version.StartsWith("6.") || version.StartsWith("5."))
                    {
                        this.AddTest(new RptTestSingleCol("IsIISInstalled", SdRptTbl.StatusType.Ok, "EPConsole_RPIHC_IISInstalled_Supported_LT"));
                    }
                    else
                    {
                        this.AddTest(new RptTestSingleCol("IsIISInstalled", SdRptTbl.StatusType.Error, "EPConsole_RPIHC_IISInstalled_NotSupported_LT"));
                    }
                }
                else
                {
                    this.AddTest(new RptTestSingleCol("IsIISInstalled", SdRptTbl.StatusType.Error, "EPConsole_RPIHC_IISInstalled_NotInstalled_LT"));
                }
            }
            catch (System.Exception)
            {
                // Exceptions from the install or version lookups end here with an Unknown row.
                // That includes StartsWith on a null version.
                this.AddTest(new RptTestSingleCol("IsIISInstalled", SdRptTbl.StatusType.Unknown, "EPConsole_RPIHC_IISInstalledUnknown_LT"));
            }
        }
    }
}
