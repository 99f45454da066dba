using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using SdOs = Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Products {
    /// <summary>
    /// Check if system meets required pre-requisities to install NIS
    /// </summary>
    public class RPI_NISInstallReq : RptSystemRequirements {
        /// <summary>
        /// XP needs SP2 or later and is supported only on 32-bit; Vista needs SP1 or later; Windows
        /// 7 and 8 have no service pack or architecture limit.
        /// </summary>
        List<SupportedOsType> _SupportedOs = new List<SupportedOsType>() // supported OSes for NIS
        {
            // Windows XP SP2 and later; 32-bit.
            new SupportedOsType(SdOs.OsType.WindowsXP) { MinServicePack=2, Architecture= SupportedOsType.OsArchitecture.x86},
            // Windows Vista SP1 and later.
            new SupportedOsType(SdOs.OsType.WindowsVista) { MinServicePack=1},
            // Windows 7.
            new SupportedOsType(SdOs.OsType.Windows7),
            // Windows 8.
            new SupportedOsType(SdOs.OsType.Windows8)
        };

        public override string Title {
            get {
                // Only Error and Ok get product-specific titles; warnings and other states use the
                // base title.
                switch (Status) {
                    case SdRptTbl.StatusType.Error:
                        return "NIS_SysReq_TitleError_LT";
                    case SdRptTbl.StatusType.Ok:
                        return "NIS_SysReq_TitleOk_LT";
                    default:
                        return base.Title;
                }
            }
        }
        /// <summary>
        /// Class constructor
        /// </summary>
        public RPI_NISInstallReq() {
            Name = "NIS_ReportInstallReq";
            SetCategory = ProdScan.CategoryType.Installation;  // NIS installation
            SetShortName = "NIS";  // NIS
            LTPrefix = "NIS_SysReq";
            DiskSpaceSystemMBRequired = 300;  // 300 MB
            IEMajorVersionRequired = 7;  // IE major version 7
            SupportedOs.AddRange(_SupportedOs);
        }

        /// <summary>
        /// Runs the command.  
        /// </summary>
        /// <returns></returns>
        public override SdCmdTbl.Status Run() {
            AddKb("NIS_SysReq_KBTitle_LT", 0, "System requirements", "https://support.vendor.example/solutions/v59829706?q=system+requirements");

            // OsSpecificCheck sets the RAM and CPU thresholds before the base checks run, so the
            // base checks read the values set there.
            OsSpecificCheck();
            var status = base.Run();
            return status;
        }

        /// <summary>
        /// modifies ram and cpu MHz based on OS.
        /// </summary>
        private void OsSpecificCheck() {
            try {
                // XP needs 256 MB and 300 MHz, Windows 7 and 8 need 1024 MB and 1000 MHz, and any
                // other OS 512 MB and 1000 MHz; 32-bit and 64-bit RAM limits are always equal
                // here.
                if (NIS.InstalledOS.OsType == SdOs.OsType.WindowsXP) {
                    RamMB32bitRequired = 256;
                    RamMB64bitRequired = 256;
                    CpuSpeedMHzRequired = 300;
                } else if (NIS.InstalledOS.OsType == SdOs.OsType.Windows8 || NIS.InstalledOS.OsType == SdOs.OsType.Windows7) {
                    RamMB32bitRequired = 1024;
                    RamMB64bitRequired = 1024;
                    CpuSpeedMHzRequired = 1000;
                } else {
                    RamMB32bitRequired = 512;
                    RamMB64bitRequired = 512;
                    CpuSpeedMHzRequired = 1000;
                }
            } catch {

            }
        }
    }
}
