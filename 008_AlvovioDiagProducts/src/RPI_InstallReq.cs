/*
 * Two reporters extend RptSystemRequirements to check whether a machine meets the Endpoint
 * Protection requirements, one for local installs and one for remote installs. Each constructor
 * sets the report identity and the hardware and software thresholds. Each Run registers KB
 * references, then lets base.Run evaluate those thresholds, then adds tests for any installed
 * client or console, found through SdProd.Lookup and compared with SdVersion. Findings are
 * recorded with AddTest as pipe-joined localization strings built by BuildLT. Title maps the
 * report's overall Status to a localization key. The two classes differ only in their title keys,
 * question text and KB list.
 */
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Views;
using Alvovio.Diag.Tables;
using System;
using System.Linq;

namespace Alvovio.Diag.Products
{
    #region RPI_LocalInstallReq Class
    /// <summary>
    /// Local-install variant; its thresholds and version checks match RPI_RemoteInstallReq.
    /// </summary>
    public class RPI_LocalInstallReq : RptSystemRequirements
    {
        #region Public properties

        // TitleForReporting
        public override string TitleForReporting
        {
            get { return "Does this system meet the minimum requirements for Endpoint Protection local installs?"; }
        }

        // Title
        public override string Title
        {
            get
            {
                // Each Status value maps to its own localization key; any status other than Iffy,
                // Error or Ok falls back to base.Title.
                switch (this.Status)
                {
                    case SdRptTbl.StatusType.Iffy:
                        return "EPClient_LocalInstallReq_TitleWarn_LT";

                    case SdRptTbl.StatusType.Error:
                        return "EPClient_LocalInstallReq_TitleError_LT";

                    case SdRptTbl.StatusType.Ok:
                        return "EPClient_LocalInstallReq_TitleOk_LT";

                    default:
                        return base.Title;

                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public RPI_LocalInstallReq()
        {
            // BuildLT writes the same EPClient_SysReq prefix itself, so the two must stay in step
            // if either changes.
            this.Name = "EPClient_ReportInstallReq";
            this.SetCategory = CategoryType.Install;
            this.SetShortName = "EPClient";
            this.LTPrefix = "EPClient_SysReq";

            //System requirements
            this.DiskSpaceSystemMBRequired = 1843;
            // RAM thresholds are in MB; the required and recommended values are the same for
            // 32-bit and 64-bit systems.
            this.RamMB32bitRequired = 512;
            this.RamMB64bitRequired = 512;
            this.RamMB32bitRecommended = 1024;
            this.RamMB64bitRecommended = 1024;
            // Resolution is given as width and height joined by a colon.
            this.ResolutionRequired = "800:600";
            this.IEMajorVersionRequired = 7;
            // CPU thresholds are in MHz; falling between required and recommended is a separate
            // case from falling below required.
            this.CpuSpeedMHzRequired = 1024;
            this.CpuSpeedMHzRecommended = 2048;
            // Disk values are in MB and are separate from DiskSpaceSystemMBRequired set above.
            this.DiskSpaceMBRequired = 1800;
            this.DiskSpaceMBRecommended = 2400;
        }

        #endregion

        #region Reporter methods

        /// <summary>
        /// The KB entries are added before base.Run, and the version checks come after it, so the
        /// base threshold results are recorded first.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            //  Alvovio Endpoint Protection minimum system requirements
            AddKb("EPClient_SysReq_KBTitle_LT", 0, "System requirements", "TECH163829");
            // The integer argument gives each KB entry its position: 0 for system requirements, 1
            // for upgrade best practice.
            AddKb("EPClient_SysReq_KBTitle_BestPracticeUpgrade_LT", 1, "Best practice for upgrade", "HOWTO125386");

            // The base status is captured here and returned unchanged; the tests added below do
            // not alter this return value.
            SdCmdTbl.Status sys_status = base.Run();

            // Warnings
            WarnIfClusterService();
            WarnIfTerminalServicesAppServer();

            // 11.0 Client
            ErrorIfConflictingClient();

            // 12.1 Manager
            ErrorIfConflictingManager();

            // Run Additional Reports
            RunAdditionalReports();

            // The method returns the status from base.Run, not a value derived from the warnings
            // or conflict checks.
            return sys_status;
        }

        /// <summary>
        /// Sorts an installed client by version. For example, 10.5 is below 11.0 and gives Iffy
        /// ClientUpgrade; 12.1.6860 is below 14.1 and gives Iffy ClientInstalled; 14.2 gives Error
        /// ClientDowngrade. Any exception from the lookup or the version parse is swallowed, so no
        /// test is added.
        /// </summary>
        private void ErrorIfConflictingClient()
        {
            try
            {
                SdProd prod = SdProd.Lookup(Db, "EPClient");
                // If no client is installed, no test is added.
                if (prod.Status == ProductStatus.Installed)
                {
                    // The version is parsed as IncRev, and each CompareTo checks it against a
                    // literal version string.
                    SdVersion v = new SdVersion(SdVersion.Type.IncRev, prod.Version);
                    if (v.CompareTo("11.0") == SdVersion.Result.LessThan)
                    {
                        AddTest(new RptTestSingleCol("ClientInstalled", SdRptTbl.StatusType.Iffy, BuildLT("ClientUpgrade", new string[] { prod.Name, prod.Version })));
                    }
                    else if (v.CompareTo("14.1") == SdVersion.Result.LessThan)
                    {
                        AddTest(new RptTestSingleCol("ClientInstalled", SdRptTbl.StatusType.Iffy, BuildLT("ClientInstalled", new string[] { prod.Name, prod.Version })));
                    }
                    else
                    {
                        AddTest(new RptTestSingleCol("ClientInstalled", SdRptTbl.StatusType.Error, BuildLT("ClientDowngrade", new string[] { prod.Name, prod.Version })));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Any console version below 14.1 adds the same Error MgrConflict test; both branches build
        /// identical arguments, and 14.1 or later adds nothing. This method has no try block, so
        /// lookup or parse exceptions propagate out of Run.
        /// </summary>
        private void ErrorIfConflictingManager()
        {
            // EP 12.1 - If there is a conflict with the 12.1 SEPM
            // 12.1 client cannot install on top of 12.1 SEPM
            // suggest they uninstall / reinstall.
            SdProd prod = SdProd.Lookup(Db, "EPConsole");
            if (prod.Status == ProductStatus.Installed)
            {
                SdVersion v = new SdVersion(SdVersion.Type.IncRev, prod.Version);
                if (v.CompareTo("12.1") == SdVersion.Result.LessThan)
                {
                    // The extra arguments are a localization token and the literal 12.1, which
                    // fill the message's placeholders.
                    AddTest(new RptTestSingleCol("MgrInstalled", SdRptTbl.StatusType.Error, BuildLT("MgrConflict", new string[] { prod.Name, prod.Version, "EPClient_LT", "12.1" })));
                }
                else if (v.CompareTo("14.1") == SdVersion.Result.LessThan)
                {
                    AddTest(new RptTestSingleCol("MgrInstalled", SdRptTbl.StatusType.Error, BuildLT("MgrConflict", new string[] { prod.Name, prod.Version, "EPClient_LT", "12.1" })));
                }
            }
        }

        /// <summary>
        /// Builds a pipe-delimited token. BuildLT("ClientInstalled", "X", "12.1") gives "|
        /// EPClient_SysReq_ClientInstalled_LT|X|12.1". With no args, only the key part is returned.
        /// A null arg adds nothing after its pipe, because C# concatenation treats null as empty.
        /// </summary>
        private string BuildLT(string id, params string[] args)
        {
            string s = "| EPClient_SysReq_" + id + "_LT";

            foreach (string arg in args)
            {
                // Each argument is preceded by a pipe, so none trails the last one.
                s = s + "|" + arg;
            }

            return s;
        }
        #endregion
    }
    #endregion

    #region RPI_RemoteInstallReq Class
    /// <summary>
    /// Remote-install variant; it differs from the local class only in its title keys, its question
    /// and one extra KB entry.
    /// </summary>
    public class RPI_RemoteInstallReq : RptSystemRequirements
    {
        #region Public properties

        // TitleForReporting
        public override string TitleForReporting
        {
            get { return "Does this system meet the minimum requirements for Endpoint Protection remote installs?"; }
        }

        // Title
        public override string Title
        {
            get
            {
                // Uses the same status mapping as the local class, with RemoteInstallReq keys.
                switch (this.Status)
                {
                    case SdRptTbl.StatusType.Iffy:
                        return "EPClient_RemoteInstallReq_TitleWarn_LT";

                    case SdRptTbl.StatusType.Error:
                        return "EPClient_RemoteInstallReq_TitleError_LT";

                    case SdRptTbl.StatusType.Ok:
                        return "EPClient_RemoteInstallReq_TitleOk_LT";

                    default:
                        return base.Title;

                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public RPI_RemoteInstallReq()
        {
            // Name matches the local reporter's Name exactly.
            this.Name = "EPClient_ReportInstallReq";
            this.SetCategory = CategoryType.Install;
            this.SetShortName = "EPClient";
            this.LTPrefix = "EPClient_SysReq";

            //System requirements
            this.DiskSpaceSystemMBRequired = 1843;
            this.RamMB32bitRequired = 512;
            this.RamMB64bitRequired = 512;
            this.RamMB32bitRecommended = 1024;
            this.RamMB64bitRecommended = 1024;
            this.ResolutionRequired = "800:600";
            this.IEMajorVersionRequired = 7;
            this.CpuSpeedMHzRequired = 1024;
            this.CpuSpeedMHzRecommended = 2048;
            this.DiskSpaceMBRequired = 1800;
            this.DiskSpaceMBRecommended = 2400;
        }

        #endregion

        #region Reporter methods

        public override SdCmdTbl.Status Run()
        {
            //  Alvovio Endpoint Protection minimum system requirements
            AddKb("EPClient_SysReq_KBTitle_LT", 0, "System requirements", "TECH163829");
            AddKb("EPClient_SysReq_KBTitle_BestPracticeUpgrade_LT", 1, "Best practice for upgrade", "HOWTO125386");
            // This third KB entry, at position 2, is the only one the local reporter does not add.
            AddKb("EPClient_SysReq_KBTitle_BestPracticeTerminalServer_LT", 2, "Best practice for installation on Terminal Server", "TECH91070");

            // As in the local class, the base status is captured before the extra checks and is
            // returned unchanged.
            SdCmdTbl.Status sys_status = base.Run();

            // Warnings
            WarnIfClusterService();
            WarnIfTerminalServicesAppServer();

            // 11.0 Client
            ErrorIfConflictingClient();

            // 12.1 Manager
            ErrorIfConflictingManager();

            // Run Additional Reports
            RunAdditionalReports();

            return sys_status;
        }

        /// <summary>
        /// Same version bands as the local class: below 11.0 gives Iffy upgrade, below 14.1 gives
        /// Iffy installed, otherwise Error downgrade. Exceptions are swallowed.
        /// </summary>
        private void ErrorIfConflictingClient()
        {
            try
            {
                SdProd prod = SdProd.Lookup(Db, "EPClient");
                if (prod.Status == ProductStatus.Installed)
                {
                    SdVersion v = new SdVersion(SdVersion.Type.IncRev, prod.Version);
                    if (v.CompareTo("11.0") == SdVersion.Result.LessThan)
                    {
                        AddTest(new RptTestSingleCol("ClientInstalled", SdRptTbl.StatusType.Iffy, BuildLT("ClientUpgrade", new string[] { prod.Name, prod.Version })));
                    }
                    else if (v.CompareTo("14.1") == SdVersion.Result.LessThan)
                    {
                        AddTest(new RptTestSingleCol("ClientInstalled", SdRptTbl.StatusType.Iffy, BuildLT("ClientInstalled", new string[] { prod.Name, prod.Version })));
                    }
                    else
                    {
                        AddTest(new RptTestSingleCol("ClientInstalled", SdRptTbl.StatusType.Error, BuildLT("ClientDowngrade", new string[] { prod.Name, prod.Version })));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Same as the local check: any console version below 14.1 adds an Error MgrConflict, and
        /// exceptions are not caught here.
        /// </summary>
        private void ErrorIfConflictingManager()
        {
            // EP 12.1 - If there is a conflict with the 12.1 SEPM
            // 12.1 client cannot install on top of 12.1 SEPM
            // suggest they uninstall / reinstall.
            SdProd prod = SdProd.Lookup(Db, "EPConsole");
            if (prod.Status == ProductStatus.Installed)
            {
                SdVersion v = new SdVersion(SdVersion.Type.IncRev, prod.Version);
                if (v.CompareTo("12.1") == SdVersion.Result.LessThan)
                {
                    AddTest(new RptTestSingleCol("MgrInstalled", SdRptTbl.StatusType.Error, BuildLT("MgrConflict", new string[] { prod.Name, prod.Version, "EPClient_LT", "12.1" })));
                }
                else if (v.CompareTo("14.1") == SdVersion.Result.LessThan)
                {
                    AddTest(new RptTestSingleCol("MgrInstalled", SdRptTbl.StatusType.Error, BuildLT("MgrConflict", new string[] { prod.Name, prod.Version, "EPClient_LT", "12.1" })));
                }
            }
        }

        /// <summary>
        /// Same token format as the local BuildLT; a change to either one should be mirrored.
        /// </summary>
        private string BuildLT(string id, params string[] args)
        {
            string s = "| EPClient_SysReq_" + id + "_LT";

            foreach (string arg in args)
            {
                s = s + "|" + arg;
            }

            return s;
        }
        #endregion
    }
    #endregion
}
