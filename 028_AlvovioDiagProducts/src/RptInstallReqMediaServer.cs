/*
 * Runs the installation prerequisite checks for the media server. Run calls each check step in a
 * fixed order, and each step reads facts from Db or the live system and records one result through
 * AddTest. After the steps, Run picks the report's Title key from the Status it holds at that
 * point. Run always returns Passed, so the outcome of the checks is carried by the recorded tests
 * and the title, not by the return value.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Windows.Forms;
using SystemInformation = System.Windows.Forms.SystemInformation;
using static Alvovio.Diag.Framework.SdOs;
using static Alvovio.Diag.Os.StRegValue;
using static Alvovio.Diag.Os.CpuInfo;
using static Alvovio.Diag.Tables.SdRptTbl;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Report for the media server installation category, built on RptSystemRequirements, whose own
    /// Run is invoked before the checks added here.
    /// </summary>
    public class RptInstallReqMediaServer : RptSystemRequirements
    {
        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return Alvovio.Diag.Database.ProdScan.CategoryType.Installation; }
        }

        public override string ShortName
        {
            get { return MediaServer.ProductShortName; }
        }

        /// <summary>
        /// Holds a message key rather than display text. It starts at the Ok key and is replaced
        /// only by Run, so Title read before Run gives the Ok key.
        /// </summary>
        private string _Title = "EMMMinReq_LT";

        public override string Overview
        {
            get { return String.Empty; }
        }

        public override string Problem
        {
            get { return String.Empty; }

        }

        public override string Title
        {
            get { return _Title; }
        }

        public override List<Alvovio.Diag.Framework.RptKb> RptKbList
        {
            get
            {
                // A new list is built on every read and holds exactly one knowledge-base entry.
                List<Alvovio.Diag.Framework.RptKb> kbList = new List<Alvovio.Diag.Framework.RptKb>();

                kbList.Add(NewKb("KBMinReqEMM_LT", 0, "Alvovio NBU V7.5 System Requirements and Compatibility Guide", "DOC5155"));

                return kbList;
            }
        }

        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            // The base requirement run happens first, before any media-server-specific tests are
            // recorded.
            base.Run();

            this.CheckAdminRights();

            // Both ports go through the same check in this order, giving two PortAvailablity rows,
            // one per port.
            this.ChkPort(13724);
            this.ChkPort(1556);

            this.ChkTotalSystemMemory();

            this.ChkTerminalService();
            this.ChkIEVersion();
            this.Chk64BitOS();
            this.ChkWindowsServerService();
            this.ChkBackupExInstallation();
            this.ChkDeduplicationOption();
            this.ChkPostGreSQL();

            // Status is read only after every check has recorded its test. If it is none of Ok,
            // Warning or Error (Unknown, for example), _Title keeps the value it already had.
            if (Status == StatusType.Ok)
            {
                _Title = "EMMMinReq_LT";
            }
            else if (Status == StatusType.Warning)
            {
                _Title = "EMMMinReqWRN_LT";
            }
            else if (Status == StatusType.Error)
            {
                _Title = "EMMMinReqERR_LT";
            }

            // The return value only says the run completed; it does not depend on what the checks
            // found.
            return Alvovio.Diag.Tables.SdCmdTbl.Status.Passed;
        }

        //========================================================================================================================
        //========================================================================================================================

        private void CheckAdminRights()
        {
            string msgKey;

            // Records Ok when OsApi.IsUserAnAdmin reports an administrator, otherwise Error. Both
            // messages are formatted with the current Windows account name from WindowsIdentity.
            if (Framework.WinApi.OsApi.IsUserAnAdmin())
            {
                msgKey = "EMMHasUserRight_LT";
                string message = LtString.Format(msgKey, new object[] { WindowsIdentity.GetCurrent().Name.ToString() });
                AddTest(new RptTestSingleCol("UserRights", StatusType.Ok, message));
            }
            else
            {
                msgKey = "EMMNoUserRight_LT";
                string message = LtString.Format(msgKey, new object[] { WindowsIdentity.GetCurrent().Name.ToString() });

                AddTest(new RptTestSingleCol("UserRights", StatusType.Error, message));
            }
        }

        private void ChkOs()
        {
            StatusType testStatus = StatusType.Unknown;
            SdSystem system = SdSystem.Lookup(Db, App.Current.ExecutionDir);

            bool isOsSupported = false;
            // Server 2003 needs service pack 1 or later plus a 32- or 64-bit architecture, and
            // Server 2008 needs 32- or 64-bit. 2008 R2 and 2012 pass whatever their architecture,
            // and any other OsType leaves isOsSupported false and ends as Error.
            switch (system.OsType)
            {
                case OsType.WindowsServer2003:
                    if (system.ServicePackI >= 1)
                    {
                        if (system.Architecture == SdOs.OsArchitecture.Os32 || system.Architecture == SdOs.OsArchitecture.Os64)
                        {
                            isOsSupported = true;
                        }
                    }
                    break;
                case OsType.WindowsServer2008:
                    if (system.Architecture == SdOs.OsArchitecture.Os32 || system.Architecture == SdOs.OsArchitecture.Os64)
                    {
                        isOsSupported = true;
                    }
                    break;
                case OsType.WindowsServer2008R2:
                case OsType.WindowsServer2012:
                    isOsSupported = true;
                    break;
            }
            if (isOsSupported)
            {
                testStatus = StatusType.Ok;
            }
            else
            {
                testStatus = StatusType.Error;
            }
            AddTest(new RptTestSingleCol("IsOsSupported", testStatus, system.Name));
            if (testStatus == StatusType.Error)
            {
                // An unsupported OS also sends a status ping carrying the OS name, after its test
                // row has been added.
                TestStatus.SendPing(testStatus, MediaServer.ProductShortName, "Os_Not_Supported", system.Name);
            }
        }

        private void ChkPort(int port)
        {
            bool portAvailable = true;
            bool isNBUInstalled = false;

            // Only the Installed status counts as installed; any other product status leaves
            // isNBUInstalled false.
            if (MediaServer.IsMediaServerBasicInstalled == ProductStatus.Installed)
            {
                isNBUInstalled = true;
            }
            else
            {
                isNBUInstalled = false;
            }

            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            // Active TCP connections and TCP listeners are scanned, matched on local port.
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();

            // The port counts as in use if any active connection has it as its local port or any
            // listener is bound to it; each loop stops at its first match.
            foreach (TcpConnectionInformation tcpi in tcpConnInfoArray)
            {
                if (tcpi.LocalEndPoint.Port == port)
                {
                    portAvailable = false;
                    break;
                }
            }

            foreach (IPEndPoint listener in ipGlobalProperties.GetActiveTcpListeners())
            {
                if (listener.Port == port)
                {
                    portAvailable = false;
                    break;
                }
            }

            // The two flags give four outcomes. A free port with the product not installed is Ok,
            // an in-use port with the product installed is Passed, an in-use port without the
            // product is Error, and a free port with the product installed falls to the final
            // branch.
            if (portAvailable == true && isNBUInstalled == false)
            {
                string message = String.Empty;
                string msgKey = "NBUPortAvailable";
                message = BuildLT(msgKey, new object[] { port.ToString() });
                AddTest(new RptTestSingleCol("PortAvailablity", StatusType.Ok, message));
            }
            else if (portAvailable == false && isNBUInstalled == true)
            {
                string message = String.Empty;
                string msgKey = "NBUPortAlreadyUsed";
                message = BuildLT(msgKey, new object[] { port.ToString() });
                AddTest(new RptTestSingleCol("PortAvailablity", StatusType.Passed, message));
            }
            else if (portAvailable == false && isNBUInstalled == false)
            {
                // The port is taken while the product is not installed, so the new installation
                // could not use it.
                string message = String.Empty;
                string msgKey = "NBUPortNotAvailable";
                message = BuildLT(msgKey, new object[] { port.ToString() });
                AddTest(new RptTestSingleCol("PortAvailablity", StatusType.Error, message));
            }
            else
            {
                // Example: with the product Installed and nothing on port 1556, portAvailable
                // stays true and this NoData row is recorded as Unknown.
                string message = String.Empty;
                string msgKey = "NBUPortNoData";
                message = BuildLT(msgKey, new object[] { port.ToString() });
                AddTest(new RptTestSingleCol("PortAvailablity", StatusType.Unknown, message));
            }
        }
        //========================================================================================================================
        //========================================================================================================================

        private void CheckProcessorSpeed()
        {
            // CountThreads supplies the processor count tested here. A count of zero or less adds
            // no test at all, neither the count row nor the speed row.
            int threadCount = CountThreads(Db);
            StatusType testStatus = StatusType.Unknown;


            if (threadCount > 0)
            {
                // One thread is a Warning; two or more is Ok.
                if (threadCount < 2)
                {
                    testStatus = StatusType.Warning;
                    AddTest(new RptTestSingleCol("ProcessorCount", testStatus, "ProcsLess2_LT"));
                }
                else
                {
                    testStatus = StatusType.Ok;
                    AddTest(new RptTestSingleCol("ProcessorCount", testStatus, "ProcCountMeetsEMM_LT"));
                }



                List<CpuModelInfo> modelInfoList = CpuModelInfo.LookupAll(Db);
                int cpuUnitsSumOfLessSpeed = 0;

                // Each CPU model entry below 3000 MHz adds its Count to the sum, so one slow model
                // among faster ones still gives a Warning. Example: 2 units at 2600 MHz and 2 at
                // 3200 MHz make the sum 2.
                foreach (CpuModelInfo model in modelInfoList)
                {
                    if (model.MHz < 3000)
                    {
                        cpuUnitsSumOfLessSpeed += model.Count;
                    }
                }

                // The early return keeps the Ok speed row from also being added after the Warning
                // row.
                if (cpuUnitsSumOfLessSpeed > 0)
                {
                    testStatus = StatusType.Warning;
                    AddTest(new RptTestSingleCol("ProcessorSpeed", testStatus, "ProcsSpeedLess3_LT"));
                    return;
                }
                testStatus = StatusType.Ok;
                AddTest(new RptTestSingleCol("ProcessorSpeed", testStatus, "ProcSpeedMeetsEMM_LT"));
            }
        }


        private void ChkTotalSystemMemory()
        {
            // The status starts as Error and becomes Ok only when the memory comparison succeeds.
            var testStatus = StatusType.Error;
            int threadCount = CountThreads(Db);
            Memory mem = Memory.Lookup(Db, App.Current.ExecutionDir);

            // The threshold is 1024*1024*1024 per thread. The int product is widened to ulong
            // before the multiply, so 16 threads give 17179869184 with no int overflow, and a
            // thread count of 0 makes the threshold 0. The test is Ok when CompareTo returns zero
            // or more.
            if (mem.CompareTo(mem.TotalPhys, (ulong)(1024 * 1024 * 1024) * (ulong)threadCount) >= 0)
            {
                testStatus = StatusType.Ok;
            }

            // The row shows the formatted total memory whichever status it has.
            AddTest(new RptTestSingleCol("EnoughMemory", testStatus, LtString.Format("NBUMemoryIs_LT", new object[] { mem.TotalPhysStr })));

            if (testStatus == StatusType.Error)
            {
                // On Error a status ping also carries the total memory string.
                TestStatus.SendPing(testStatus, MasterServer.ProductShortName, "NotEnoughMemory", mem.TotalPhysStr);
            }
        }

        private void ChkNetBIOS()
        {
        }


        //========================================================================================================================
        //========================================================================================================================
        private void ChkDiskSpace()
        {
            string testHeader = "Disc Space";
            string testCategory = "DiskSpaceInfo_LT";

            RptTestMultipleCol test;
            List<TestColHeader> headerList = new List<TestColHeader>();

            headerList.Add(new TestColHeader("Drive_LT"));
            headerList.Add(new TestColHeader("FreeSpace_LT"));

            test = new RptTestMultipleCol(testHeader, testCategory, headerList);
            // The test starts as Error with the "less" title. Only finding a qualifying drive
            // below switches both the status and the title.
            test.Status = StatusType.Error;
            test.Title = "NBUMemoryLess_LT";

            try
            {
                StatusType driveSpace = StatusType.Error;
                ICollection<FsDrive> drives = FsDrive.LookupList(Db);
                foreach (FsDrive drive in drives)
                {
                    // First pass: any fixed drive with AvailFreeSpaceI above 2147483648 marks the
                    // requirement as met. Drives that are not fixed are ignored in both passes.
                    if (drive.DriveType == DriveType.Fixed && drive.AvailFreeSpaceI > 2147483648)
                    {
                        driveSpace = StatusType.Passed;
                    }
                }

                // Second pass adds one row per fixed drive. Drives over the limit get Ok and the
                // rest take the overall result, so with C: above and D: below the limit, D's row
                // shows Passed rather than Error.
                foreach (FsDrive drive in drives)
                {
                    if (drive.DriveType == DriveType.Fixed)
                    {
                        if (drive.AvailFreeSpaceI > 2147483648)
                        {
                            test.AddTestRow(new TestRow(StatusType.Ok, drive.Name, drive.AvailFreeSpaceStr));
                        }
                        else
                        {
                            test.AddTestRow(new TestRow(driveSpace, drive.Name, drive.AvailFreeSpaceStr));
                        }
                    }
                }

                if (driveSpace == StatusType.Passed)
                {
                    test.Status = StatusType.Ok;
                    test.Title = "NBUMemoryMore_LT";
                }
                AddTest(test);
            }
            catch (Exception)
            {
                // Any exception from the drive lookup or row building still adds the test, now as
                // Unknown with the error title.
                test.Status = StatusType.Unknown;
                test.Title = "ErrorFindingDiscSpace_LT";
                AddTest(test);
            }

        }


        //========================================================================================================================
        //========================================================================================================================
        private void ChkTerminalService()
        {
            var testStatus = StatusType.Passed;

            // SystemInformation.TerminalServerSession is true when the process runs in a remote
            // session, which gives a Warning; a local console session is Ok. Both messages get a
            // single empty-string argument.
            if (SystemInformation.TerminalServerSession)
            {
                testStatus = StatusType.Warning;
                AddTest(new RptTestSingleCol("TerminalService", testStatus, BuildLT("NBUTerminalService", new object[] { string.Empty })));
            }
            else
            {
                testStatus = StatusType.Ok;
                AddTest(new RptTestSingleCol("TerminalService", testStatus, BuildLT("NBUNotTerminalService", new object[] { string.Empty })));
            }
        }

        private void ChkIEVersion()
        {
            // These numbers also appear in the messages: the Warning text gets warningVersion and
            // the Error text gets errorVersion as the required version.
            int errorVersion = 9;
            int warningVersion = 7;

            try
            {
                //HKLM\Software\Microsoft\Internet Explorer\Version
                StRegValue keyValue = StRegValue.LookupByPath(Db, @"HKLM\Software\Microsoft\Internet Explorer", "Version", SystemView.Default);
                // Only the text before the first dot is parsed. For example, "11.0.9600.16428"
                // gives 11 and Ok, while "8.0.7601.17514" gives 8 and Warning.
                string[] structVer = keyValue.Value.Split('.');
                // A major version of 9 or more is Ok, 7 or 8 is a Warning, and everything under 7
                // becomes Error.
                if (int.Parse(structVer[0]) >= errorVersion)
                {
                    AddTest(new RptTestSingleCol("IEVer", StatusType.Ok, BuildLT("IEVerOk", new object[] { keyValue.Value.ToString() })));
                }
                else if (int.Parse(structVer[0]) >= warningVersion)
                {
                    AddTest(new RptTestSingleCol("IEVer", StatusType.Warning, BuildLT("IEVerWarning", new object[] { keyValue.Value.ToString(), warningVersion.ToString() })));
                }
                else
                {
                    AddTest(new RptTestSingleCol("IEVer", StatusType.Error, BuildLT("IEVerError", new object[] { keyValue.Value.ToString(), errorVersion.ToString() })));
                }
            }
            catch
            {
                // Any exception in the lookup or parsing, such as int.Parse failing on a
                // non-numeric major part, records Unknown with no message arguments.
                AddTest(new RptTestSingleCol("IEVer", StatusType.Unknown, BuildLT("IEVerUnknown", new object[] { })));
            }
        }

        private void Chk64BitOS()
        {

            SdSystem system = SdSystem.Lookup(Db, App.Current.ExecutionDir);

            // Only Os64 passes; every other architecture value is an Error. The architecture value
            // goes into either message.
            if (system.Architecture == SdOs.OsArchitecture.Os64)
            {
                AddTest(new RptTestSingleCol("NBUOs64Bit", StatusType.Ok, BuildLT("NBUOs64Bit", new object[] { system.Architecture })));
            }
            else
            {
                AddTest(new RptTestSingleCol("NBUOs64Bit", StatusType.Error, BuildLT("NBUOsNot64Bit", new object[] { system.Architecture })));
            }

        }

        private void ChkWindowsServerService()
        {
            var testStatus = Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.NotInstalled;
            // The LanmanServer state is looked up. The row is recorded as Ok and carries that
            // state as text.
            testStatus = ServiceInfo.LookupServiceStatus(Db, "LanmanServer");

            StatusType serviceStatus = StatusType.Unknown;
            serviceStatus = StatusType.Ok;
            AddTest(new RptTestSingleCol("Windows Server Service Status", serviceStatus, BuildLT("WinServiceStatus", new object[] { testStatus.ToString() })));
        }

        private void ChkBackupExInstallation()
        {
            // The product stored under "BE_MS" is looked up, and the product variable keyed by its
            // ShortName supplies the message argument.
            var beSDProd = SdProd.Lookup(Db, "BE_MS");
            var beVarBeApp = SdProdVar.Get<string>(Db, beSDProd.ShortName);

            // If that product is Installed the test is an Error; any other status is Ok.
            if (beSDProd.Status == ProductStatus.Installed)
            {
                AddTest(new RptTestSingleCol("BEServer", StatusType.Error, BuildLT("BEIns", new object[] { beVarBeApp })));
            }
            else
            {
                AddTest(new RptTestSingleCol("BEServer", StatusType.Ok, BuildLT("BENotIns", new object[] { beVarBeApp })));
            }
        }

        private void ChkDeduplicationOption()
        {
        }

        private void ChkPostGreSQL()
        {
            StRegValue brandingValue = null;


            try
            {
                // If resolving the Installations key or its subkeys throws, control goes to the
                // catch and records the Ok result.
                StRegKey installationsKey = StRegKey.LookupByPath(Db, @"HKLM\Software\PostgreSQL\Installations", SystemView.Default);

                ICollection<StRegKey> installedVersionKeys = StRegKey.LookupSubkeys(Db, installationsKey.UID, false);

                // Each installed-version subkey overwrites brandingValue, so only the Branding
                // value of the last subkey enumerated decides the outcome.
                foreach (StRegKey subKey in installedVersionKeys)
                {
                    brandingValue = StRegValue.LookupByPath(Db, @"HKLM\Software\PostgreSQL\Installations\" + subKey.Name, "Branding", SystemView.Default);
                    StRegValue.LookupByPath(Db, @"HKLM\Software\PostgreSQL\Installations\" + subKey.Name, "Service ID", SystemView.Default);
                    StRegValue.LookupByPath(Db, @"HKLM\Software\PostgreSQL\Installations\" + subKey.Name, "Version", SystemView.Default);

                }


                // With no subkeys, brandingValue stays null and the dereference throws into the catch,
                // which also gives the Ok result.
                if (!(string.IsNullOrEmpty(brandingValue.Value)))
                {
                    // A non-empty Branding value means an existing installation was found, and it
                    // is reported as Error with that branding text.
                    AddTest(new RptTestSingleCol("PostGreSQL", StatusType.Error, BuildLT("PostGreSQLError", new object[] { brandingValue.Value.ToString() })));
                }
                else if (string.IsNullOrEmpty(brandingValue.Value) || brandingValue.Value == " ")
                {
                    // An empty Branding value is reported as Unknown.
                    AddTest(new RptTestSingleCol("PostGreSQL", StatusType.Unknown, BuildLT("PostGreSQLNoData", new object[] { brandingValue.Value.ToString() })));
                }
            }
            catch (Exception PostGreErr)
            {

                string Version0 = PostGreErr.Message;
                // Every exception from the try block, whatever its cause, records Ok with no
                // message arguments.
                AddTest(new RptTestSingleCol("PostGreSQL", StatusType.Ok, BuildLT("PostGreSQLOk", new object[] {})));
                   
            }
        }

    }
}
