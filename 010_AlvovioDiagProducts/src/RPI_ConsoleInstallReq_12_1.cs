using System;
using System.ServiceProcess;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    #region System Requirement Reports
    /// <summary>
    /// Sets thresholds for the system-requirements check in the constructor. Run then adjusts some
    /// of them depending on whether the manager is already installed, and adds the cluster, client
    /// and manager checks.
    /// </summary>
    public class RPI_ConsoleInstallReq_12_1 : RptSystemRequirements
    {
        /// <summary>
        /// Gets the test title text for the report.
        /// </summary>
        /// <returns>Title for the report</returns>
        public override string Title
        {
            get
            {
                switch (Status)
                {
                    case SdRptTbl.StatusType.Okay:
                        return "EPConsole_SysReq_TitleOk_LT";
                    case SdRptTbl.StatusType.Warning:
                        return "EPConsole_SysReq_TitleWarn_LT";
                    case SdRptTbl.StatusType.Error:
                        return "EPConsole_SysReq_TitleError_LT";
                    default:
                        return base.Title;
                }
            }
        }

        /// <summary>
        /// Title text to use when generating report output.
        /// </summary>
        public override string TitleForReporting
        {
            get
            {
                return "Does your computer meet the system requirements for " +
                    "Alvovio Endpoint Protection Manager 12.1.x?";
            }
        }
        /// <summary>
        /// Report constructor
        /// </summary>
        public RPI_ConsoleInstallReq_12_1()
        {
            Name = "EPConsole_ReportInstallReq";
            SetCategory = CategoryType.PPlan;
            SetShortName = "EPConsole";
            LTPrefix = "EPConsole_SysReq";
            DiskSpaceSystemMBRequired = 40 * 1024; // Required amount of disk space is 40GB
            RamMB32bitRecommended = 8 * 1024;      // Recommended amount of RAM is 8GB
            RamMB64bitRecommended = 8 * 1024;      // Recommended amount of RAM is 8GB                  
            ResolutionRequired = "1024:768";       // Minimum resolution required for product GUI
            IEMajorVersionRequired = 11;          // IE version required; 11 or greater
        }
        /// <summary>
        /// Run the report
        /// </summary>
        /// <returns>SdCmdTbl.Status indicating the status of the test</returns>
        public override SdCmdTbl.Status Run()
        {
            // If the manager is already installed, the upgrade case asks for more RAM and disk
            // than a fresh install: 8GB and 200GB instead of 2GB and 100GB. These values must be
            // set before base.Run reads them.
            if (SdProd.IsInstalled(Db, SdProd.ProductShortName.EPConsole.ToString()))
            {
                DiskSpaceSystemMBRecommended = 200 * 1024;  // Recommended amount of disk space is 200GB
                RamMB32bitRequired = 8 * 1024;              // Required amount of RAM is 8GB
                RamMB64bitRequired = 8 * 1024;              // Required amount of RAM is 8GB
            }
            else
            {
                DiskSpaceSystemMBRecommended = 100 * 1024;  // Recommended amount of disk space is 100GB
                RamMB32bitRequired = 2 * 1024;              // Required amount of RAM is 2GB
                RamMB64bitRequired = 2 * 1024;              // Required amount of RAM is 2GB
            }

            AddKb("EPConsole_RPI_ConsoleInstallReq_KBTitle_LT", 0,
                "EPConsole_RPI_ConsoleInstallReq_Purpose_LT",
                "TECH163829");

            // The base status is captured here, before the extra checks add their tests. Warnings
            // added afterwards therefore do not change the returned value.
            SdCmdTbl.Status retVal = base.Run();

            // Check if cluster service is installed.
            WarnIfClusterService();

            // Check for conflicting client installed.
            ErrorIfConflictingClient();

            // Check for conflicting manager installed.
            ErrorIfConflictingManager();     

            base.RunAdditionalReports();
            return retVal;
        }

        /// <summary>
        /// Warn if cluster service is present.
        /// </summary>
        private void WarnIfClusterService()
        {
            try
            {
                SdSystem sys =
                    DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);

                // The match ignores case. Any failure to read the system record is swallowed, so
                // no warning is added in that case.
                if (sys.Name.ToLowerInvariant().Contains("cluster server"))
                {
                    AddTest(new RptTestSingleCol(
                        "ClusterServer",
                        SdRptTbl.StatusType.Warning,
                        LTPrefix + "_Cluster_LT"));
                }
            }
            catch { }
        }

        private void InfoIfXP()
        {
            try
            {
                SdSystem sys =
                    DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);

                if (sys.OsType == SdOs.OsType.Xp)
                {
                    AddTest(new RptTestSingleCol(
                        "OnXP",
                        SdRptTbl.StatusType.Info,
                        LTPrefix + "_OnXP_LT"));
                }
            }
            catch { }
        }

        /// <summary>
        /// Check for 12.1 or 14.0 client (conflict). If they have either give warning.
        /// </summary>
        private void ErrorIfConflictingClient()
        {
            try
            {
                SdProd epClient = SdProd.Lookup(Db, "EPClient");
                if (epClient.Status == ProductStatus.Installed)
                {
                    SdVersion productVersion = new SdVersion(SdVersion.Type.Alvovio, epClient.Version);
                    // The first branch matches a 12.1.x client with any build. Every version
                    // outside 14.1 reaches the second branch as well, so a 12.1 client is tested
                    // first and gets the same message.
                    if (productVersion.CompareTo("12.1") == SdVersion.Result.EqualBuildDiffer)
                    {
                        AddTest(new RptTestSingleCol(
                            "ClientInstalled",
                            SdRptTbl.StatusType.Warning,
                            BuildLT("ClientConflict", epClient.Name, epClient.Version, "EPConsole_LT", "12.1")));
                    }
                    else if (productVersion.CompareTo("14.1") != SdVersion.Result.EqualBuildDiffer)
                    {
                        AddTest(new RptTestSingleCol(
                      "ClientInstalled",
                      SdRptTbl.StatusType.Warning,
                      BuildLT("ClientConflict", epClient.Name, epClient.Version, "EPConsole_LT", "12.1")));
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// Check for 12.1 or 14.0 manager (conflict). If they have a 14.0 manager, goood to go.
        /// If they have a 12.1 manager, upgrade! 
        /// </summary>
        private void ErrorIfConflictingManager()
        {
            // Unlike the other checks, this one has no try/catch. A failing lookup or version
            // parse throws out of Run.
            SdProd epManager = SdProd.Lookup(Db, "EPConsole");
            if (epManager.Status == ProductStatus.Installed)
            {
                //Get the version of the manager
                SdVersion productVersion = new SdVersion(SdVersion.Type.Alvovio, epManager.Version);
                //If they have a 12.1 manager, print an upgrade message. FIRST CHECK!!! Because 12.1 < 14.0.
                if (productVersion.CompareTo("12.1") == SdVersion.Result.EqualBuildDiffer)
                {
                    AddTest(new RptTestSingleCol(
                           "MgrInstalled",
                           SdRptTbl.StatusType.Warning,
                           BuildLT("MgrUpgrade", epManager.Name, epManager.Version, "EPConsole_LT", "14.0")));
                }
                //If they have 14.0 manager, good to go
                else if (productVersion.CompareTo("14.1") == SdVersion.Result.EqualBuildDiffer)
                {
                    AddTest(new RptTestSingleCol(
                          "MgrInstalled",
                          SdRptTbl.StatusType.Info,
                          BuildLT("MgrInstalled", epManager.Name, epManager.Version, "EPConsole_LT", "14.0")));
                }
                //If they have an older 11.0 manager, give the conflict error message.
                else
                {
                    AddTest(new RptTestSingleCol(
                          "MgrInstalled",
                          SdRptTbl.StatusType.Warning,
                          BuildLT("MgrDowngrade", epManager.Name, epManager.Version, "EPConsole_LT", "14.0")));
                }
            }
        }

        /// <summary>
        /// Builds a pipe-separated message key with its arguments. For example,
        /// BuildLT("MgrUpgrade", "Mgr", "12.1.6", "EPConsole_LT", "14.0") gives "|
        /// EPConsole_SysReq_MgrUpgrade_LT|Mgr|12.1.6|EPConsole_LT|14.0".
        /// </summary>
        private string BuildLT(string id, params string[] args)
        {
            string text = "| EPConsole_SysReq_" + id + "_LT";
            foreach (string s in args)
            {
                text = text + "|" + s;
            }

            return text;
        }
    }
    #endregion // System Requirement Reports
}
