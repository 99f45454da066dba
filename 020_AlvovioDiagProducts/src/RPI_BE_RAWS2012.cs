/*
 * Declares install requirements for the 2012 Windows agent, using the same base report and Run
 * sequence as the media server reports. It has a lower RAM minimum of 512 MB, a wider OS list that
 * includes XP and Server 2008, and sets no Internet Explorer requirement.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Win = Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework.Win;
using SdOs = Alvovio.Diag.Framework.SdOs;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Report Install Requirements for BE Agent for Windows 2012
    /// </summary>
    public class RPI_BE_RAWS2012 : RptSystemRequirements
    {
        /// <summary>
        /// XP and both Vista editions need service pack 2. Windows 8 is listed only as 32-bit here.
        /// </summary>
        private List<SupportedOsType> _SupportedOs = new List<SupportedOsType>()
            {  
                new SupportedOsType(SdOs.OsType.Client32_XP){MinServicePack = 2},
                new SupportedOsType(SdOs.OsType.Client32_Vista){MinServicePack = 2},
                new SupportedOsType(SdOs.OsType.Client64_Vista){MinServicePack = 2},
                new SupportedOsType(SdOs.OsType.Client32_Win7),
                new SupportedOsType(SdOs.OsType.Client64_Win7),
                new SupportedOsType(SdOs.OsType.Server32_2008),
                new SupportedOsType(SdOs.OsType.Server64_2008),
                new SupportedOsType(SdOs.OsType.Client32_Win8)
            };

        public RPI_BE_RAWS2012()
            : base()
        {
            Name = "BERA_ReportInstallReq";
            SetCategory = ProdScan.CategoryType.InstallReq;
            SetShortName = "BE_RA";
            LTPrefix = "BERA_SysReq";
            TitleProductName = "Backup Exec Agent for Windows";
            SupportedOs.AddRange(_SupportedOs);
            DiskSpaceSystemMBRequired = 1440;
            DiskSpaceSystemMBRecommended = 2650;
            CpuSpeedMHzRequired = 233;
            // 512 MB is the minimum for both 32- and 64-bit systems, with 2048 MB recommended for
            // each.
            RamMB32bitRequired = 512;
            RamMB32bitRecommended = 2048;
            RamMB64bitRequired = 512;
            RamMB64bitRecommended = 2048;
            ResolutionRequired = "1024:768";
            DotNetVersionRequired = "2.0";
        }

        /// <summary>
        /// Returns the base report's status after the knowledge-base link, the warnings and the
        /// additional reports have been added.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            AddKb("BE_RA_InstallReq_KBTitle_LT", 0, "System requirements", "TECH77971");
            WarnIfClusterService();
            WarnIfTerminalServicesAppServer();
            RunAdditionalReports();
            return base.Run();
        }

    }
}
