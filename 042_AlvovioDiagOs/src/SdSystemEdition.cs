namespace Alvovio.Diag.Os
{
    using Alvovio.Diag.Framework;
    using Alvovio.Help;
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;

    /// <summary>
    /// 取得作業系統版本資訊，並將版本資訊轉為字串格式
    /// </summary>
    internal class SdSystemEdition
    {
        #region Define
        //// Products can have multiple editions
        //// The highest bit in wSuiteMask say the product type (workstation or server) 
        //// (except Embedded)
        ////
        //// Examples
        //// Win 4.0
        ////   wSuiteMask      wProductType
        ////   0x00000000      VER_NT_WORKSTATION     // Windows NT Client (Workstation)
        ////   0x00000000      VER_NT_SERVER          // Windows 95/98
        ////   0x00000000      VER_NT_SERVER          // Windows NT Server (on DC)
        ////   0x00000001      VER_NT_SERVER          // Windows NT Server
        ////   0x00000010      VER_NT_SERVER          // Terminal Server
        //// 
        //// Win 5.0
        ////   wSuiteMask           wProductType           Example
        ////   0x00000000           VER_NT_WORKSTATION     Win 2000 Pro
        ////   0x00000080           VER_NT_WORKSTATION     XP Home Edition  (Embedded)
        ////   0x80000012           VER_NT_WORKSTATION     XP Home Edition  (Embedded, N)
        ////   0x00000081           VER_NT_WORKSTATION     XP Professional  (Embedded)
        ////   0x80000013           VER_NT_WORKSTATION     XP Professional  (Embedded, N)
        ////
        ////   0x00000080           VER_NT_SERVER          Win 2000 Server
        ////   0x00000010           VER_NT_SERVER          Terminal Server (Remote administration mode)
        ////   0x000000A0           VER_NT_SERVER          Terminal Server
        ////   0x00000090           VER_NT_SERVER          Win 2000 Advanced Server (see 0x60 also)
        ////   0x00000480           VER_NT_SERVER          Win 2003 Web Server
        ////   0x000000D0           VER_NT_SERVER          Win 2003 Standard Server
        ////   0x00008090           VER_NT_SERVER          Win 2003 Standard Server R2
        ////   0x000000E0           VER_NT_SERVER          Win 2003 Enterprise Server
        ////   0x000000F0           VER_NT_SERVER          Win 2003 Datacenter Server
        ////   
        ////   0x00000090           VER_NT_DOMAIN_CONTROLLER   Win 2000 Advanced Server only
        //// 
        //// Win SOHO
        ////     wSuiteMask        Bit             Say
        ////     0x00000001        Bit 0           Small Business
        ////     0x00000020        Bit 5           Small Business Restricted
        ////     0x00008000        Bit 15          Small Business Server R2

        /// <summary>
        /// 指示工作站類型為 Windows NT 工作站作業系統
        /// </summary>
        internal const int VER_NT_WORKSTATION = 1;
        /// <summary>
        /// 指示伺服器為網路上的網域控制站
        /// </summary>
        internal const int VER_NT_DOMAIN_CONTROLLER = 2;
        /// <summary>
        /// 指示伺服器為非網域控制站
        /// </summary>
        internal const int VER_NT_SERVER = 3;

        /// <summary>
        /// 在 domain 架構下，運作 Server 的 Product
        /// </summary>
        internal const int VER_SUITE_SMALLBUSINESS = 0x1;

        /// <summary>
        /// Windows Small Business Server 
        /// 
        /// OS, Build   wSuiteMask      wProductType                Example
        /// NT 4.0       0x00000030     VER_NT_SERVER               Win2000 Small Business Server, SBS 4.0
        /// NT 4.0       0x0000009        VER_NT_DOMAIN_CONTROLLER    Win2000 Small Business Server, SBS 4.0
        /// NT 5.2       0x00008031     VER_NT_SERVER               Win2003 Small Business Server, SBS 5.0
        /// NT 6.0       0x13             VER_NT_SERVER               Small Business Server 2008
        /// NT 6.0       0x1B             VER_NT_WORKSTATION          Small Business Server 2008
        /// NT 6.1       0x13             VER_NT_SERVER               Small Business Server 2008 R2
        /// </summary>
        internal const int VER_SUITE_SMALLBUSINESS_RESTRICTED = 0x20;

        /// <summary>
        /// Enterprise 版本的 Windows 系統
        /// 
        /// OS, Build   wSuiteMask      wProductType                Example
        /// NT 3.51      0x00000004     VER_NT_SERVER               Win2000 Advanced Server (Enterprise Edition)
        ///              0x00000052     VER_NT_WORKSTATION          
        /// NT 4.0       0x00000004     VER_NT_DOMAIN_CONTROLLER    Win2000 Advanced Server (Enterprise Edition)
        ///              0x00000006     VER_NT_DOMAIN_CONTROLLER    Win2003 Advanced Server (Enterprise Edition) - limited to 8 processors
        ///              0x00000012     VER_NT_WORKSTATION          XP Home Edition (embedded)
        ///              0x00000014     VER_NT_WORKSTATION          XP Professional (embedded)
        ///              0x00000016     VER_NT_DOMAIN_CONTROLLER    Win2003 Advanced Server (Enterprise Edition) - limited to 8 processors
        /// NT 5.0       0x00000002     VER_NT_SERVER               Win2000 Enterprise Server
        /// NT 5.2       0x0000008A     VER_NT_SERVER               Win2003 Enterprise Server
        ///              0x0000008B     VER_NT_SERVER               Win2003 Standard Server R2 
        /// NT 5.0       0x00000006     VER_NT_DOMAIN_CONTROLLER    Win2003 Enterprise Edition
        ///              0x00000022     VER_NT_WORKSTATION          Win2000 Professional (embedded)
        ///              0x00000026     VER_NT_DOMAIN_CONTROLLER    Win2000 Advanced Server (back end) or Win2003 Standard Edition (domain controller)
        /// NT 5.2       0x0000008F     VER_NT_SERVER               Win2003 Standard Server R2
        /// NT 6.0       0x02             VER_NT_SERVER               Server 2008 Enterprise
        ///              0x42             VER_NT_SERVER               Server 2008 Enterprise without Hyper-V
        ///              0x0A             VER_NT_WORKSTATION          Vista Enterprise (embedded)
        /// NT 6.1       0x02             VER_NT_SERVER               Server 2008 R2 Enterprise
        /// </summary>
        internal const int VER_SUITE_ENTERPRISE = 0x2;

        /// <summary>
        /// 表式裝置支援伺服器元件或 Terminal Server 的功能及開啟 Remote Desktop
        /// 
        /// OS, Build   wSuiteMask              wProductType                Example
        /// NT 3.51      0x00000004             VER_NT_SERVER               Windows NT 3.51 x86 Server
        ///              0x00000004             VER_NT_WORKSTATION          Windows NT 3.51 x86 Desktop
        /// NT 4.0       0x00000004             VER_NT_SERVER               Windows NT 4.0 x86 Server
        ///              0x00000010             VER_NT_WORKSTATION          Windows NT 4.0 x86 Workstation
        /// NT 5.0       0x00000090             VER_NT_SERVER               Windows 2000 Server (在 Terminal Service Server 此 Bit 為 1）
        ///              0x00000110             VER_NT_WORKSTATION          Windows XP Professional
        /// NT 5.2       0x00040090             VER_NT_SERVER               Windows Server 2003 Standard Server R2
        ///              0x000400D0             VER_NT_SERVER               Windows Server 2003 Standard Server 
        ///              0x00048011             VER_NT_SERVER               Windows Server 2003 Business Server (( www.microsoft.com/licensing/sblicense/sbb-inf.mspx )
        ///              0x00000082             VER_NT_WORKSTATION          Windows XP 64 Professional x64
        /// NT 6.0       0x00000202             VER_NT_SERVER               Windows Server 2008 without Hyper-V for Windows Essential Server Solutions
        ///              0x00004292             VER_NT_SERVER               Windows Server 2008 Datacenter without Hyper-V
        /// NT 6.1       0x00020212             VER_NT_SERVER               Microsoft Windows Server 2008 Enterprise x64 Edition (C) 2009 Microsoft Corporation.
        ///              0x00000090             VER_NT_WORKSTATION          Microsoft Windows 7 Professional (C) 2009 Microsoft Corporation.
        ///              0x000002D0             VER_NT_WORKSTATION          Microsoft Windows 7 Enterprise (C) 2009 Microsoft Corporation.
        ///              0x000002F0             VER_NT_WORKSTATION          Microsoft Windows 7 Ultimate (C) 2009 Microsoft Corporation.
        /// </summary>
        internal const int VER_SUITE_TERMINAL = 0x10;

        /// <summary>
        /// 區分 Datacenter（VER_SUITE_DATACENTER=0X80) 與 Advanced （VER_SUITE_ENTERPRISE=0X2)
        /// </summary>                
        internal const int VER_SUITE_DATACENTER = 0x80;

        /// <summary>
        /// Windows XP Embedded Single User Term server（Remote Assistance 最大為 1）
        /// 若連線超過 1，則會強迫使用者登出
        /// </summary>                
        internal const int VER_SUITE_SINGLEUSERTS = 0X100;

        /// <summary>
        /// Windows XP Embedded Single User Term server (remote assistance 可多於 1 名使用者)
        /// </summary>                
        internal const int VER_SUITE_PERSONAL = 0X200;

        /// <summary>
        /// Windows Server 2003 Web Edition
        /// </summary>
        internal const int VER_SUITE_BLADE = 0x400;

        #endregion

        #region Member
        /// <summary>
        /// Shared by every instance: null means the edition has not been worked out yet, and once
        /// set, later calls reuse the cached result until a constructor runs again.
        /// </summary>
        private static bool? _IsServer = null;
        /// <summary>
        /// Set only by the major 6 and 10 path (from GetProductInfo) or by the Small Business
        /// check; on versions 4 and 5 it stays 0.
        /// </summary>
        private static int _EditionId = 0;

        /// <summary>
        /// Stays null until the first lookup; ends as string.Empty when GetVersionEx fails, when
        /// the major version is not 4, 5, 6 or 10, or when the product type is not in the switch.
        /// </summary>
        private static string _Edition = null;
        #endregion

        #region Native API
        //// System Metric Value: http://msdn.microsoft.com/en-us/library/ms724385(VS.85).aspx
        //// Registry: http://support.microsoft.com/kb/322756

        /// <summary>
        /// 取得作業系統版本資訊
        /// </summary>
        /// <param name="osVersionInfo">OSVERSIONINFOEX 結構，呼叫前需將 dwOSVersionInfoSize 設為結構大小</param>
        /// <returns>System.Boolean</returns>
        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref ScSdSystem.OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// Retrieves the product type for the operating system on the local computer, and maps the type to the product types supported by the specified operating system.
        /// </summary>
        /// <param name="dwOSMajorVersion">Major version of the operating system.</param>
        /// <param name="dwOSMinorVersion">Minor version of the operating system.</param>
        /// <param name="dwSpMajorVersion">Major version of the service pack.</param>
        /// <param name="dwSpMinorVersion">Minor version of the service pack.</param>
        /// <param name="pdwReturnedProductType">Product type.</param>
        /// <returns>If the function succeeds, the return value is nonzero. If the function fails, the return value is zero. </returns>
        [DllImport("kernel32.dll")]
        private static extern bool GetProductInfo(int dwOSMajorVersion, int dwOSMinorVersion, int dwSpMajorVersion, int dwSpMinorVersion, out int pdwReturnedProductType);

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the SdSystemEdition class.
        /// </summary>
        internal SdSystemEdition()
        {
            // Clears the static cache, so creating a new instance makes the next getter call query
            // the OS again.
            _IsServer = null;
            _EditionId = 0;
        }
        #endregion

        #region Get SdSystem Edition

        /// <summary>
        /// 取得作業系統的版本資訊。
        /// The edition of the os is <see cref="Alvovio.Diag.Framework.SdOs.OsProductEdition"/>.
        /// </summary>
        /// <returns>作業系統的版本資訊</returns>
        public int GetEditionId()
        {
            // The lookup runs at most once per cache reset; later calls return the stored values.
            this.SetOsProductEdition();
            return _EditionId;
        }

        /// <summary>
        /// 取得作業系統是否為伺服器。
        /// </summary>
        /// <returns>是否為伺服器</returns>
        public bool GetIsServer()
        {
            this.SetOsProductEdition();
            // Safe to read Value here because SetOsProductEdition always leaves _IsServer set
            // before it returns.
            return _IsServer.Value;
        }

        /// <summary>
        /// 取得作業系統的版本資訊
        /// </summary>
        /// <returns>作業系統的版本資訊</returns>
        public string GetEditionString()
        {
            SetOsProductEdition();
            return _Edition;
        }

        /// <summary>
        /// 設定版本資訊
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private void SetOsProductEdition()
        {
            // Caching guard: once _IsServer holds a value, the OS is not queried again.
            if (_IsServer.HasValue)
            {
                return;
            }
            // Default to server before detection. This value remains when GetVersionEx fails, for
            // the Small Business path, and for unknown major versions.
            _IsServer = true;

            //// Alternatively you can use the System.Environment.OSVersion
            ScSdSystem.OSVERSIONINFOEX osVersionInfo = new ScSdSystem.OSVERSIONINFOEX();
            // The version numbers come from Environment.OSVersion, while the suite mask and
            // product type come from GetVersionEx. On newer systems the two can report different
            // versions because of compatibility shims.
            OperatingSystem osInfo = Environment.OSVersion;
            // GetVersionEx reads dwOSVersionInfoSize to tell which structure layout it was given,
            // so it has to be set before the call.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(ScSdSystem.OSVERSIONINFOEX));

            if (GetVersionEx(ref osVersionInfo))
            {
                // First check for SOHO
                if ((osVersionInfo.wSuiteMask & VER_SUITE_SMALLBUSINESS) == 1 && (osVersionInfo.wSuiteMask & VER_SUITE_SMALLBUSINESS_RESTRICTED) == VER_SUITE_SMALLBUSINESS_RESTRICTED)
                {
                    _EditionId = (int)SdOs.OsProductEdition.SmallBusinessServer;
                    _Edition = "Small Business Server";
                    // Returns before the version switch, so this path keeps the default _IsServer
                    // of true.
                    return;
                }

                switch (osInfo.Version.Major)
                {
                    case 4:
                        _Edition = OsProductEdition4(osVersionInfo);
                        return;
                    case 5:
                        _Edition = OsProductEdition5(osInfo, osVersionInfo);
                        return;
                    case 6:
                    // Windows 10 reports major version 10 and uses the same GetProductInfo mapping
                    // as 6.x.
                    case 10:
                        _Edition = OsProductEdition6(osInfo, osVersionInfo);
                        return;
                }
            }

            // Reached when GetVersionEx fails or the major version is none of 4, 5, 6 or 10.
            _Edition = string.Empty;
        }

        /// <summary>
        /// 取得 Windows NT 4.0 的版本資訊
        /// </summary>
        /// <param name="osVersionInfo">Operation System Version Information</param>
        /// <returns>Windows NT 4.0 的版本資訊</returns>
        private string OsProductEdition4(ScSdSystem.OSVERSIONINFOEX osVersionInfo)
        {
            // The product type for this OS is 3 = Server, 2 = Domain Controller or 1 = Workstation (Client)
            if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
            {
                _IsServer = false;
                return "Workstation";
            }
            else
            {
                _IsServer = true;
                return "Server";
            }
        }

        /// <summary>
        /// 取得 Windows 2000、Windows XP 及 Windows 2003 Server 的版本資訊
        /// </summary>
        /// <param name="osInfo">Operation System Version Information</param>
        /// <param name="osVersionInfo">Operation System Version Information</param>
        /// <returns>Windows 2000 系列的版本資訊</returns>
        private string OsProductEdition5(OperatingSystem osInfo, ScSdSystem.OSVERSIONINFOEX osVersionInfo)
        {
            // Workstations are split only by the PERSONAL bit (0x200). Everything without it is
            // labelled Professional.
            if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
            {
                _IsServer = false;

                // Windows XP Home Edition is VER_SUITE_PERSONAL
                if ((osVersionInfo.wSuiteMask & VER_SUITE_PERSONAL) == VER_SUITE_PERSONAL)
                {
                    return "Home Edition";
                }
                else
                {
                    return "Professional";
                }
            }
            else
            {
                _IsServer = true;
                // Evaluates to (5,2) for Windows Server 2003, (5,1) for Windows XP, and (5,0) for Windows 2000. Use the operating system's product type to determine the exact name.
                if (osInfo.Version.Minor == 0)
                {
                    // The Datacenter bit is tested before Enterprise, so a mask that has both (for
                    // example 0x82) reads as Datacenter.
                    if ((osVersionInfo.wSuiteMask & VER_SUITE_DATACENTER) == VER_SUITE_DATACENTER)
                    {
                        return "Datacenter Server";
                    }
                    else if ((osVersionInfo.wSuiteMask & VER_SUITE_ENTERPRISE) == VER_SUITE_ENTERPRISE)
                    {
                        return "Advanced Server";
                    }
                    else
                    {
                        return "Server";
                    }
                }
                else
                {
                    if ((osVersionInfo.wSuiteMask & VER_SUITE_DATACENTER) == VER_SUITE_DATACENTER)
                    {
                        return "Datacenter Edition";
                    }
                    else if ((osVersionInfo.wSuiteMask & VER_SUITE_ENTERPRISE) == VER_SUITE_ENTERPRISE)
                    {
                        return "Enterprise Edition";
                    }
                    else if ((osVersionInfo.wSuiteMask & VER_SUITE_BLADE) == VER_SUITE_BLADE)
                    {
                        return "Web Edition";
                    }
                    else
                    {
                        return "Standard Edition";
                    }
                }
            }
        }

        /// <summary>
        /// 取得 Windows 2008、Windows Vista 及 Windows 7 的版本資訊
        /// </summary>
        /// <param name="osInfo">Operation System Version Information</param>
        /// <param name="osVersionInfo">Operation System Version Information</param>
        /// <returns>Windows 2008 及 Vista 的版本資訊</returns>
        private string OsProductEdition6(OperatingSystem osInfo, ScSdSystem.OSVERSIONINFOEX osVersionInfo)
        {
            // Default to server. Client editions flip this to false through IsWS, and unmatched
            // workstation product types flip it after the switch.
            _IsServer = true;

            int vN = osInfo.Version.Major;
            int vN2 = osInfo.Version.Minor;
            // GetProductInfo writes straight into the static _EditionId, which GetEditionId then
            // returns. The service pack arguments are passed as 0 and the return value is ignored.
            GetProductInfo(vN, vN2, 0, 0, out _EditionId);
            // Switching on the value cast to uint lets Unlicensed, a case written with a uint
            // cast, be compared in the same switch as the int-cast cases.
            switch ((uint)_EditionId)
            {
                case (int)SdOs.OsProductEdition.Unknown:
                    return "Unknown Edition";
                case (int)SdOs.OsProductEdition.Ultimate:
                    return IsWS("Ultimate");
                case (int)SdOs.OsProductEdition.HomeBasic:
                    return IsWS("Home Basic");
                case (int)SdOs.OsProductEdition.HomePremium:
                    return IsWS("Home Premium");
                case (int)SdOs.OsProductEdition.Enterprise:
                    return IsWS("Enterprise");
                case (int)SdOs.OsProductEdition.HomeBasicN:
                    return IsWS("Home Basic N");
                case (int)SdOs.OsProductEdition.Business:
                    return IsWS("Business");
                case (int)SdOs.OsProductEdition.ServerStandard:
                    // Server editions append a translated "full" or "core" installation suffix
                    // looked up through App.Current.Iso.
                    return "Server Standard " + "Full_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.ServerDataCenter:
                    return "Server Datacenter " + "Full_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.SmallBusinessServer:
                    return "Small Business Server";
                case (int)SdOs.OsProductEdition.ServerEnterprise:
                    return "Server Enterprise " + "Full_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.Starter:
                    return IsWS("Starter");
                case (int)SdOs.OsProductEdition.ServerDataCenterCore:
                    return "Server Datacenter " + "Core_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.ServerStandardCore:
                    return "Server Standard " + "Core_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.ServerEnterpriseCore:
                    return "Server Enterprise " + "Core_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.BusinessN:
                    return IsWS("Business N");
                case (int)SdOs.OsProductEdition.ServerStandardBasic:
                    return "Web Server " + "Full_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.HpcEdition:
                    return IsWS("HPC Edition");
                case (int)SdOs.OsProductEdition.StorageServerEssentialsR2:
                    return "Storage Server 2008 R2 Essentials";
                case (int)SdOs.OsProductEdition.StorageServerExpress:
                    return "Storage Server Express";
                case (int)SdOs.OsProductEdition.StorageServerStandard:
                    return "Storage Server Standard";
                case (int)SdOs.OsProductEdition.StorageServerWorkGroup:
                    return "Storage Server Workgroup";
                case (int)SdOs.OsProductEdition.StorageServerEnterprise:
                    return "Storage Server Enterprise";
                case (int)SdOs.OsProductEdition.ServerForWindowsEssentialServerSolutions:
                    return "Server 2008 for Windows Essential Server Solutions";
                case (int)SdOs.OsProductEdition.EnterpriseN:
                    return IsWS("Enterprise N");
                case (int)SdOs.OsProductEdition.HomePremiumN:
                    return IsWS("Home Premium N");
                case (int)SdOs.OsProductEdition.UltimateN:
                    return IsWS("Ultimate N");
                case (int)SdOs.OsProductEdition.ServerStandardBasicCore:
                    return "Web Server " + "Core_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.EssentialBusinessServerManagementServer:
                    return "Essential Business Server Management Server";
                case (int)SdOs.OsProductEdition.EssentialBusinessServerSecurityServer:
                    return "Essential Business Server Security Server";
                case (int)SdOs.OsProductEdition.EssentialBusinessServerMessagingServer:
                    return "Essential Business Server Messaging Server";
                case (int)SdOs.OsProductEdition.ServerFoundation:
                    return "Server Foundation";
                case (int)SdOs.OsProductEdition.HomeServer2011:
                    return "Home Server 2011";
                case (int)SdOs.OsProductEdition.ServerForWindowsEssential:
                    return "Server 2008 without Hyper-V for Windows Essential Server Solutions";
                case (int)SdOs.OsProductEdition.ServerStandardWithoutHyperV:
                    return "Server Standard without Hyper-V " + "Full_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.ServerDatacenterWithoutHyperV:
                    return "Server Datacenter without Hyper-V " + "Full_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.ServerEnterpriseWithoutHyperV:
                    return "Server Enterprise without Hyper-V " + "Full_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.ServerDatacenterWithoutHyperVCore:
                    return "Server Datacenter without Hyper-V " + "Core_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.ServerStandardWithoutHyperVCore:
                    return "Server Standard without Hyper-V " + "Core_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.ServerEnterpriseWithoutHyperVCore:
                    return "Server Enterprise without Hyper-V " + "Core_Installation_LT".Translate(App.Current.Iso);
                case (int)SdOs.OsProductEdition.HyperV:
                    return "Hyper-V Server";
                case (int)SdOs.OsProductEdition.StarterN:
                    return IsWS("Starter N");
                case (int)SdOs.OsProductEdition.Professional:
                    return IsWS("Professional");
                case (int)SdOs.OsProductEdition.ProfessionalN:
                    return IsWS("Professional N");
                case (int)SdOs.OsProductEdition.SmallBusinessServer2011:
                    return "Small Business Server 2011 Essentials";
                case (int)SdOs.OsProductEdition.MultipointServer:
                    return "MultiPoint Server";
                case (int)SdOs.OsProductEdition.ConsumerPreview:
                    return IsWS("Consumer Preview");
                case (int)SdOs.OsProductEdition.N:
                    return IsWS("N");
                case (int)SdOs.OsProductEdition.Chinese:
                    return IsWS("China");
                case (int)SdOs.OsProductEdition.SingleLanguage:
                    return IsWS("Single Language");
                case (int)SdOs.OsProductEdition.ProfessionalWithMediaCenter:
                    return IsWS("Professional with Media Center");
                // This is the only case cast to uint instead of int, matching the uint switch
                // expression.
                case (uint)SdOs.OsProductEdition.Unlicensed:
                    return "Unlicensed";
            }
            // Product types that match no case fall through to here. Only a workstation product
            // type changes the server flag; the edition string stays empty.
            if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
            {
                _IsServer = false;
            }
            return string.Empty;
        }

        /// <summary>
        /// IsWS
        /// </summary>
        /// <param name="edition">The edition.</param>
        /// <returns>string</returns>
        private string IsWS(string edition)
        {
            _IsServer = false;
            return edition;
        }
        #endregion
    }
}
