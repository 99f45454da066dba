/*
 * Installation requirements check for the recovery product. The constructor fills the inherited
 * limits: supported OS list, disk, CPU, RAM, screen resolution and .NET version. Run then adds a
 * knowledge-base reference, cluster and terminal-server warnings, and extra reports before the
 * base class produces the result.
 */
using System.Collections.Generic;
using System.Security;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

using Alvovio.Help;
using Alvovio.Help.Database;


namespace Alvovio.Diag.Products
{
    public class RPI_SSRInstallReq_2011 : RptSystemRequirements
    {

        #region PROPERTIES

        /// <summary>
        /// Only the Win7 entry sets a minimum service pack; the others leave MinServicePack at its
        /// default.
        /// </summary>
        List<SupportedOsType> _SupportedOs = new List<SupportedOsType>()
            { 
                new SupportedOsType(SdOs.OsType.Win7){MinServicePack=1},new SupportedOsType(SdOs.OsType.Win8), new SupportedOsType(SdOs.OsType.Win8_1),
                new SupportedOsType(SdOs.OsType.Win10),new SupportedOsType(SdOs.OsType.Win2008),new SupportedOsType(SdOs.OsType.Win2008_2),
                new SupportedOsType(SdOs.OsType.Win2012),new SupportedOsType(SdOs.OsType.Win2012_2),new SupportedOsType(SdOs.OsType.Win2016)
            };

        #endregion

        #region FUNCTIONS

        public RPI_SSRInstallReq_2011()
            : base()
        {
            Name = "SSR_ReportInstallReq";
            SetCategory = ProdScan.CategoryType.InstallationRequirements;
            SetShortName = "SSR";
            LTPrefix = "SSR_SysReq";
            TitleProductName = "Alvovio System Recovery 2013";
            // AddRange appends to whatever the base constructor placed in SupportedOs rather than
            // replacing it.
            SupportedOs.AddRange(_SupportedOs);
            DiskSpaceSystemMBRequired = 700;
            DiskSpaceSystemMBRecommended = 1024;
            CpuSpeedMHzRequired = 233;
            RamMB32bitRequired = 512;
            RamMB32bitRecommended = 1024;
            RamMB64bitRequired = 512;
            RamMB64bitRecommended = 1024;
            // Width and height are given as one colon-separated string.
            ResolutionRequired = "1024:768";
            DotNetVersionRequired = "2.0";
        }


        /// <summary>
        /// The knowledge-base link and warnings are added first. The status returned is the one
        /// from base.Run, so these extra steps do not change it directly.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            AddKb("SSR_SysReq_KBTitle_LT", 0, "System requirements", "HOWTO83509");
            WarnIfClusterService();
            WarnIfTerminalServicesAppServer();

            RunAdditionalReports();

            return base.Run();

        }


        #endregion



    }





}
