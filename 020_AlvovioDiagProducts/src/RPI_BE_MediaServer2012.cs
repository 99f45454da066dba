/*
 * Declares the install requirements for the 2012 media server and runs the requirement report with
 * them. The constructor fills the inherited requirement properties and the supported OS list. Run
 * adds a knowledge-base link, the cluster and terminal services warnings, and the additional
 * reports, then returns whatever the base report's Run returns.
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
    /// Report Install Requirements for BE Media Server 2012
    /// </summary>
    public class RPI_BE_MediaServer2012 : RptSystemRequirements
    {
        /// <summary>
        /// Vista qualifies only from service pack 2; the Windows 7 entries have no service pack
        /// minimum.
        /// </summary>
        private List<SupportedOsType> _SupportedOs = new List<SupportedOsType>()
            {  
                new SupportedOsType(SdOs.OsType.Client32_Vista) {MinServicePack = 2},
                new SupportedOsType(SdOs.OsType.Client64_Vista) {MinServicePack = 2},
                new SupportedOsType(SdOs.OsType.Client32_Win7),
                new SupportedOsType(SdOs.OsType.Client64_Win7)
            };

        public RPI_BE_MediaServer2012()
            : base()
        {
            Name = "BEMS_ReportInstallReq";
            SetCategory = ProdScan.CategoryType.InstallReq;
            SetShortName = "BE_MS";
            LTPrefix = "BEMS_SysReq";
            TitleProductName = "Backup Exec Server";
            SupportedOs.AddRange(_SupportedOs);
            DiskSpaceSystemMBRequired = 1440;
            DiskSpaceSystemMBRecommended = 2650;
            CpuSpeedMHzRequired = 233;
            RamMB32bitRequired = 1024;
            RamMB32bitRecommended = 2048;
            RamMB64bitRequired = 1024;
            RamMB64bitRecommended = 2048;
            ResolutionRequired = "1024:768";
            // These values are given as strings: the resolution as width:height and the .NET
            // version as major.minor.
            DotNetVersionRequired = "2.0";
            IEMajorVersionRequired = 7;
        }

        public override SdCmdTbl.Status Run()
        {
            AddKb("BE_MS_InstallReq_KBTitle_LT", 0, "System requirements", "TECH77971");
            WarnIfClusterService();
            WarnIfTerminalServicesAppServer();
            RunAdditionalReports();   
            return base.Run();
        }
    }
}
