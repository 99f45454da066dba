/*
 * Checks a machine against the installation requirements of the DCS Server. The constructor hands
 * disk, RAM and CPU thresholds and a supported-OS list to the base class, and Run starts with
 * base.Run before adding a Windows Installer version check and the additional reports. Run
 * replaces the base status with Success, or with UncaughtException when a step throws. Further
 * private checks add tests for a local SQL Server, the Firefox version and whether the current
 * user has local admin rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Products;
using System.IO;
using System.Diagnostics;
using Alvovio.Diag.Database;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Its Title, Overview and KB list return _LT resource keys rather than display text.
    /// </summary>
    public class RPT_DCSServerInstallReq : RptSystemRequirements
    {
        public override string TitleForReporting
        {
            get { return "Alvovio Data Center Security Server Installation Requirements."; }
        }

        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Systemhealth; }
        }

        public override string Overview
        {
            get { return "DCSServer_SysReq_Overview_LT"; }
        }

        public override string Problem
        {
            get { return ""; }
        }

        public override string Title
        {
            get
            {
                // Only Ok and Error have their own title keys; Warning, Critical and any other
                // status fall back to the base title.
                switch (Status)
                {
                    case SdRptTbl.StatusType.Ok:
                        return "DCSServer_SysReq_TitleOK_LT";                       
                    case SdRptTbl.StatusType.Error:
                        return "DCSServer_SysReq_TitleError_LT";
                    default:
                        return base.Title;
                }
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb> 
                { 
                    NewKb("RPT_DCSServerInstallReq_KBTitle_LT", 0, "System Requirements", "http://www.vendor.example/data-center-security/system-requirements")                    
                };
            }
        }

        /// <summary>
        /// Six entries: the three without an Architecture set are the base editions, and the three
        /// marked X64 are the 64-bit editions.
        /// </summary>
        private List<SupportedOsType> _SupportedOs = new List<SupportedOsType>(){                    
            new SupportedOsType(SdOs.OsType.WinSrv2008) ,                    
            new SupportedOsType(SdOs.OsType.WinSrv2012),
            new SupportedOsType(SdOs.OsType.WinSrv2012R2),
            new SupportedOsType(SdOs.OsType.WinSrv2008r2Xx64){Architecture=SupportedOsType.OsArchitecture.X64},
            new SupportedOsType(SdOs.OsType.WinSrv2012Xx64){Architecture=SupportedOsType.OsArchitecture.X64},
            new SupportedOsType(SdOs.OsType.WinSrv2012R2Xx64){Architecture=SupportedOsType.OsArchitecture.X64},
        };
        /// <summary>
        /// Holds null until CheckCurrentUserPrivileges reads the USERNAME variable.
        /// </summary>
        private string UserName;

        public RPT_DCSServerInstallReq()
		{
            // Going by the property names, disk is a recommended figure while RAM and CPU are
            // required minimums; units are MB and MHz.
            DiskSpaceMBRecommended = 1024;
            RamMB32bitRequired = 2048;
            RamMB64bitRequired = 2048;
            CpuSpeedMHzRequired = 1200;

            // Appends to the base list, so each new instance adds the six entries once.
            SupportedOs.AddRange(_SupportedOs);
		}

        public override string ShortName
        {
            get { return "DCSServer"; }
        }

        public override SdCmdTbl.Status Run()
        {
            // The base status is always overwritten below, so the value returned reflects only the
            // steps in the try block.
            SdCmdTbl.Status status = base.Run();

            try
            {
                // If the installer check throws, RunAdditionalReports is skipped and the catch
                // records the exception.
                CheckWinInstVersion();                
                RunAdditionalReports();
                status = SdCmdTbl.Status.Success;
            }
            catch (Exception e)
            {
                // The exception is logged to the database before the status is set.
                e.ReportTo(ReportException.To.Cat, Db);
                status = SdCmdTbl.Status.UncaughtException;
            }
            return status;
        }

        void CheckSQL()
        {       
            // A missing SQL Server is Critical here, while the SQL status report flags the same
            // case as a Warning.
            bool sqlInstalled = SdProd.IsInstalled(Db, "MsftSQL");
            if (!sqlInstalled)
                AddTest(new RptTestSingleCol("DCSServerLocalSQLNotFoundID", SdRptTbl.StatusType.Critical, "DCSServer_LocalSQLNotFound_LT"));
            else
            {
                SdProd prod = SdProd.Lookup(Db, "MsftSQL");
            }
        }
        void CheckWinInstVersion()
        {
            // The Value of the 'System' OS variable is used as the folder that holds msi.dll; if
            // the variable is absent, no test is added.
            OsVar winVar = OsVar.Lookup(Db, new SqlWhere("Name_LTH='System'"));
            if (winVar != null)
            {
                // GetVersionInfo throws FileNotFoundException when msi.dll is missing, which Run's
                // catch turns into UncaughtException.
                FileVersionInfo msiVersion = FileVersionInfo.GetVersionInfo(winVar.Value + @"\msi.dll");
                // For example, major version 1 gives an Error, while 2 or higher gives Ok with the
                // full product version shown.
                if (msiVersion.ProductMajorPart < 2)
                {
                    AddTest(new RptTestSingleCol("WinInstallerVersionNotSupported", SdRptTbl.StatusType.Error, "DCSServer_WinInstallerVersionNotSupported_LT"));
                }
                else
                    AddTest(new RptTestSingleCol("WinInstallerVersionNotSupported", SdRptTbl.StatusType.Ok, LtString.Format("DCSServer_WinInstallVersionSupported_LT", msiVersion.ProductVersion)));
            }
        }

        void CheckFirefox()
        {
            // Reads the Path value from the App Paths entry through the 32-bit registry view.
            StRegValue regVal = StRegValue.LookupByPath(Db, @"HKLM\Software\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe", "Path", SystemView.X86View);
            if (!regVal.IsPresent())
            {
                //firefox not installed
            }
            else
            {
                FileVersionInfo fireFoxVersion = FileVersionInfo.GetVersionInfo(regVal.Value + @"\firefox.exe");
                if (fireFoxVersion != null)
                {
                    // Only versions below 24 add a test: 23 gives a Warning, while 24 and above,
                    // or an absent Firefox, add nothing.
                    if (fireFoxVersion.ProductMajorPart < 24)
                        AddTest(new RptTestSingleCol("FireFoxVersionNotSupported", SdRptTbl.StatusType.Warning, "DCSServer_FireFoxVersionNotSupported_LT"));
                }
            }
        }
        void CheckCurrentUserPrivileges()
        {
            // USERNAME is taken from the process environment variables, filtered by the
            // Dos_Process type.
            OsVar userVar = OsVar.Lookup(Db, new SqlWhere("Name_LTH='USERNAME'").And(OsVarTbl.TypeI, SqlWhere.Operator.Equal, (int)OsVarTbl.VarType.Dos_Process));
            UserName = userVar.Value;

            // Admin status comes from a stored standard variable; true gives an Ok test and false
            // an Error test, each formatted with the user name.
            bool userPrivileged = SdVar.Get<bool>(Db, "IsUserLocalAdmin", SdVarTbl.VarType.Standard);
            TestsSingleCol result = new TestsSingleCol(true);

            if (userPrivileged)
                AddTest(new RptTestSingleCol("UserAdminCheck", SdRptTbl.StatusType.Ok, LtString.Format("USERADMIN_LT", UserName)));             
            else                
                AddTest(new RptTestSingleCol("UserAdminCheck", SdRptTbl.StatusType.Error, LtString.Format("NOUSERADMIN_LT", UserName)));             
        }
    }
}
