/*
 * Declares install requirements for the 2014 Windows agent. It matches the 2012 agent report
 * except for its Name, a supported OS list that adds 64-bit Windows 8, and a .NET requirement of
 * 4.0.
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
    /// Report Install Requirements for BE Agent for Windows 2014
    /// </summary>
    public class RPI_BE_RAWS2014 : RptSystemRequirements
    {
        /// <summary>
        /// XP and both Vista editions need service pack 2. The other entries, including Server 2008
        /// and both Windows 8 editions, have no minimum.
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
                new SupportedOsType(SdOs.OsType.Client32_Win8),
                new SupportedOsType(SdOs.OsType.Client64_Win8)
            };

        public RPI_BE_RAWS2014()
            : base()
        {
            // The 2014 suffix on Name is what sets this report apart from the 2012 agent report,
            // which uses the same short name and LTPrefix.
            Name = "BERA_ReportInstallReq2014";
            SetCategory = ProdScan.CategoryType.InstallReq;
            SetShortName = "BE_RA";
            LTPrefix = "BERA_SysReq";
            TitleProductName = "Backup Exec Agent for Windows";
            SupportedOs.AddRange(_SupportedOs);
            DiskSpaceSystemMBRequired = 1440;
            DiskSpaceSystemMBRecommended = 2650;
            CpuSpeedMHzRequired = 233;
            RamMB32bitRequired = 512;
            RamMB32bitRecommended = 2048;
            RamMB64bitRequired = 512;
            RamMB64bitRecommended = 2048;
            ResolutionRequired = "1024:768";
            // Unlike the media server reports, this one sets no IEMajorVersionRequired, so that
            // property keeps whatever value the base report gives it.
            DotNetVersionRequired = "4.0";
        }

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
