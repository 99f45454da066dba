/*
 * Works like the 2012 media server report. It differs in its report Name, in a supported OS list
 * that adds 32- and 64-bit Windows 8, and in requiring .NET 4.0 instead of 2.0.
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
    /// Report Install Requirements for BE Media Server 2014
    /// </summary>
    public class RPI_BE_MediaServer2014 : RptSystemRequirements
    {
        /// <summary>
        /// Vista again needs service pack 2; Windows 7 and both Windows 8 editions have no minimum.
        /// </summary>
        private List<SupportedOsType> _SupportedOs = new List<SupportedOsType>()
            {  
                new SupportedOsType(SdOs.OsType.Client32_Vista) {MinServicePack = 2},
                new SupportedOsType(SdOs.OsType.Client64_Vista) {MinServicePack = 2},
                new SupportedOsType(SdOs.OsType.Client32_Win7),
                new SupportedOsType(SdOs.OsType.Client64_Win7),
                new SupportedOsType(SdOs.OsType.Client32_Win8),
                new SupportedOsType(SdOs.OsType.Client64_Win8)
            };

        public RPI_BE_MediaServer2014()
            : base()
        {
            // Among the identity settings, only Name differs from the 2012 report; the short name
            // and the LTPrefix text-key prefix are shared.
            Name = "BEMS_ReportInstallReq2014";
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
            DotNetVersionRequired = "4.0";
            IEMajorVersionRequired = 7;
        }

        /// <summary>
        /// Before base.Run, this adds the knowledge-base link, the cluster and terminal services
        /// warnings, and the additional reports. The base result becomes this command's status.
        /// </summary>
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
