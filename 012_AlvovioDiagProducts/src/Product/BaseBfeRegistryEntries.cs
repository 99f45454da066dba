using static Alvovio.Diag.Framework.SdOs;
using System.Collections.Generic;
using RegistryValueKind = Microsoft.Win32.RegistryValueKind;

namespace Alvovio.Diag.Products.Product {

    /// <summary>
    /// The BFE service's registry entries under HKLM\System\CurrentControlSet\Services, by key
    /// name, that RHC_BfeAutofix writes back for the OS type and architecture given
    /// </summary>
    abstract class BaseBfeRegistryEntries {

        protected OsType osType;
        protected OsArchitecture osArchitecture;

        protected BaseBfeRegistryEntries(OsType inOsType, OsArchitecture inOsArchitecture) {
            osType = inOsType;
            osArchitecture = inOsArchitecture;
        }

        /// <summary>
        /// The service key and its Parameters key; from Windows 10 on the service runs in the
        /// firewall's own svchost group
        /// </summary>
        protected SortedDictionary<string, List<RegEntry>> GetOsSpecificBfeKeys() {
            string group = osType >= OsType.Win10 && osType <= OsType.Win2016 ? "LocalServiceNoNetworkFirewall -p" : "LocalServiceNoNetwork";
            return new SortedDictionary<string, List<RegEntry>> {
                { "BFE", new List<RegEntry> {
                    new RegEntry("DisplayName", RegistryValueKind.String, @"@%SystemRoot%\system32\bfe.dll,-1001"),
                    new RegEntry("Description", RegistryValueKind.String, @"@%SystemRoot%\system32\bfe.dll,-1002"),
                    new RegEntry("Group", RegistryValueKind.String, "NetworkProvider"),
                    new RegEntry("ImagePath", RegistryValueKind.ExpandString, @"%systemroot%\system32\svchost.exe -k " + group),
                    new RegEntry("ObjectName", RegistryValueKind.String, @"NT AUTHORITY\LocalService"),
                    new RegEntry("ErrorControl", RegistryValueKind.DWord, 1),
                    new RegEntry("Start", RegistryValueKind.DWord, 2),
                    new RegEntry("Type", RegistryValueKind.DWord, 0x20),
                    new RegEntry("ServiceSidType", RegistryValueKind.DWord, 1) } },
                { @"BFE\Parameters", new List<RegEntry> {
                    new RegEntry("ServiceDll", RegistryValueKind.ExpandString, @"%SystemRoot%\System32\bfe.dll") } },
            };
        }
    }
}
