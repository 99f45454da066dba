/*
 * System-requirements report for the current EPMP product, or with fixed SCS names when no product
 * settings are loaded. The constructor sets names, a 300 MB disk minimum, an IE 9 minimum and the
 * supported server OS list. Run adds the KB entry, sets RAM and CPU minimums for the installed OS,
 * and only then calls base.Run, which performs the checks, so these minimums must be set before
 * it.
 */
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Management;
using Microsoft.Win32;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Products
{
    public class RPI_SCSInstallReq : RptSystemRequirements
    {
        public override string Title
        {
            get
            {
                // Keys use the product short name, so "SCS" gives "SCS_SysReq_TitleError_LT". With
                // no settings they fall back to EPMP keys, although the constructor falls back to
                // SCS names; Warning and other statuses use the base title.
                switch (this.Status)
                {
                    case Tables.SdRptTbl.StatusType.Error:
                        if (EPMP.CurrentProductSettings != null)
                            return EPMP.CurrentProductSettings.Prod_ShortName + "_SysReq_TitleError_LT";

                        return "EPMP_SysReq_TitleError_LT";
                    case Tables.SdRptTbl.StatusType.Ok:
                        if (EPMP.CurrentProductSettings != null)
                            return EPMP.CurrentProductSettings.Prod_ShortName + "_SysReq_TitleOk_LT";

                        return "EPMP_SysReq_TitleOk_LT";
                }

                return base.Title;
            }
        }

        /// <summary>
        /// Ten server editions, copied into the base SupportedOs list by the constructor.
        /// </summary>
        List<SupportedOsType> _SupportedOs  = new List<SupportedOsType>()
        {
            new SupportedOsType(Framework.SdOs.OsType.W2K8R2O),
            new SupportedOsType(Framework.SdOs.OsType.W2K8R2S),
            new SupportedOsType(Framework.SdOs.OsType.W2K12S),
            new SupportedOsType(Framework.SdOs.OsType.W2K12R2O),
            new SupportedOsType(Framework.SdOs.OsType.W2K12R2S),
            new SupportedOsType(Framework.SdOs.OsType.W2K16O),
            new SupportedOsType(Framework.SdOs.OsType.W2K16S),
            new SupportedOsType(Framework.SdOs.OsType.W10Server32Bit),
            new SupportedOsType(Framework.SdOs.OsType.W10Server64Bit),
            new SupportedOsType(Framework.SdOs.OsType.Win2019Server)
        };
        
        public RPI_SCSInstallReq()
        {
            this.SetCategory = CategoryType.ROOTKIT;
            if (EPMP.CurrentProductSettings != null)
            {
                this.Name = EPMP.CurrentProductSettings.Prod_ShortName + "_ReportInstallReq";
                this.SetShortName = EPMP.CurrentProductSettings.Prod_ShortName;
                this.LTPrefix = EPMP.CurrentProductSettings.Prod_ShortName + "_SysReq";
            }
            else
            {
                this.Name = "SCS_ReportInstallReq";
                this.SetShortName = "SCS";
                this.LTPrefix = "SCS_SysReq";
            }

            this.DiskSpaceSystemMBRequired = 300;
            this.IEMajorVersionRequired = 9;
            this.SupportedOs.AddRange(_SupportedOs);
        }

        public override SdCmdTbl.Status Run()
        {
            // The KB title key follows the same short-name rule as the constructor, with SCS as
            // the fallback.
            if (EPMP.CurrentProductSettings != null)
                this.AddKb(EPMP.CurrentProductSettings.Prod_ShortName + "_SysReq_KBTitle_LT", 0, "System requirements", "https://kb.vendor.example/sysreq");
            else
                this.AddKb("SCS_SysReq_KBTitle_LT", 0, "System requirements", "https://kb.vendor.example/sysreq");

            // Must come before base.Run so that the checks see the RAM and CPU minimums for this
            // OS.
            OsSpecificCheck();

            return base.Run();
        }

        

        private void OsSpecificCheck()
        {
            // If reading the installed OS throws, the exception is swallowed and the minimums keep
            // their earlier values.
            try
            {
                // These four OS types need 1024 MB of RAM for both bitnesses, and every other OS,
                // including the rest of the supported list, needs 512 MB; the CPU minimum is 1000
                // MHz in both cases.
                if (EPMPProductWrite.InstalledOS.OsType.Equals(Framework.SdOs.OsType.W2K12R2S) ||
                    EPMPProductWrite.InstalledOS.OsType.Equals(Framework.SdOs.OsType.W2K8R2O) ||
                    EPMPProductWrite.InstalledOS.OsType.Equals(Framework.SdOs.OsType.W2K16S) ||
                    EPMPProductWrite.InstalledOS.OsType.Equals(Framework.SdOs.OsType.W10Server64Bit))
                {
                    this.RamMB32bitRequired = 1024;
                    this.RamMB64bitRequired = 1024;
                    this.CpuSpeedMHzRequired = 1000;
                }
                else
                {
                    this.RamMB32bitRequired = 512;
                    this.RamMB64bitRequired = 512;
                    this.CpuSpeedMHzRequired = 1000;
                }
            }
            catch { }
        }

    }
}
