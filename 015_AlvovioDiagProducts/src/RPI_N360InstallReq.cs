/*
 * Defines the N360 system requirements that the base RptSystemRequirements report checks. The
 * constructor sets names, category, required disk space, the required IE major version and the
 * supported OS list. Run adds a Kb entry, sets RAM and CPU thresholds for the installed OS, and
 * then delegates the checks to base.Run. Title overrides only the Error and Ok titles.
 */
using System.Collections.Generic;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using SdOs = Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Database;
using Alvovio.Diag.Os;


namespace Alvovio.Diag.Products
{
    public class RPI_N360InstallReq : RptSystemRequirements
    {
        /// <summary>
        /// Statuses other than Error and Ok fall back to the base title.
        /// </summary>
        public override string Title
        {
            get
            {
                switch (Status)
                {
                    case SdRptTbl.StatusType.Error:
                        return "N360_SysReq_TitleError_LT";
                    case SdRptTbl.StatusType.Ok:
                        return "N360_SysReq_TitleOk_LT";
                }
                return base.Title;
            }
        }

        /// <summary>
        /// The constructor copies this list into SupportedOs. Only the Vista entry sets an
        /// architecture, and the Windows 7 entry sets only a minimum service pack.
        /// </summary>
        private List<SupportedOsType> _SupportedOs = new List<SupportedOsType>()
        {
            // Windows Vista
            new SupportedOsType(SdOs.OsType.WindowsVista)
            {
                MinServicePack = 2,
                Architecture = SupportedOsType.OsArchitecture.x86 | SupportedOsType.OsArchitecture.x64
            },
            // Windows 7
            new SupportedOsType(SdOs.OsType.Windows7)
            {
                MinServicePack = 1,
            },
            // Windows 8
            new SupportedOsType(SdOs.OsType.Windows8),
            // Windows 8.1
            new SupportedOsType(SdOs.OsType.Windows81),
            // Windows 10
            new SupportedOsType(SdOs.OsType.Windows10)
        };

        public RPI_N360InstallReq()
        {
            Name = "N360_ReportInstallReq";
            SetCategory = ProdScan.CategoryType.Uninstallation;
            SetShortName = "N360";
            LTPrefix = "N360_SysReq";
            DiskSpaceSystemMBRequired = 300;
            IEMajorVersionRequired = 7;

            SupportedOs.AddRange(_SupportedOs);
        }

        public override SdCmdTbl.Status Run()
        {
            AddKb("N360_SysReq_KBTitle_LT", 0, "System requirements", "https://support.example/sp/en/us/home/current/solutions/v68086677_EndUserProfile_en_us");

            // Runs before base.Run, so the RAM and CPU thresholds set here are in place for the
            // checks base.Run makes.
            OsSpecificCheck();

            SdCmdTbl.Status status = base.Run();

            return status;
        }

        /// <summary>
        /// The installed OS selects one of three threshold sets, for 32-bit RAM, 64-bit RAM and CPU
        /// speed. Vista gets 256, 256 and 300. Windows 8, 8.1 and 10 get 1024, 1024 and 1000. Every
        /// other OS, Windows 7 included, gets 512, 512 and 1000. If reading InstalledOS throws, the
        /// exception is swallowed and the thresholds keep their earlier values.
        /// </summary>
        private void OsSpecificCheck()
        {
            try
            {
                if (N360.InstalledOS.OsType == SdOs.OsType.WindowsVista)
                {
                    RamMB32bitRequired = 256;
                    RamMB64bitRequired = 256;
                    CpuSpeedMHzRequired = 300;
                }
                else if ((N360.InstalledOS.OsType == SdOs.OsType.Windows81) ||
                     (N360.InstalledOS.OsType == SdOs.OsType.Windows8) ||
                     (N360.InstalledOS.OsType == SdOs.OsType.Windows10))
                {
                    RamMB32bitRequired = 1024;
                    RamMB64bitRequired = 1024;
                    CpuSpeedMHzRequired = 1000;
                }
                else
                {
                    RamMB32bitRequired = 512;
                    RamMB64bitRequired = 512;
                    CpuSpeedMHzRequired = 1000;
                }

            }
            catch
            {
            }
        }
    }
}
