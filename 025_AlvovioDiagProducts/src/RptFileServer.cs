/*
 * Checks each file server named in the EVFileServer product variable for four prerequisites and
 * returns one TestResult per check: administrator membership of the given user, a supported .NET
 * Framework, a WOW64 feature on Server Core, and cluster software. RunTests loops over the
 * servers. For each one it resets the per-server flags and calls the checks in a fixed order. The
 * permission check sets RemoteAdmin, which the .NET check reads, and both .NET checks refresh
 * CoreServer and CoreServer2K12 through IsServerCore. Each check appends rows for every server to
 * its own collector before UpdateResultList wraps the four collectors. The static helpers query
 * the remote machine over WMI, and RemoteUtils reads its Administrators group through Netapi32.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Tables;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Management;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The four collectors and ResultList are created once in the constructor and never cleared, so
    /// a second RunTests call on the same instance appends to the earlier rows and adds four more
    /// entries to the returned list.
    /// </summary>
    public class RptFileServer
    {

        Db Database;
        String DomainUserName;
        /// <summary>
        /// Set by CheckNetUserPermissions for the current server and read by CheckDotNetFramework;
        /// RunTests resets it to false per server so one server's result cannot carry into the
        /// next.
        /// </summary>
        Boolean RemoteAdmin;
        /// <summary>
        /// Written through out parameters by IsServerCore. CoreServer is true for a core SKU at OS
        /// 6.1 or later. CoreServer2K12 is also true when, in addition, the minor version is 2 or
        /// more.
        /// </summary>
        Boolean CoreServer;
        Boolean CoreServer2K12;

        /// <summary>
        /// One collector per check; each gathers the rows for all servers and becomes a single
        /// TestResult in UpdateResultList.
        /// </summary>
        TestsSingleCol FSPermTest;
        TestsSingleCol FSDotNetTest;
        TestsSingleCol FSWowFeatureTest;
        TestsSingleCol FSAClusterTest;
        List<TestResult> ResultList;



        /// <summary>
        /// The user string is compared against Administrators member names of the form domain\name;
        /// db supplies the server list and receives the log entries.
        /// </summary>
        public RptFileServer(Db db, String user)
        {
            Database = db;
            DomainUserName = user;
            FSPermTest = new TestsSingleCol(true);
            FSDotNetTest = new TestsSingleCol(true);
            FSWowFeatureTest = new TestsSingleCol(true);
            FSAClusterTest = new TestsSingleCol(true);
            ResultList = new List<TestResult>();
        }

        /// <summary>
        /// The four results are returned even when reading or splitting the server list throws: the
        /// exception is logged and UpdateResultList still runs, so collectors may be empty or
        /// partly filled.
        /// </summary>
        public List<TestResult> RunTests()
        {
            try
            {
                string fsList = SdProdVar.Get<String>(this.Database, "EVFileServer", "EV");
                // Splits the stored comma-separated value into server names; a null or empty list
                // leads to one informational row in every collector.
                List<string> fsServerList = EVUtils.GetServerListFromCSString(fsList);
                if (fsServerList != null && fsServerList.Count > 0)
                {
                    foreach (String fsServer in fsServerList)
                    {
                        // The call order below matters: CheckDotNetFramework reads RemoteAdmin as
                        // left by CheckNetUserPermissions for this same server.
                        RemoteAdmin = false;
                        CoreServer = false;
                        CoreServer2K12 = false;
                        CheckNetUserPermissions(fsServer);
                        CheckDotNetFramework(fsServer);
                        CheckDotNetWOW64Enabled(fsServer);
                        CheckClusterForFSA(fsServer);
                    }
                }
                else
                {
                    // With no servers configured the same informational row goes into all four
                    // collectors, so each result still has a row to show.
                    AddTestToAll(SdRptTbl.StatusType.Info, "FSNOTSPECIFIED_LT");
                }
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message).Write(Database);
            }
            UpdateResultList();
            return ResultList;
        }

	    /// <summary>
	    /// Gives Ok when either the cluster software's Version registry value can be read or
	    /// clussvc file information is returned from the Windows cluster folder, and Info
	    /// otherwise; an exception outside the inner try also gives Info.
	    /// </summary>
	    private void CheckClusterForFSA(String FSServer)
        {
            bool bNotFSAClusterSetUp = false;
            bool VCSInstalled = false;
            bool FSFSAClusterSetUp = false;

            SdVersion version = null;
            String versionStr = string.Empty;

            try
            {
                //check for FSA clustering
                WMIRegHelper WmiReg = new WMIRegHelper(FSServer, false);
                if (WmiReg.IsConnected)
                {
                    // A successful read of the Version value alone is enough to mark the cluster
                    // software as installed.
                    if (WmiReg.GetStringValue(WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\VERITAS\VCS\Base", "Version", out versionStr))
                    {
                        VCSInstalled = true;
                        version = new SdVersion(SdVersion.Type.BuildNumber, versionStr);
                        if (SdVersion.IsResultGreaterThanOrEqual(version.CompareTo("4.003")) || version.CompareTo("4") == SdVersion.Result.Equal)
                        {
                            VCSInstalled = true;
                        }
                    }
                }
                else
                {
                    bNotFSAClusterSetUp = true;
                }
                try
                {
                    String FSFSAClusterSetUpMsg = "C:\\Windows\\Cluster";
                    // Any non-empty answer for clussvc under the fixed C:\Windows\Cluster path
                    // counts as the cluster service being present; a failure here is logged at
                    // Debug level and leaves the flag false, so the registry result decides.
                    String str = WmiReg.GetRemoteFileInfo(FSServer, FSFSAClusterSetUpMsg, "clussvc");
                    if (string.IsNullOrEmpty(str) == false)
                    {
                        SdVersion version1 = new SdVersion(SdVersion.Type.BuildNumber, str);
                        FSFSAClusterSetUp = true;
                        if (SdVersion.IsResultGreaterThanOrEqual(version1.CompareTo("5")))
                        {
                            FSFSAClusterSetUp = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Debug, "Exception Caught in GetRemoteFileInfo: " + e.Message).Write(Database);
                }
                // Both detections false gives an Info row; either one true gives an Ok row.
                if (VCSInstalled == false && FSFSAClusterSetUp == false)
                {
                    FSAClusterTest.AddTest(SdRptTbl.StatusType.Info, LtString.Format("FSAClusterINFO_LT", FSServer), TextCell.WrapType.Add);
                }
                else if (VCSInstalled || FSFSAClusterSetUp)
                {
                    FSAClusterTest.AddTest(SdRptTbl.StatusType.Ok, LtString.Format("FSAClusterOK_LT", FSServer), TextCell.WrapType.Add);
                }
                else if (bNotFSAClusterSetUp && FSFSAClusterSetUp == false)
                {
                    FSAClusterTest.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("FSAClusterINFO_LT", FSServer), TextCell.WrapType.Add);
                }
                else
                {
                    FSAClusterTest.AddTest(SdRptTbl.StatusType.Info, LtString.Format("FSAClusterINFO_LT", FSServer), TextCell.WrapType.Add);
                }
            }
            catch (Exception ex)
            {
                // Errors outside the inner try are logged at Debug level and still add an Info
                // row, so the server is not left without a cluster row.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Debug, "Exception Caught in FSACluster: " + ex.Message).Write(Database);
                FSAClusterTest.AddTest(SdRptTbl.StatusType.Info, LtString.Format("FSAClusterINFO_LT", FSServer), TextCell.WrapType.Add);
            }

        }

        /// <summary>
        /// Each collector's Status is read here, after every server has added its rows, and is
        /// paired with the check id and header key shown in the report.
        /// </summary>
        private void UpdateResultList()
        {
            ResultList.Add(new TestResult("ChkFSPerm", this.FSPermTest.Status, "FSHEADERPermissions_LT", this.FSPermTest));
            ResultList.Add(new TestResult("ChkFSDotnet", this.FSDotNetTest.Status, "FSHEADERDOTNET_LT", this.FSDotNetTest));
            ResultList.Add(new TestResult("ChkFSWow64Feature", this.FSWowFeatureTest.Status, "FSHEADERDOTNETWOW_LT", this.FSWowFeatureTest));
            ResultList.Add(new TestResult("ChkFSACluster", this.FSAClusterTest.Status, "FSHEADERClustering_LT", this.FSAClusterTest));
        }

        /// <summary>
        /// Adds the same unwrapped row to all four collectors; used for the no-server case and when
        /// the permission check throws.
        /// </summary>
        private void AddTestToAll(SdRptTbl.StatusType type, String str)
        {
            if (FSPermTest != null)
            {
                FSPermTest.AddTest(type, str, TextCell.WrapType.NoWrap);
            }
            if (FSDotNetTest != null)
            {
                FSDotNetTest.AddTest(type, str, TextCell.WrapType.NoWrap);
            }
            if (FSWowFeatureTest != null)
            {
                FSWowFeatureTest.AddTest(type, str, TextCell.WrapType.NoWrap);
            }
            if (FSAClusterTest != null)
            {
                FSAClusterTest.AddTest(type, str, TextCell.WrapType.NoWrap);
            }
        }

        /// <summary>
        /// Asks RemoteUtils whether DomainUserName is a direct member of the server's
        /// Administrators group and adds an Ok or Error row naming both the server and the user.
        /// </summary>
        private void CheckNetUserPermissions(String FSServer)
        {
            try
            {
                RemoteAdmin = RemoteUtils.IsAdminOnRemoteServer(FSServer, DomainUserName);
                if (RemoteAdmin)
                {
                    FSPermTest.AddTest(SdRptTbl.StatusType.Ok, LtString.Format("FSAdminUserOk_LT", FSServer, DomainUserName),
                        TextCell.WrapType.Add);
                }
                else
                {
                    FSPermTest.AddTest(SdRptTbl.StatusType.Error, LtString.Format("FSAdminUserErr_LT", FSServer, DomainUserName),
                        TextCell.WrapType.Add);
                }
            }
            catch (Exception)
            {
                // On an exception the error row goes to all four collectors and is formatted with
                // the user name alone; RemoteAdmin stays false, so the .NET check for this server
                // then adds a permission error as well.
                AddTestToAll(SdRptTbl.StatusType.Error, LtString.Format("FSAdminUserErr_LT", DomainUserName));
            }
        }

        private void CheckDotNetFramework(String FSServer)
        {
            try
            {
                // Without administrator membership the check ends with a permission error row and
                // the remote registry is not read.
                if (RemoteAdmin == false)
                {
                    FSDotNetTest.AddTest(SdRptTbl.StatusType.Error, LtString.Format("FSADOTNETPermErr_LT", FSServer, DomainUserName),
                        TextCell.WrapType.Add);
                    return;
                }
                /*Processing Core servers*/
                RptFileServer.IsServerCore(FSServer, out CoreServer, out CoreServer2K12);
                String dotnetVersion = String.Empty;
                Boolean bStatus = false;
                // Only Server Core at 6.1 (core but not the 2012 flag) is held to .NET 2.0 SP2;
                // non-core servers and 2012-or-later core servers need 3.5 SP1. For example, OS
                // 6.1 with a core SKU passes (2, 0, 2).
                if (CoreServer && CoreServer2K12 == false)
                {
                    bStatus = RptFileServer.IsSupportedDotNetFrameworkPresent(FSServer, 2, 0, 2, out dotnetVersion);
                }
                else
                {
                    /*On non core server, no change. 2K12 core server reports 4.5 explicitly.*/
                    bStatus = RptFileServer.IsSupportedDotNetFrameworkPresent(FSServer, 3, 5, 1, out dotnetVersion);
                }

                if (bStatus)
                {
                    FSDotNetTest.AddTest(SdRptTbl.StatusType.Ok, LtString.Format("FSDOTNETOk_LT", FSServer, dotnetVersion),
                        TextCell.WrapType.Add);
                }
                else
                {
                    // dotnetVersion is still empty here, since it is filled in only when a key
                    // meets the threshold.
                    FSDotNetTest.AddTest(SdRptTbl.StatusType.Error, LtString.Format("FSDOTNETNotOk_LT", FSServer, dotnetVersion),
                        TextCell.WrapType.Add);
                }
            }
            catch (System.Exception)
            {
                // Any exception, for example int.Parse failing on a malformed Version string,
                // becomes a read error row for this server.
                FSDotNetTest.AddTest(SdRptTbl.StatusType.Error, LtString.Format("FSADOTNETReadErr_LT", FSServer, DomainUserName),
                        TextCell.WrapType.Add);
            }
        }


        /// <summary>
        /// Non-core servers get an Ok row without a feature query; on Server Core, feature ID 343
        /// must be listed in Win32_ServerFeature.
        /// </summary>
        private void CheckDotNetWOW64Enabled(String fsServer)
        {
            bool bStatus = false;
            
            try
            {
                /* WOW64 check is valid only for core servers */
                int returnVal = RptFileServer.IsServerCore(fsServer, out CoreServer, out CoreServer2K12);
                // IsServerCore runs again here and overwrites the flags set by the .NET check;
                // unlike there, a failed OS query (-1) is reported as a read error and ends this
                // check.
                if (returnVal != 0)
                {
                    FSWowFeatureTest.AddTest(SdRptTbl.StatusType.Error, LtString.Format("FSADOTNETWOW64ReadErr_LT", fsServer), TextCell.WrapType.Add);
                    return;
                }
                       
                if (CoreServer)
                { 
                    // A non-zero return means the WMI connection or query threw, which is reported
                    // apart from a feature that is simply absent.
                    returnVal = RptFileServer.IsFeatureEnabled(343, fsServer, out bStatus);
                    if (returnVal != 0)
                    {
                        FSWowFeatureTest.AddTest(SdRptTbl.StatusType.Error, LtString.Format("FSADOTNETWOW64ReadErr_LT", fsServer), TextCell.WrapType.Add);
                    }
                    else if (bStatus)
                    {
                        FSWowFeatureTest.AddTest(SdRptTbl.StatusType.Ok, LtString.Format("FSDOTNETWOW64Ok_LT", fsServer), TextCell.WrapType.Add);
                    }
                    else
                    {
                        FSWowFeatureTest.AddTest(SdRptTbl.StatusType.Error, LtString.Format("FSNODOTNETWOW64Ok_LT", fsServer), TextCell.WrapType.Add);
                    }
                }
                else
                {
                    FSWowFeatureTest.AddTest(SdRptTbl.StatusType.Ok, LtString.Format("FSNOCORE_LT", fsServer), TextCell.WrapType.Add);
                }
            }
            catch (Exception)
            {
                FSWowFeatureTest.AddTest(SdRptTbl.StatusType.Error, LtString.Format("FSADOTNETWOW64ReadErr_LT", fsServer), TextCell.WrapType.Add);
            }
        }



        /*
         * @return
         * -1 - Exception
         *  0 - Successful
         */
        public static int IsFeatureEnabled(int featureId, String fsServer, out bool featureEnabled)
        {
            // featureEnabled becomes true only when a Win32_ServerFeature instance has an ID equal
            // to featureId; an absent feature returns 0 with false, and only an exception returns
            // -1.
            featureEnabled = false;
            try
            {
                ManagementScope MgmtScope = new ManagementScope(String.Format(@"\\{0}\root\cimv2", fsServer));
                MgmtScope.Connect();

                SelectQuery query = new SelectQuery("Win32_ServerFeature");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(MgmtScope, query);
                foreach (ManagementObject ManagementObj in searcher.Get())
                {
                    // The WMI property arrives as an object, hence the conversion; the first
                    // matching ID ends the search.
                    if (Convert.ToInt32 (ManagementObj["ID"]) == featureId)
                    {
                        featureEnabled = true;
                        return 0;
                    }
                }

            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }


        /*
         * @return
         * -1 - Exception
         *  0 - Successful
         */
        public static int IsServerCore(String FSServer, out Boolean bRes, out Boolean b2k12ServerCore)
        {
            // Both out flags default to false, and the method returns -1 only when GetOsVersion
            // fails. Examples: 6.1 with SKU 13 gives true and false; 6.3 with SKU 12 gives true
            // and true; 6.0 with SKU 14 gives false and false. 10.0 with SKU 13 gives true and
            // false, since only OsMinor is tested for the second flag.
            bRes = false;
            b2k12ServerCore = false;
            int OsMajor;
            int OsMinor;
            int OsSKU;
            if (GetOsVersion(FSServer, out OsMajor, out OsMinor, out OsSKU))
            {
                // A major version below 6 leaves both flags false but still counts as success.
                if (OsMajor >= 6)
                {
                    /*
                    * Server Core SKUs
                    * https://msdn.microsoft.com/en-us/library/windows/desktop/ee441285.aspx
                    * 12 - DATACENTER_SERVER_CORE
                    * 13 - STANDARD_SERVER_CORE
                    * 14 - ENTERPRISE_SERVER_CORE
                    */
                    if (OsSKU == 12 || OsSKU == 13 || OsSKU == 14)
                    {
                        /* Os version ‘6.0’ is possible with OsSKU 12, 13 or 14 is WS-2008
                         * OS version ‘6.1’ is possible with OsSKU 12, 13 or 14 is WS-2008R2
                         * OS version ‘6.2’ and above is possible with OsSKU 12, 13 or 14 is
                         * WS-2012
                         */
                        if (OsMajor == 6 && OsMinor == 0)
                        {
                            bRes = false;
                        }
                        else
                        {
                            bRes = true;
                            if (OsMinor >= 2)
                            {
                                b2k12ServerCore = true;
                            }
                        }
                    }
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Reads the first Win32_OperatingSystem instance; "6.3.9600" gives major 6 and minor 3. A
        /// connection error, a parse error or a Version without a dot is written to the error
        /// console and returns false with all outputs at 0, as does an empty result set.
        /// </summary>
        public static bool GetOsVersion(String FSServer, out int osMajor, out int osMinor, out int OsSKU)
        {
            osMajor = 0;
            osMinor = 0;
            OsSKU = 0;
            try
            {
                ManagementScope MgmtScope = new ManagementScope(String.Format(@"\\{0}\root\cimv2", FSServer));
                MgmtScope.Connect();

                SelectQuery query = new SelectQuery("Win32_OperatingSystem");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(MgmtScope, query);
                foreach (ManagementObject ManagementObj in searcher.Get())
                {
                    String[] ver = ManagementObj["Version"].ToString().Split('.');
                    osMajor = int.Parse(ver[0]);
                    osMinor = int.Parse(ver[1]);
                    OsSKU = int.Parse(ManagementObj["OperatingSystemSKU"].ToString());
                    return true;
                }
            }
            catch(Exception e)
            {
          		Console.Error.WriteLine(e);
			}

            return false;

        }

        /// <summary>
        /// Walks the NDP subkeys through the remote WMI registry and stops at the first one that
        /// meets the threshold, setting dotnetVersion to "version SP n". Major, then minor, then SP
        /// are compared. With 3.5 SP1 required, 4.0 passes on major, 3.5 with SP 1 passes, and 3.0
        /// fails. Parse exceptions are not caught here and go to the caller.
        /// </summary>
        public static bool IsSupportedDotNetFrameworkPresent(String FSServer, int supportedMajor, int supportedMinor, int supportedSP, out String dotnetVersion)
        {
            Boolean bstatus = false;
            
            dotnetVersion = String.Empty;

            WMIRegHelper regHelper = new WMIRegHelper(FSServer, true);
            string actualregpath = @"Software\Microsoft\NET Framework Setup\NDP";
            string[] keys = regHelper.EnumKeys(WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE, actualregpath);
            // A null or empty subkey list means no framework could be found, and dotnetVersion
            // stays empty.
            if (keys == null || keys.Length <= 0)
            {
                return false;
            }

            foreach (string str in keys)
            {
                String NDVersionSubPath = String.Format(@"{0}\{1}", actualregpath, str);

                String currentVersion;
                long SPVersion;
                // The first location with a readable Version string supplies both Version and SP,
                // so the two values always come from the same key.
                bool bRes = regHelper.GetStringValue(WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE, NDVersionSubPath, "Version", out currentVersion);
                regHelper.GetDWORDValue(WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE, NDVersionSubPath, "SP", out SPVersion);

                // Newer installs keep Version under a Setup or Full subkey (for example v4\Full), so
                // those locations are tried when the key itself has none.
                if (bRes == false)
                {
                    NDVersionSubPath = String.Format(@"{0}\{1}\Setup", actualregpath, str);
                    bRes = regHelper.GetStringValue(WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE, NDVersionSubPath, "Version", out currentVersion);
                    regHelper.GetDWORDValue(WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE, NDVersionSubPath, "SP", out SPVersion);
                }
                if (bRes == false)
                {
                    NDVersionSubPath = String.Format(@"{0}\{1}\Full", actualregpath, str);
                    bRes = regHelper.GetStringValue(WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE, NDVersionSubPath, "Version", out currentVersion);
                    regHelper.GetDWORDValue(WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE, NDVersionSubPath, "SP", out SPVersion);
                }
                if (bRes)
                {
                    // Only the first two dotted parts are compared: "4.8.03761" gives major 4 and
                    // minor 8. A Version with no dot throws on vers[1].
                    String[] vers = currentVersion.Split('.');
                    int currentMajor = int.Parse(vers[0]);
                    int currentMinor = int.Parse(vers[1]);

                    if (currentMajor > supportedMajor)
                    {
                        bstatus = true;
                    }
                    else if (currentMajor == supportedMajor)
                    {
                        if (currentMinor > supportedMinor)
                        {
                            bstatus = true;
                        }
                        else if (currentMinor == supportedMinor)
                        {
                            if (SPVersion >= supportedSP)
                            {
                                bstatus = true;
                            }
                        }
                    }
                }
                // bstatus is never reset in the loop, so the first passing key ends the search;
                // the reported version is the first passing one in enumeration order, not the
                // highest.
                if (bstatus)
                {
                    dotnetVersion = String.Format("{0} SP {1}", currentVersion, SPVersion.ToString());
                    break;
                }
            }
            return bstatus;
        }
    }

    /// <summary>
    /// Reads the members of a remote server's local Administrators group through the Win32 network
    /// management API.
    /// </summary>
    public class RemoteUtils
    {

        /// <summary>
        /// Level 2 returns records with a SID, a SID usage and a domain\name string. A prefmaxlen
        /// of -1 asks for as much data as is available in one buffer, which must be released with
        /// NetApiBufferFree.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Netapi32.dll")]
        private extern static int NetLocalGroupGetMembers([MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string servername, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string localgroupname, int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int resumehandle);

        /// <summary>
        /// Gives the shape of the native record; IsAdminOnRemoteServer reads the fields by offset
        /// rather than marshalling this struct, treating each record as three pointer-sized slots.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LOCALGROUP_MEMBERS_INFO_2
        {
            public int lgrmi2_sid;
            public int lgrmi2_sidusage;
            public string lgrmi2_domainandname;
        }

        [DllImport("netapi32.dll")]
        internal static extern void NetApiBufferFree(IntPtr bufptr);

        /// <summary>
        /// 234 means more entries remain and 0 means all were returned; any other result ends the
        /// lookup.
        /// </summary>
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_SUCCESS = 0;
        
        /// <summary>
        /// Returns true only when a member's domain\name equals Username ignoring case. Groups that
        /// are members are not expanded, because only direct member names are compared. A failed
        /// read returns false.
        /// </summary>
        internal static bool IsAdminOnRemoteServer(String ServerName, String Username)
        {
            int entriesread, totalentries, resumehandle;
            IntPtr ptrinfo;
            int retval = 0;
            bool FSAdmin = false;

            do
            {
                ptrinfo = IntPtr.Zero;
                retval = NetLocalGroupGetMembers(ServerName, "Administrators", 2, out ptrinfo, -1, out entriesread, out totalentries, out resumehandle);
                if (retval != ERROR_MORE_DATA && retval != ERROR_SUCCESS)
                {
					/* The local group could not be read; the user is then reported as not an administrator */
					break;
                }
                if (entriesread > 0)
                {
                    LOCALGROUP_MEMBERS_INFO_2[] info = new LOCALGROUP_MEMBERS_INFO_2[entriesread];
                    IntPtr iter = ptrinfo;
                    for (int i = 0; i < entriesread; i++)
                    {
                        // Per record, the SID pointer is at offset 0, the SID usage at one pointer
                        // size and the name pointer at two; on 64-bit that is 0, 8 and 16 with a
                        // 24-byte stride.
                        info[i].lgrmi2_sidusage = Marshal.ReadInt32(iter, IntPtr.Size);
                        info[i].lgrmi2_domainandname = Marshal.PtrToStringUni(Marshal.ReadIntPtr(iter, 2 * IntPtr.Size));
                        // Moves to the next record by adding the native record size to the pointer.
                        iter = IntPtr.Add(iter, 3 * IntPtr.Size);
                        String str = info[i].lgrmi2_domainandname;

                        // The match is exact apart from letter case on "domain\name", so the user must
                        // be passed in that form.
                        if (string.Equals(str, Username, StringComparison.OrdinalIgnoreCase))
                        {
                            FSAdmin = true;
                            break;
                        }
                    }

                }
                // The buffer is freed after each call, including when the loop broke early on a
                // match, before the loop condition is tested.
                if (ptrinfo != IntPtr.Zero)
                {
                    NetApiBufferFree(ptrinfo);
                }
            }
            while (FSAdmin == false && retval == ERROR_MORE_DATA);
            return FSAdmin;
        }
    }
}
