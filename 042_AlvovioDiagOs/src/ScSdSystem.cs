/*
 * Builds an SdSystem record describing the local Windows installation and stores it. OnPreCollect
 * fills the record once from Environment.OSVersion, edition data, the machine's processor
 * architecture and WMI. GetOSName branches on platform and major version and builds a name of the
 * form "Windows <name> <edition> <service pack> <n>-bit", and CorrectOsType remaps some server
 * types for one edition id. Run reuses that cached record, adds the registry product name and the
 * Small Business Server 2011 correction, then within one transaction writes the record, the OsInfo
 * values, the time zone variables and the UTC offset.
 */
using Microsoft.Win32;

namespace Alvovio.Diag.Os
{
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Tables;
    using Alvovio.Help;
    using Alvovio.Help.DC;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using static Alvovio.Diag.Framework.SdOs;
    using System.Security.Permissions;
    using Alvovio.Diag.Framework.WinApi;
    using OsApi = Alvovio.Diag.Framework.WinApi.OsApi;
    using System.Management;

    /// <summary>
    /// Collect operating system information of the of analyzed machine.
    /// </summary>
    /// <remarks>Used tables</remarks>
    public class ScSdSystem : MultiThreadCollector
    {
        /// <summary>
        /// Null until OnPreCollect first runs and never rebuilt afterwards, so GetSdSystem and Run
        /// share one instance.
        /// </summary>
        private SdSystem sdSystem;

        /// <summary>
        /// One remapping rule for CorrectOsType: a detected OldType is replaced by NewType.
        /// </summary>
        private class OsTypeChange
        {
            public OsType OldType { get; set; }
            public OsType NewType { get; set; }

            public OsTypeChange(OsType oldType, OsType newType)
            {
                OldType = oldType;
                NewType = newType;
            }
        }

        #region GetVersionEx Structure

        /// <summary>
        /// OSVERSIONINFOEX Structure
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms724833(v=vs.85).aspx
        /// </summary>
        internal struct OSVERSIONINFOEX
        {
            /// <summary>
            /// GetVersionEx needs this field to hold the marshalled size of the structure before
            /// the call.
            /// </summary>
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            /// <summary>
            /// An inline fixed buffer of 128 characters, so the marshalled layout matches the
            /// native structure.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;

            public short wServicePackMajor;
            public short wServicePackMinor;
            public System.Int16 wSuiteMask;
            /// <summary>
            /// OsNameVer5 reads this field, and the value 1 there selects the workstation product.
            /// </summary>
            public System.Byte wProductType;
            public System.Byte wReserved;
        }

        /// <summary>
        /// GetVersionEx Win function
        /// </summary>
        /// <param name="osVersionInfo"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        #endregion

        /// <summary>
        /// Get system information.
        /// </summary>
        /// <returns>System information of the observing machine.</returns>
        public SdSystem GetSdSystem()
        {
            // Collection runs only on the first call, so repeated calls return the same object.
            OnPreCollect();
            return sdSystem;
        }

        /// <summary>
        /// Collect OperationSystem Information from API and Registry
        /// </summary>
        public override void OnPreCollect()
        {
            if (sdSystem == null)
            {
                sdSystem = new SdSystem();
                // These fields are copied straight from Environment.OSVersion, which reports the
                // version of the running process's view of the OS.
                sdSystem.Platform = Environment.OSVersion.Platform;
                sdSystem.ServicePack = Environment.OSVersion.ServicePack;
                sdSystem.VersionString = Environment.OSVersion.VersionString;
                sdSystem.Version = new SdSystemVersion(Environment.OSVersion.Version);
                // The platform type must be set before GetOSName, which uses it to pick an
                // SdSystemIdentify entry for NT major versions other than 3, 4 and 5.
                sdSystem.PlatformType = GetOsPlatformType();
                
                OsType osType;
                sdSystem.Name = GetOSName(sdSystem, out osType);
                // The raw type goes to OsTypeOld and the corrected one to OsType, so the stored
                // record keeps both.
                sdSystem.OsTypeOld = osType;
                sdSystem.OsTypeOldStr = osType.ToString();
                sdSystem.OsType = CorrectOsType(osType);
                sdSystem.OsTypeStr = sdSystem.OsType.ToString();
                sdSystem.EditionId = new SdSystemEdition().GetEditionId();

                {
                    // The machine-level architecture is used here, and GetOSName reads it again
                    // for the bit suffix of the name.
                    sdSystem.Architecture = GetOSArchitecture();

                    //Get the Computer System Model
                    sdSystem.Model = GetWmiComputerSystemModel();
                }
            }
        }

        private OsType CorrectOsType(OsType osType)
        {
            // Maps an edition id to its remapping rules. Only edition id 9 has rules, which turn
            // four Windows Server types into their Storage Server Standard counterparts.
            var correctionList = new Dictionary<int, List<OsTypeChange>>();
            correctionList.Add(
                9,
                new List<OsTypeChange> {
                        new OsTypeChange( OsType.WS2008R2, OsType.Storage2008R2EditionStandard),
                        new OsTypeChange( OsType.WS2008, OsType.Storage2008EditionStandard),
                        new OsTypeChange( OsType.WS2003R2, OsType.Storage2003R2EditionStandard),
                        new OsTypeChange( OsType.WS2003Standard, OsType.Storage2003EditionStandard),
                });

            List<OsTypeChange> osChangeListInCurrentEdition;
            // Any other edition id, or a type not in the list, returns the input unchanged. E.g.
            // edition 9 with WS2008 gives Storage2008EditionStandard, while edition 9 with WinXP
            // stays WinXP.
            if (!correctionList.TryGetValue((int)new SdSystemEdition().GetEditionId(), out osChangeListInCurrentEdition))
                return osType;

            var changeListItem = osChangeListInCurrentEdition.Find(p => p.OldType == osType);
            if (changeListItem != null)
                return changeListItem.NewType;

            return osType;
        }

        public override SdCmdTbl.Status Run()
        {
            PreCollect();

            // The database writes below, including the offset variable, are grouped between
            // TransactionBegin and TransactionEnd.
            Sql.TransactionBegin(Db);

            // The product name is read here rather than in OnPreCollect, and it must be set before
            // the SBS 2011 check, which reads it.
            sdSystem.ProductName = GetProductName();

            CorrectIfSmallBusiness2011(sdSystem);

            // The record is written after the correction, so the stored Name and OsType reflect
            // it.
            Write(Db, sdSystem);

            // Offset in whole seconds; e.g. UTC+5:30 gives 19800, UTC-8 gives -28800.
            long localTimeSecondsOffsetFromUtc = (long)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalSeconds;
            // This value is stored with an empty ObjectName, unlike the collector-owned variables
            // written in Write.
            DbVar.Set<long>(Db, "LocalTimeSecondsOffsetFromUtc", localTimeSecondsOffsetFromUtc, new ObjectName());
            
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.OK;
        }

        private void CorrectIfSmallBusiness2011(SdSystem sdSystem1)
        {
            // Only a system already remapped to Storage2008R2EditionStandard (edition 9 with
            // WS2008R2) is changed, and only when its product name mentions Small Business Server
            // 2011. An empty product name fails the Contains test.
            if (sdSystem1.OsType != OsType.Storage2008R2EditionStandard ||
                !sdSystem1.ProductName.Contains("Small Business Server 2011"))
                return;

            sdSystem1.OsType = OsType.WS2011SmallBusinessServer;
            // The name becomes the full registry product name, replacing the string built by
            // GetOSName.
            sdSystem1.Name = sdSystem.ProductName;
        }

        private void Write(Db db, SdSystem sdSystem1)
        {
            ObjectName onThis = new ObjectName(this);
            // Besides the database rows, the final name, type, platform, architecture and service
            // pack are copied to OsInfo.Current.
            OsInfo.Current.OsName = sdSystem1.Name;
            OsInfo.Current.OsType = sdSystem1.OsType.ToString();
            OsInfo.Current.OsPlatformType = sdSystem1.PlatformType.ToString();
            OsInfo.Current.OsArch = sdSystem1.Architecture.ToString();
            OsInfo.Current.OsServicePack = sdSystem1.ServicePack;
            DbVar.Set<int>(db, "Architecture.Os", (int)sdSystem1.Architecture, onThis);
            DbVar.Set<int>(db, "Architecture.Os", (int)sdSystem1.Architecture, onThis);
            DbVar dbVar = new DbVar(db);
            // The standard time zone name is always written. The extended display name is written
            // only when the registry yields a non-empty one.
            dbVar.Set("Sd.TimeZone", TimeZone.CurrentTimeZone.StandardName, onThis);
            string timeZoneExtended = GetExtendedTimeZone();
            if (!string.IsNullOrEmpty(timeZoneExtended))
                dbVar.Set("Sd.TimeZone.Extended", timeZoneExtended, onThis);

            sdSystem1.Write(db);
        }

        internal string GetExtendedTimeZone()
        {
            string result = string.Empty;
            try
            {
                // Registry.GetValue returns null when the key is missing and the given "" when the
                // value is missing, and IsNullOrEmpty covers both. The key name found here selects
                // the subkey under Time Zones whose Display value is read next.
                string timeZoneKeyName = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\TimeZoneInformation", "TimeZoneKeyname", "");
                if (!string.IsNullOrEmpty(timeZoneKeyName))
                {
                    string extendedTimeZone =
                        (string)
                        Microsoft.Win32.Registry.GetValue(
                            "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Time Zones\\" + timeZoneKeyName, "Display", "");
                    if (!string.IsNullOrEmpty(extendedTimeZone))
                        result = extendedTimeZone;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Get the system product name. This is useful when manipulating different language OS.
        /// The Z tables will only store English values, when used to load the SdSystem table,
        /// this get lost.
        /// ProductName is stored in a different table than SdSystem which might overwrite a 
        /// valid value. Hence it's seperate from SdSystem.
        /// 
        /// In some cases, Win Server Hpme Edition, the ProductNameKey is ""
        /// </summary>
        /// <returns>OS Product Name</returns>
        private string GetProductName()
        {
            // The registry value is read through the collector and its stored row, rather than
            // through a direct registry call.
            RegistryCollector rc = new RegistryCollector(this.Db);
            try
            {
                var regProductName = StRegValue.Lookup(this.Db, rc.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", 
                    "ProductName", 
                    SystemView.Local));
                // Any exception, or a value that is not present, falls through to an empty string.
                if (regProductName.IsPresent())
                    return regProductName.Value;
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// This method is used for identification OS and Edition.
        /// It first tests the Kernel32.dll API for os information.
        /// Then it tests the OperationSystem.Version and if required will find some information in the registry.
        /// Lastly it tries to identify the edition through registry and some in some cases through the Kernel32.dll API again
        /// </summary>
        /// <param name="os"></param>
        /// <returns></returns>
        private string GetOSName(SdSystem sdSystem, out OsType osType)
        {
            // Environment.OSVersion supplies both the platform branch and the version numbers used
            // in the switch.
            OperatingSystem os = Environment.OSVersion;
            Version v = os.Version;

            StringBuilder osName = new StringBuilder();
            osType = OsType.Undefined;
            // On Win9x the name comes from the minor version. On NT it comes from the major
            // version: 3 and 4 are fixed, 5 is split further, and any other major is looked up by
            // a major+minor key.
            if (os.Platform == PlatformID.Win32Windows)
            {
                osName.Append(OsNameWin95(v, out osType));
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                switch (v.Major)
                {
                    case 3:
                        osName.Append("NT 3.51");
                        osType = OsType.NT351Workstation;
                        break;

                    case 4:
                        osName.Append("NT 4.0");
                        osType = OsType.NTWorkstation;
                        break;

                    case 5:
                        osName.Append(OsNameVer5(v, out osType));
                        break;

                    default:
                        // The key joins major and minor with no separator, e.g. version 6.1 gives
                        // "61" and 10.0 gives "100".
                        string key = string.Format("{0}{1}", v.Major, v.Minor);
                        var sdSystemIdentify = SdSystemIdentify.Find(key, sdSystem.PlatformType);
                        if (sdSystemIdentify != null)
                        {
                            osName.Append(sdSystemIdentify.Name);
                            osType = sdSystemIdentify.OsType;
                        }
                        else
                        {
                            osName.Append(String.Format("Unknown OS, Major: '{0}', Minor: '{1}", v.Major, v.Minor));
                            osType = OsType.Undefined;
                        }
                        break;
                }
            }
            // The prefix, edition, service pack and bitness are added around the version name,
            // e.g. "XP" becomes "Windows XP <edition> Service Pack 3 32-bit". The edition is
            // appended with a space even when it is empty.
            osName.Insert(0, "Windows ");
            osName.AppendFormat(" {0}", new SdSystemEdition().GetEditionString());
            if (os.ServicePack != "")
                osName.AppendFormat(" {0}", os.ServicePack);

            osName.AppendFormat(" {0}-bit", ((int)GetOSArchitecture()).ToString());

            // Removes the doubled word when the version name and the edition string both say
            // Professional, e.g. "XP Professional" followed by a Professional edition.
            osName.Replace("Professional Professional", "Professional");
            
            return osName.ToString();
        }

        private string OsNameWin95(Version vs, out OsType osType)
        {
            osType = OsType.Undefined;
            string os;
            // Win9x releases are told apart by minor version 0, 10 or 90. Any other minor gives an
            // empty name and Undefined.
            switch (vs.Minor)
            {
                case 0:
                    osType = OsType.Windows95;
                    os = "95"; break;
                case 10:
                    if (vs.Revision.ToString() == "2222A")
                    {
                        osType = OsType.Windows98SE;
                        os = "98SE";
                    }
                    else
                    {
                        osType = OsType.Windows98;
                        os = "98";
                    }
                    break;
                case 90:
                    osType = OsType.WindowsMe;
                    os = "Me"; break;
                default: return string.Empty;
            }
            return os;
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private string OsNameVer5(Version vs, out OsType osType)
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            // The result is kept so the product-type check below trusts the structure only when
            // the call succeeded.
            bool res = GetVersionEx(ref osVersionInfo);

            osType = OsType.Undefined;
            // Minor versions 0 and 1 map directly to 2000 and XP, without looking at the
            // structure.
            if (vs.Minor == 0)
            {
                osType = OsType.WS2000;
                return "2000";
            }
            if (vs.Minor == 1)
            {
                osType = OsType.WinXP;
                return "XP";
            }
            if (vs.Minor == 2)
            {
                // SM_SERVERR2 is nonzero only on Server 2003 R2
                if (OsApi.GetSystemMetrics(89) > 0) // SM_SERVERR2
                {
                    osType = OsType.WS2003R2;
                    return "2003 R2";
                }
                else
                {
                    // Version 5.2 without R2 is shared by a workstation product and Server 2003,
                    // so product type 1 picks XP Professional and anything else, or a failed call,
                    // gives 2003.
                    if (res && osVersionInfo.wProductType == 1)
                    {
                        osType = OsType.WinXP;
                        return "XP Professional";
                    }

                    osType = OsType.WS2003Standard;
                    return "2003";
                }
            }
            // Minor versions above 2 give an empty name and Undefined.
            return string.Empty;
        }
        

        /// <summary>
        /// Get the processer architecture.
        /// 32 or 64 bits.
        /// </summary>
        /// <returns></returns>
        internal static OsArchitecture GetOSArchitecture()
        {
            string cpuArch = null;
            //obtain and parse cpu architechture value
            try
            {
                // Reads the machine-level variable, not the process one, so a 32-bit process under
                // WOW64 still sees the OS architecture. A failed read leaves cpuArch null.
                cpuArch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
            }
            catch (Exception)
            {
            }
            // For mayday, Windows on Windows(Wow64) is  inconvience. We must identified Os not application.
            if (!(string.IsNullOrEmpty(cpuArch)) && 0 != string.Compare(cpuArch, 0, "x86", 0, 3, true))
            {
                // Any non-empty value whose first three characters are not "x86"
                // (case-insensitive), e.g. AMD64, counts as 64-bit. A missing value or x86 gives
                // 32-bit.
                return OsArchitecture.ArchitecturX64;
            }
            else
            {
                return OsArchitecture.ArchitecturX86;
            }
        }

        /// <summary>
        /// GetOsPlatformType the type of OS platform is Server of Windos 7 Client
        /// </summary>
        /// <returns></returns>
        private OsPlatformType GetOsPlatformType()
        {
            bool isServer = new SdSystemEdition().GetIsServer();
            if (!isServer)
            {
                // Any system whose edition is not reported as a server counts as a client.
                return OsPlatformType.Client;
            }
            else
            {
                return OsPlatformType.Server;
                
            }
        }

        /// <summary>
        /// Get the system information from WMI
        /// </summary>
        /// <returns></returns>
        private string GetWmiComputerSystemModel()
        {
            try
            {
                // Returns the first non-null Model from Win32_ComputerSystem. A WMI failure, or no
                // row with a Model, gives an empty string.
                ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Model FROM Win32_ComputerSystem");
                foreach (ManagementObject managementObject in wmiSearcher.Get())
                {
                    if (managementObject["Model"] != null)
                    {
                        return managementObject["Model"].ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }
    }
}
