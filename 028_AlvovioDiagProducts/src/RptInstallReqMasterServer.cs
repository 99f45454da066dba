/*
 * Runs the pre-install checks for a master server on the local Windows host and records each
 * finding as a report test. Each test carries an Ok, Info, Warning, Error or Unknown status and a
 * localized description. Run calls the base Run first, then the checks in a fixed order. Each
 * check reads data through Db lookups, registry-value lookups or live OS and network APIs, and
 * appends its result with AddTest. After the checks, the report's Status picks which localized
 * title key Title returns.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using Microsoft.Win32;
using System.Security;
using System.Linq;
using System.ComponentModel;

namespace Alvovio.Diag.Products
{
    public class RptInstallReqMasterServer : RptSystemRequirements
    {
        /// <summary>
        /// Holds the title key that Title returns; it starts at the neutral key, so reading Title
        /// before Run finishes gives that value.
        /// </summary>
        private string _Title = "NBUMinReq_LT";
        #region Properties

        public override ProdScan.CategoryType Category { get { return ProdScan.CategoryType.Install; } }
        public override string ShortName { get { return MasterServer.ProductShortName; } }
        public override string Overview { get { return String.Empty; } }
        public override string Problem { get { return String.Empty; } }
        public override string Title
        {
            get { return _Title; }
        }

        /// <summary>
        /// Builds a fresh one-entry list on every get, so callers can change the result without
        /// affecting later reads.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                List<RptKb> rptKbInfo = new List<RptKb>();

                rptKbInfo.Add(NewKb("KBMinReqMaster_LT", 0, "Alvovio NBU V7.5 System Requirements and Compatibility Guide", "DOC5155"));
                return (rptKbInfo);
            }
        }

        #endregion
        #region Runner

        /// <summary>
        /// The base Run is called before any test is added; the checks then run in this order, so
        /// their tests appear in the report in the same order.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            base.Run();

            // The two port checks follow the rights check, so each port produces its own
            // PortAvailablity test.
            CheckAdminRights();
            ChkPort(13724);
            ChkPort(1556);

            ChkTotalSystemMemory();
            ChkTerminalService();
            ChkIEVersion();
            Chk64BitOS();
            ChkWindowsServerService();
            ChkBackupExInstallation();
            ChkDeduplicationOption();
            ChkPostGreSQL();

            // Maps the Status that stands after the checks to a title key; any other status leaves
            // _Title at whatever it held before.
            if (this.Status == SdRptTbl.StatusType.Error)
                _Title = "NBUMinReqERR_LT";
            else if (this.Status == SdRptTbl.StatusType.Warning)
                _Title = "NBUMinReqWRN_LT";
            else if (this.Status == SdRptTbl.StatusType.Ok)
                _Title = "NBUMinReq_LT";
            
            // Returns Ok whatever the findings are, because the results travel in the added tests
            // and in Title, not in the return value.
            return (SdCmdTbl.Status.Ok);
        }
        #endregion

        #region Checks
        private void CheckAdminRights()
        {
            string description = String.Empty;
            // Administrator rights give Ok and their absence gives Error; either way the
            // description names the current Windows account.
            if (Framework.WinApi.OsApi.IsUserAnAdmin())
            {
                description = LtString.Format("NBUHasUserRight_LT", System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString());
                AddTest(new RptTestSingleCol("UserRights", SdRptTbl.StatusType.Ok, description));
            }
            else
            {
                description = LtString.Format("NBUNoUserRight_LT", System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString());
                AddTest(new RptTestSingleCol("UserRights", SdRptTbl.StatusType.Error, description));
            }
        }

        /// <summary>
        /// Decides support from OS type and architecture. Windows 2003 needs ServicePackI above 1
        /// and x64, so SP2 on x64 passes while SP1 on x64 fails. Windows 2008 needs x64. 2008 R2
        /// and 2012 pass on any architecture, and every other type falls through as unsupported.
        /// </summary>
        private void ChkOs()   //7.5 didnot supporting 32 bit			Windows Server 2008, Windows Server 2003 (64-bit AMD64 and EM64T)
        {
            SdRptTbl.StatusType StatusOs = SdRptTbl.StatusType.Unknown;
            Os.SdSystem system = DbVarClass<Os.SdSystem>.Lookup(Db, App.Current.ExecutionDir);

            bool isSupported = false;
            switch (system.OsType)
            {
                case SdOs.OsType.Windows2003:
                    if (system.ServicePackI > 1 && system.Architecture == SdOs.OsArchitecture.x64)
                        isSupported = true;
                    break;
                
                case SdOs.OsType.Windows2008:
                    if (system.Architecture == SdOs.OsArchitecture.x64)
                        isSupported = true;
                    break;

                case SdOs.OsType.Windows2008_R2:
                case SdOs.OsType.WindowsServer2012:
                    isSupported = true;
                    break;
            }

            string description = String.Empty;

            string arch = LtString.Format("NBUOs64Bit_LT", system.Architecture);

            if (isSupported)
            {
                StatusOs = SdRptTbl.StatusType.Ok;
                description = LtString.Format("NBUOsSupported_LT", system.Name);
            }
            else
            {
                StatusOs = SdRptTbl.StatusType.Error;
                description = LtString.Format("NBUOsNotSupported_LT", system.Name);
            }
            AddTest(new RptTestSingleCol("IsOsSupported", StatusOs, description));

            // Only an unsupported OS sends a ping, carrying the system name as detail.
            if (StatusOs == SdRptTbl.StatusType.Error)
                TestStatus.SendPing(StatusOs, MasterServer.ProductShortName, "Os_Not_Supported", system.Name);
        }

        /// <summary>
        /// Treats the port as taken when any active TCP connection uses it as its local port, or
        /// any TCP listener is bound to it. The result is then combined with whether the master
        /// server basic product is installed.
        /// </summary>
        private void ChkPort(int port)
        {
            bool free = true;
            bool status = false;
            status = (MasterServer.IsMasterServerBasicInstalled == ProductStatus.Installed);

            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            foreach (TcpConnectionInformation tcpi in tcpConnInfoArray)
            {
                if ((tcpi.LocalEndPoint.Port == port))
                {
                    free = false;
                    break;
                }
            }
            foreach (System.Net.IPEndPoint listener in ipGlobalProperties.GetActiveTcpListeners())
            {
                if (listener.Port == port)
                {
                    free = false;
                    break;
                }
            }

            {
                // Free and not installed gives Ok. Taken and installed gives Info, since the
                // server itself may hold the port. Taken and not installed gives Error. The
                // remaining case, free but installed, gives Unknown.
                string description = String.Empty;

                if ((free == true) && (status == false))
                {
                    description = BuildLT("NBUPortAvailable", port.ToString());
                    AddTest(new RptTestSingleCol("PortAvailablity", SdRptTbl.StatusType.Ok, description));
                }
                else if ((free == false) && (status == true))
                {
                    description = BuildLT("NBUPortAlreadyUsed", port.ToString());
                    AddTest(new RptTestSingleCol("PortAvailablity", SdRptTbl.StatusType.Info, description));
                }
                else if ((free == false) && (status == false))
                {
                    description = BuildLT("NBUPortNotAvailable", port.ToString());
                    AddTest(new RptTestSingleCol("PortAvailablity", SdRptTbl.StatusType.Error, description));
                }
                else
                {
                    description = BuildLT("NBUPortNoData", port.ToString());
                    AddTest(new RptTestSingleCol("PortAvailablity", SdRptTbl.StatusType.Unknown, description));
                }
            }
        }
        /// <summary>
        /// A thread count of zero or less returns without adding any test. Otherwise one
        /// processor-count test and one processor-speed test are added.
        /// </summary>
        private void CheckProcessorSpeed()
        {
            int processorCount = CpuInfo.CountThreads(Db);
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Unknown;
            if (processorCount <= 0)
                return;

            if (processorCount < 2)
            {
                status = SdRptTbl.StatusType.Warning;
                AddTest(new RptTestSingleCol("ProcessorCount", status, "ProcsLess2_LT"));
            }
            else
            {
                status = SdRptTbl.StatusType.Ok;
                AddTest(new RptTestSingleCol("ProcessorCount", status, "ProcCountMeetsNBU_LT"));
            }

            List<CpuModelInfo> cpuModelInfo = CpuModelInfo.LookupAll(Db);
            int procsLt3000 = 0;

            // We've splayed out the processors grouping them by MHz value, now we can sum all processors
            // less than 3000 MHz. We'll display the result at the end.
            foreach (CpuModelInfo cpuInfo in cpuModelInfo)
            {
                if (cpuInfo.MHz < 3000)
                    procsLt3000 += cpuInfo.Count;
            }

            if (procsLt3000 > 0)
            {
                status = SdRptTbl.StatusType.Warning;
                AddTest(new RptTestSingleCol("ProcessorSpeed", status, "ProcsSpeedLess3_LT"));
            }
            else
            {
                status = SdRptTbl.StatusType.Ok;
                AddTest(new RptTestSingleCol("ProcessorSpeed", status, "ProcSpeedMeetsNBU_LT"));
            }
        }

        /// <summary>
        /// Requires 2 GiB of physical memory per hardware thread, and the status stays Error unless
        /// the comparison says TotalPhys reaches that amount. For 4 threads the threshold is
        /// 4*1024*1024*1024*2 bytes, which is 8 GiB.
        /// </summary>
        private void ChkTotalSystemMemory()
        {
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Error;

            int processorCount = CpuInfo.CountThreads(Db);

            // memory
            Memory memory = DbVarClass<Memory>.Lookup(Db, App.Current.ExecutionDir);
            if (memory.CompareTo(memory.TotalPhys, ((ulong)(processorCount * 1024)) * 1024 * 1024 * 2) >= 0)
            {
                status = SdRptTbl.StatusType.Ok;
            }

            // The description shows the memory size as text, whatever the outcome.
            AddTest(new RptTestSingleCol("EnoughMemory", status, LtString.Format("NBUMemoryIs_LT", memory.TotalPhysStr)));

            // An Error here also sends a ping that carries the memory size as text.
            if (status == SdRptTbl.StatusType.Error)
                TestStatus.SendPing(status, MasterServer.ProductShortName, "NotEnoughMemory", memory.TotalPhysStr);

        }

        private void ChkNetBIOS()
        {
        }

        private void ChkDiskSpace()
        {
            // Builds a two-column drive/free-space table whose status and title start pessimistic;
            // they are raised only when some fixed drive has more than 2 GiB free.
            RptTestMultipleCol ret = new RptTestMultipleCol("Disc Space", "DiskSpaceInfo_LT",
                new List<TestColHeader> {
                   new TestColHeader("Drive_LT" ),
                   new TestColHeader("FreeSpace_LT")
           });
            ret.Status = SdRptTbl.StatusType.Error;
            ret.Title = (LtString)("NBUMemoryLess_LT");


            try
            {
                // First pass: card becomes Info if any fixed drive has more than 2 GiB free, and
                // stays Error otherwise.
                SdRptTbl.StatusType card = SdRptTbl.StatusType.Error;
                ICollection<FsDrive> fixedDrives = TableRow<FsDrive, FsDriveTbl>.LookupList(Db);

                foreach (FsDrive fixedDrive in fixedDrives)
                {
                    if (fixedDrive.DriveType == System.IO.DriveType.Fixed)
                    {
                        if (fixedDrive.AvailFreeSpaceI > (2 * 1024 * 1024 * 1024L))
                        {
                            card = SdRptTbl.StatusType.Info;
                        }
                    }
                }

                // Second pass: drives above 2 GiB get Ok rows. Smaller drives get card as their
                // status. With C: at 10 GiB and D: at 1 GiB, D: shows Info, but with both drives
                // below 2 GiB both show Error.
                foreach (FsDrive fixedDrive in fixedDrives)
                {
                    if (fixedDrive.DriveType == System.IO.DriveType.Fixed)
                    {
                        if (fixedDrive.AvailFreeSpaceI > (2 * 1024 * 1024 * 1024L))
                        {
                            ret.AddTestRow(new TestRow(SdRptTbl.StatusType.Ok, fixedDrive.Name, fixedDrive.AvailFreeSpaceStr));
                        }
                        else
                        {
                            ret.AddTestRow(new TestRow(card, fixedDrive.Name, fixedDrive.AvailFreeSpaceStr));
                        }
                    }
                }
                if (card == SdRptTbl.StatusType.Info)
                {
                    ret.Status = SdRptTbl.StatusType.Ok;
                    ret.Title = (LtString)("NBUMemoryMore_LT");
                }
                AddTest(ret);
            }
            catch (Exception)
            {
                ret.Status = SdRptTbl.StatusType.Unknown;
                ret.Title = (LtString)("ErrorFindingDiscSpace_LT");
                AddTest(ret);
            }
        }

        private void ChkTerminalService()
        {
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Unknown;
            // A terminal server session gives a Warning and a local console gives Ok; both
            // descriptions are built with an empty argument.
            if (System.Windows.Forms.SystemInformation.TerminalServerSession)
            {
                status = SdRptTbl.StatusType.Warning;
                AddTest(new RptTestSingleCol("TerminalService", status, BuildLT("NBUTerminalService", String.Empty)));
            }
            else
            {
                status = SdRptTbl.StatusType.Ok;
                AddTest(new RptTestSingleCol("TerminalService", status, BuildLT("NBUNotTerminalService", String.Empty)));
            }
        }

        /// <summary>
        /// Reads the Internet Explorer Version registry value and uses only the part before the
        /// first dot. "9.0.8112" gives 9, which is Ok; "8.0" gives Warning; "6.0" gives Error.
        /// </summary>
        private void ChkIEVersion()
        {
            int maxIE = 9;
            int minIE = 7;
            try
            {
                StRegValue verIEString = StRegValue.LookupByPath(Db, "HKLM\\Software\\Microsoft\\Internet Explorer", "Version", SystemView.Default);

                String[] splitted = verIEString.Value.Split(new char[] { '.' });
                int version = Int32.Parse(splitted[0]);

                if (version >= maxIE)
                {
                    AddTest(new RptTestSingleCol("IEVer", SdRptTbl.StatusType.Ok, BuildLT("IEVerOk", verIEString.Value.ToString())));
                }
                else if (version >= minIE)
                {
                    AddTest(new RptTestSingleCol("IEVer", SdRptTbl.StatusType.Warning, BuildLT("IEVerWarning", verIEString.Value.ToString(), minIE.ToString())));
                }
                else
                {
                    AddTest(new RptTestSingleCol("IEVer", SdRptTbl.StatusType.Error, BuildLT("IEVerError", verIEString.Value.ToString(), maxIE.ToString())));
                }
            }
            catch
            {
                AddTest(new RptTestSingleCol("IEVer", SdRptTbl.StatusType.Unknown, BuildLT("IEVerUnknown")));
            }
        }
        private void Chk64BitOS()
        {
            Os.SdSystem os = DbVarClass<Os.SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            // Only x64 passes; any other architecture is an Error, and the architecture is shown
            // in both messages.
            if (os.Architecture == SdOs.OsArchitecture.x64)
            {
                AddTest(new RptTestSingleCol("NBUOs64Bit", SdRptTbl.StatusType.Ok, BuildLT("NBUOs64Bit", os.Architecture)));
            }
            else
            {
                AddTest(new RptTestSingleCol("NBUOs64Bit", SdRptTbl.StatusType.Error, BuildLT("NBUOsNot64Bit", os.Architecture)));
            }
        }

        /// <summary>
        /// Looks up the LanmanServer service state only to show it in the description; the test
        /// status is Ok whatever state comes back.
        /// </summary>
        private void ChkWindowsServerService()
        {
            ServiceTbl.ServiceStatus ServiceStatus = Os.ServiceInfo.LookupServiceStatus(Db, "LanmanServer");
            SdRptTbl.StatusType StatusType = SdRptTbl.StatusType.Unknown;
            StatusType = SdRptTbl.StatusType.Ok;
            AddTest(new RptTestSingleCol("Windows Server Service Status", StatusType, BuildLT("WinServiceStatus", ServiceStatus.ToString())));
        }

        private void ChkBackupExInstallation()
        {
            // The Backup Exec version is fetched before the installed check, so both messages can
            // include it.
            SdProd beProduct = SdProd.Lookup(Db, "BE_MS");
            string beVersion = SdProdVar.Get<string>(Db, beProduct.ShortName);
            // An installed product counts as an Error for this install, and its absence as Ok.
            if (beProduct.Status == ProductStatus.Installed)
            {
                
                AddTest(new RptTestSingleCol("BEServer", SdRptTbl.StatusType.Error, BuildLT("BEIns", beVersion)));
            }
            else
            {
                AddTest(new RptTestSingleCol("BEServer", SdRptTbl.StatusType.Ok, BuildLT("BENotIns", beVersion)));
            }
            
        }

        private void ChkDeduplicationOption()
        {
            
        }
        private void ChkPostGreSQL()
        {
            StRegValue rValue = null;
            try
            {
                // Walks the subkeys under the PostgreSQL installations key. Branding, Service ID
                // and Version are read for each one, but rValue keeps only the Branding of the
                // last subkey visited.
                Os.StRegKey piKey = Os.StRegKey.LookupByPath(Db, "HKLM\\Software\\PostgreSQL\\Installations", SystemView.Default);
                ICollection<Os.StRegKey> piList = Os.StRegKey.LookupSubkeys(Db, piKey.UID, false);
                foreach (Os.StRegKey pKey in piList)
                {
                    rValue = Os.StRegValue.LookupByPath(Db, "HKLM\\Software\\PostgreSQL\\Installations\\" + pKey.Name, "Branding", SystemView.Default);
                    Os.StRegValue rValueServiceID = Os.StRegValue.LookupByPath(Db, "HKLM\\Software\\PostgreSQL\\Installations\\" + pKey.Name, "Service ID", SystemView.Default);
                    Os.StRegValue rValueVersion = Os.StRegValue.LookupByPath(Db, "HKLM\\Software\\PostgreSQL\\Installations\\" + pKey.Name, "Version", SystemView.Default);

                }
                // A non-empty Branding value is reported as an Error naming that branding; an
                // empty one is reported as Unknown.
                if (!string.IsNullOrEmpty(rValue.Value))
                {
                    AddTest(new RptTestSingleCol("PostGreSQL", SdRptTbl.StatusType.Error, BuildLT("PostGreSQLError", rValue.Value.ToString())));
                }
                else if (string.IsNullOrEmpty(rValue.Value))
                {
                    AddTest(new RptTestSingleCol("PostGreSQL", SdRptTbl.StatusType.Unknown, BuildLT("PostGreSQLNoData", rValue.Value.ToString())));
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                AddTest(new RptTestSingleCol("PostGreSQL", SdRptTbl.StatusType.Ok, BuildLT("PostGreSQLOk")));

            }
        }

        #endregion

    }
}
