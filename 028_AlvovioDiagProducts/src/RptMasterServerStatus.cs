/*
 * Defines diagnostic reporters for a master server product and one collector. Each reporter's Run
 * adds results through AddTest, and some then pick a title key from the inherited Status. The KB
 * list getters supply reference articles for the report. RptMasterServerStatus checks an OS update
 * and a TCP registry value only on Vista or Windows Server 2008 with service pack 1 or 2.
 * RptNBDBLogFileStatus compares a database log's size against a fixed limit, and
 * RptNetworkConnectionStatus runs log-condition parsers over the newest file in several
 * per-process debug log folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Microsoft.Win32;
using DirectoryInfo = System.IO.DirectoryInfo;


namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Reports network tuning state for the master server. The update and registry checks run only
    /// when the OS and service pack test in Run passes; otherwise Run adds no tests at all.
    /// </summary>
    public class RptMasterServerStatus : Reporter
    {
        /// <summary>
        /// Holds a localization key that this class never reassigns, so Title always returns it.
        /// </summary>
        private string _Title = "MasterServerOkStatus_LT";

        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return Alvovio.Diag.Database.ProdScan.CategoryType.Product; }
        }
        public override string ShortName
        {
            get { return MasterServer.ProductShortName; }
        }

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

        List<RptKb> lstKBs = new List<RptKb>();
        /// <summary>
        /// Each read appends the base requirements article to lstKBs, adds the network tuning
        /// article when the OS and service pack test passes, and returns lstKBs itself.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                lstKBs.Add(new RptKb("MasterServerKBMinReq_LT", "Alvovio NetBackup Master Server Daemons/Services Requirement", "http://support.example/business/support/index?page=content&id=TECH135186"));
                // The system record is looked up by the execution directory. The switch below
                // repeats the test in Run, so the tuning article is listed under the same
                // condition that makes the tuning tests run.
                SdSystem Sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir) as SdSystem;
                bool bWindowsSP = false;
                switch(Sys.OsType)
                {
                    case SdOs.OsType.Vista:
                    case SdOs.OsType.WinServ2008:
                        // Only service pack 1 or 2 qualifies. For example, ServicePackI 0 or 3
                        // leaves bWindowsSP false, so no further article is added.
                        if (Sys.ServicePackI == 1 || Sys.ServicePackI == 2)
                        {
                            bWindowsSP = true;
                        }
                       
                        if (bWindowsSP)
                        {
                            lstKBs.Add(new RptKb("MasterServerKB60844_LT", "Network connectivity tuning to avoid network read/write failures and increase performance", "http://support.example/business/support/index?page=content&id=TECH60844"));
                        }
                        break;
                }
                return lstKBs;
            }
        }

        public override SdCmdTbl.Status Run()
        {
            // Any OS type other than the two cases falls through the switch, so Run returns Done
            // without adding a test.
            SdSystem Sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir) as SdSystem;
            bool bWindowsSP = false;

            switch(Sys.OsType)
            {
                case SdOs.OsType.Vista:
                case SdOs.OsType.WinServ2008:
                    if (Sys.ServicePackI == 1 || Sys.ServicePackI == 2)
                    {
                        bWindowsSP = true;
                    }

                    if (bWindowsSP)
                    {
                        // bWindowsSP is true whenever this call is reached, so CheckNetworkTuning
                        // enters both of its OSSupported blocks.
                        CheckNetworkTuning(bWindowsSP);
                    }
                    break;
            }
            return SdCmdTbl.Status.Done;
        }

        /// <summary>
        /// Adds up to two tests. The first comes from a LIKE match on patch names in the OS updates
        /// table, and the second from the EnableTCPChimney registry value. The update lookup has
        /// its own try, so a database error is logged and the registry test still runs afterwards.
        /// </summary>
        private void CheckNetworkTuning(bool OSSupported)
        {
            bool bSNPInstalled = false;
            bool bTCPChimneyDisabled = false;
            StRegValue RegValue;


            //check for KB912222 installation
            if (OSSupported)
            {
                SqlWhere Where = new SqlWhere();
                // The % wildcards on both sides match the identifier anywhere in PatchName, so a
                // longer update title that contains it also counts as installed.
                Where.And(MSIOsUpdatesTbl.PatchName_LTH, SqlWhere.Operator.Like, "%KB912222%");
                try
                {
                    MSIOsUpdates MSIOsUpdatesObj = MSIOsUpdates.Lookup(Db, Where);
                    if (MSIOsUpdatesObj != null)
                    {
                        bSNPInstalled = true;
                        // Any row returned by the lookup counts as installed and is reported as
                        // Good. No row gives a Warning with the not-installed text.
                        AddTest(new RptTestSingleCol("SNPInstalled", SdRptTbl.StatusType.Good, LtString.Format("SNPstatus_LT", "Installed_LT")));
                    }
                    else
                    {
                        AddTest(new RptTestSingleCol("SNPInstalled", SdRptTbl.StatusType.Warning, LtString.Format("SNPstatus_LT", "NotInstalled_LT")));
                    }
                }
                catch (Exception e)
                {
                    // A failed lookup is logged and leaves bSNPInstalled false.
                    Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.ToString()));
                }
            }

            //check for TCPChimney decided to disable
            bTCPChimneyDisabled = false;
            // The registry value is read whenever the OS is supported, whether or not the patch
            // is found.
            if (OSSupported)
            {
                // The value under the Tcpip Parameters key is read from the database through
                // StRegValue, using the SdSystem.StView view. A null result means the value was
                // not found there.
                RegValue = StRegValue.LookupByPath(Db, "HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters", "EnableTCPChimney", SdSystem.StView);
                // Only the exact string "1" sets the flag. A missing value, "0", or any other text
                // leaves it false.
                bTCPChimneyDisabled = (RegValue != null && RegValue.Value == "1") ? true : false;
            }
           

            // Example: a value of "1" produces an Abnormal test labelled Enabled. A missing value
            // or "0" produces a Warning test labelled Disabled.
            if (bTCPChimneyDisabled)
            {
                AddTest(new RptTestSingleCol("TCPChimney", SdRptTbl.StatusType.Abnormal, LtString.Format("TCPChimneyStatus_LT", "Enabled")));
            }
            else
            {
                AddTest(new RptTestSingleCol("TCPChimney", SdRptTbl.StatusType.Warning, LtString.Format("TCPChimneyStatus_LT", "Disabled")));
            }
        }
    }

    /// <summary>
    /// Checks the size of nbdb.log in the product's database data folder, then chooses a title key
    /// from the resulting Status.
    /// </summary>
    public class RptNBDBLogFileStatus : Reporter
    {
        private string _Title = "NBDBLogFile_LT";

        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return Alvovio.Diag.Database.ProdScan.CategoryType.Product; }
        }

        public override string Overview
        {
            get { return String.Empty; }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName Id = new ObjectName(this, "NBU");

                List<RptKb> lstKBs = new List<RptKb>();

                // A new list is built on each read, so every read returns the same two articles,
                // passed with 0 and 1 as their second argument.
                lstKBs.Add(NewKb("KbNBDBLogSizeError_LT", 0, "", "TECH55797"));
                lstKBs.Add(NewKb("KbNBDBLogRebuild_LT", 1, "", "TECH72780"));          

                return lstKBs;
            }
        }

        public override string ShortName
        {
            get { return MasterServer.ProductShortName; }
        }

        public override string Title
        {
            get { return _Title; }
        }

        /// <summary>
        /// Status is read after the size check has run. Good selects the OK title key and Warning
        /// selects the warning key; any other status keeps NBDBLogFile_LT.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            CheckNBDBLogFileSize();
            if (Status == SdRptTbl.StatusType.Good)
            {
                _Title = "NBDBSizeOK_LT";
            }
            else if (Status == SdRptTbl.StatusType.Warning)
            {
                _Title = "NBDBSizeWarn_LT";
            }
            
            return SdCmdTbl.Status.Done;
        }

        private void CheckNBDBLogFileSize()
        {
            string strTestText = String.Empty;

            // The file is first collected into the database by its full path under
            // NBUVar.DBDataPath, and the returned id then fetches the stored record. A null record
            // adds no test.
            long nXrefID = FileInfoCollector.CollectFileInfo(Db, NBUVar.DBDataPath + "\\nbdb.log", SdSystem.StView);
            Alvovio.Diag.Os.FileInfo RnbdbLogFile = Alvovio.Diag.Os.FileInfo.Lookup(Db, nXrefID) as Alvovio.Diag.Os.FileInfo;
            if(RnbdbLogFile != null)
            {
                // The limit is 2147483648 bytes, which is 2 GiB.
                ulong ulNbdbLogMaxSize = 2147483648;
                // The comparison is strict. A log of exactly 2147483648 bytes is Good, while one
                // of 3000000000 bytes is a Warning.
                if(RnbdbLogFile.Size > ulNbdbLogMaxSize)
                {
                    // Size is cast to long for SdConvert.FormatSize, and the formatted size is
                    // inserted into the localized message.
                    strTestText = LtString.Format("NBDBFileSizeGreaterThanMax_LT", SdConvert.FormatSize((long)RnbdbLogFile.Size));
                    AddTest(new RptTestSingleCol("NBDBLogFileSize", SdRptTbl.StatusType.Warning, strTestText));
                }
                else
                {
                    strTestText = LtString.Format("NBDBFileSizeOK_LT", SdConvert.FormatSize((long)RnbdbLogFile.Size));
                    AddTest(new RptTestSingleCol("NBDBLogFileSize", SdRptTbl.StatusType.Good, strTestText));
                }
            }
        }
    }

    /// <summary>
    /// Passes the service list for the current system to ScServices and runs it with DirectCmd. The
    /// literal "ScNbuServices" is used when Name is null.
    /// </summary>
    public class ScNbuServices : Collector
    {

        public override SdCmdTbl.Status Run()
        {
            ScServices Scm = new ScServices(NbuServices.ForThisSystem);
            Scm.DirectCmd(new ObjectName(this), this.Name ?? "ScNbuServices");

            return SdCmdTbl.Status.Done;
        }
    }

    /// <summary>
    /// Looks for network failure patterns in the newest bpbkar, bpbrm and bptm debug logs, then
    /// sets the title from the combined Status.
    /// </summary>
    public class RptNetworkConnectionStatus : Reporter
    {
        private string _Title = "NetworkConnectionTest_LT";

        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return Alvovio.Diag.Database.ProdScan.CategoryType.Product; }
        }
        public override string ShortName
        {
            get { return MasterServer.ProductShortName; }
        }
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

        /// <summary>
        /// Stays empty until Run appends four articles, so reading RptKbList before Run returns an
        /// empty list.
        /// </summary>
        List<RptKb> lstKBs = new List<RptKb>();
        public override List<RptKb> RptKbList
        {
            get
            {
                return lstKBs;
            }
        }

        /// <summary>
        /// Tests and articles interleave: each test method adds its results, then its article is
        /// appended with second argument 0 to 3. Afterwards, Good picks the OK title, NoData picks
        /// the no-data title, and anything else picks the error title, each formatted with the
        /// product short name.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            // Test for error code 24
            TestforErrorCode24();
            lstKBs.Add(NewKb("NetworkTestErrorCode24KB_LT", 0, "STATUS CODE 24: Socket write failed", "TECH150369"));
            // Test for error code 25
            TestforErrorCode25();
            lstKBs.Add(NewKb("NetworkTestErrorCode25KB_LT", 1, "STATUS CODE 25: Backup jobs failed", "TECH45382"));
            // Test for error code 41
            TestforErrorCode41();
            lstKBs.Add(NewKb("NetworkTestErrorCode41KB_LT", 2, "STATUS CODE 41: Network connection timed out", "TECH37297"));
            // Test for error code 58
            TestforErrorCode58();
            lstKBs.Add(NewKb("NetworkTestErrorCode58KB_LT", 3, "STATUS CODE 58: Cannot connect to Client", "TECH68832"));

            if (Status == SdRptTbl.StatusType.Good)
            {
                _Title = LtString.Format("NetworkConnectionTestOk_LT", MasterServer.ProductShortName);
            }
            else if (Status == SdRptTbl.StatusType.NoData)
            {
                _Title = LtString.Format("NetworkConnectionTestNoData_LT", MasterServer.ProductShortName);
            }
            else
            {
                _Title = LtString.Format("NetworkConnectionTestError_LT", MasterServer.ProductShortName);
            }
            return SdCmdTbl.Status.Done;
        }

        /// <summary>
        /// Checks two logs in turn: bpbkar with the SocketWriteException condition, and bpbrm with
        /// SocketDisconnect at ErrorCode 24. A log that is not found yields a NoData test instead.
        /// Both checks share one try, so an exception during the bpbkar part skips the bpbrm part
        /// and is discarded without a test.
        /// </summary>
        private void TestforErrorCode24()
        {
            bool IsLogAvailable = false;
            string strNBULogFilePath = string.Empty;
            try
            {
                strNBULogFilePath = GetLatestLogFile("bpbkar", out IsLogAvailable);
                if (!IsLogAvailable)
                { // Test ID: BpbkarLogNotFound
                    AddTest(new RptTestSingleCol("BpbkarLogNotFound", SdRptTbl.StatusType.NoData, "BpbkarLogNotFound_LT"));
                }
                else 
                {
                    NetworkConnectionLogParser LogParser = new NetworkConnectionLogParser(strNBULogFilePath, "bpbkar");
                    //Test ID: SocketWriteException
                    BpbkarLC BpbkarLConditionObj = new BpbkarLC();
                    BpbkarLConditionObj.TestID = "SocketWriteException";
                    LogParser.AddTestCondition(BpbkarLConditionObj);
                    // Execute runs after the condition is added and before GetTests, whose entries
                    // become report tests. ResultCode is cast directly to SdRptTbl.StatusType, so
                    // the parser's codes must match that enum's values.
                    LogParser.Execute();
                    foreach (SdLogCondition SdLogConditionObj in LogParser.GetTests())
                    {
                        AddTest(new RptTestSingleCol(SdLogConditionObj.TestID, (SdRptTbl.StatusType)SdLogConditionObj.ResultCode, SdLogConditionObj.ResultText));
                    }
                }

                IsLogAvailable = false;
                strNBULogFilePath = string.Empty;
                strNBULogFilePath = GetLatestLogFile("bpbrm", out IsLogAvailable);
                if (!IsLogAvailable)
                { // Test ID: BpbrmLogNotFound
                    AddTest(new RptTestSingleCol("BpbrmLogNotFound", SdRptTbl.StatusType.NoData, "BpbrmLogNotFound"));
                }
                else 
                {
                    NetworkConnectionLogParser LogParser = new NetworkConnectionLogParser(strNBULogFilePath, "bpbrm");
                    //Test ID: SocketDisconnect
                    BpbrmLC BpbrmLConditionObj = new BpbrmLC();
                    BpbrmLConditionObj.TestID = "SocketDisconnect";
                    // TestforErrorCode41 builds the same condition class against the same bpbrm
                    // log, using 41 and the TestID ConnectionTimeOut.
                    BpbrmLConditionObj.ErrorCode = 24;
                    LogParser.AddTestCondition(BpbrmLConditionObj);
                    LogParser.Execute();
                    foreach (SdLogCondition SdLogConditionObj in LogParser.GetTests())
                    {
                        AddTest(new RptTestSingleCol(SdLogConditionObj.TestID, (SdRptTbl.StatusType)SdLogConditionObj.ResultCode, SdLogConditionObj.ResultText));
                    }
                }
            }
            catch (Exception ex)
            {
                string tmp = ex.Message;
            }
        }

        /// <summary>
        /// Runs the BackupJobFailed condition over the newest bptm log, or adds a NoData test when
        /// no log is found.
        /// </summary>
        private void TestforErrorCode25()
        {
            bool IsLogAvailable = false;
            string strNBULogFilePath = string.Empty;
            try
            {
                strNBULogFilePath = GetLatestLogFile("bptm", out IsLogAvailable);
                if (!IsLogAvailable)
                { // Test ID: BptmLogNotFound
                    AddTest(new RptTestSingleCol("BptmLogNotFound", SdRptTbl.StatusType.NoData, "BptmLogNotFound"));
                }
                else
                {
                    NetworkConnectionLogParser LogParser = new NetworkConnectionLogParser(strNBULogFilePath, "bptm");
                    //Test ID: BackupJobFailed
                    BptmLC BptmLConditionObj = new BptmLC();
                    BptmLConditionObj.TestID = "BackupJobFailed";
                    LogParser.AddTestCondition(BptmLConditionObj);
                    LogParser.Execute();
                    foreach (SdLogCondition SdLogConditionObj in LogParser.GetTests())
                    {
                        AddTest(new RptTestSingleCol(SdLogConditionObj.TestID, (SdRptTbl.StatusType)SdLogConditionObj.ResultCode, SdLogConditionObj.ResultText));
                    }
                }
            }
            catch (Exception ex)
            {
                string tmp = ex.Message;
            }
        }

        /// <summary>
        /// When no bpbrm log is found, nothing is added here; that case is reported only by the
        /// BpbrmLogNotFound test in TestforErrorCode24.
        /// </summary>
        private void TestforErrorCode41()
        {
            bool IsLogAvailable = false;
            string strNBULogFilePath = String.Empty;
            try
            {
                IsLogAvailable = false;
                strNBULogFilePath = string.Empty;
                strNBULogFilePath = GetLatestLogFile("bpbrm", out IsLogAvailable);
                if (IsLogAvailable)
                {
                    NetworkConnectionLogParser LogParser = new NetworkConnectionLogParser(strNBULogFilePath, "bpbrm");
                    //Test ID: ConnectionTimeOut
                    BpbrmLC BpbrmLConditionObj = new BpbrmLC();
                    BpbrmLConditionObj.TestID = "ConnectionTimeOut";
                    BpbrmLConditionObj.ErrorCode = 41;
                    LogParser.AddTestCondition(BpbrmLConditionObj);
                    LogParser.Execute();
                    foreach (SdLogCondition SdLogConditionObj in LogParser.GetTests())
                    {
                        AddTest(new RptTestSingleCol(SdLogConditionObj.TestID, (SdRptTbl.StatusType)SdLogConditionObj.ResultCode, SdLogConditionObj.ResultText));
                    }
                }
            }
            catch (Exception ex)
            {
                string tmp = ex.Message;
            }
        }
        private void TestforErrorCode58()
        {

        }

        /// <summary>
        /// Builds the folder path from the debug-logs location resolved by FsRegMap plus
        /// folderName. Returns the full path of the file with the newest LastWriteTime and sets the
        /// flag true. Example: a.log written at 10:00 and b.log at 11:00 return b.log's path. An
        /// empty folder, or an exception such as GetFiles on a missing folder, returns an empty
        /// string with the flag false.
        /// </summary>
        private string GetLatestLogFile(string folderName, out bool xoIsLogAvailable)
        {
            bool IsLogAvailable = false;
            string strBpbkarLogFilePath = string.Empty;
            try
            {
                string strLogFolderPath = FsRegMap.GetPath(Db, NBUVar.DebuLogsPath) + "\\" + folderName;
                DirectoryInfo Dir = new DirectoryInfo(strLogFolderPath);
                if (Dir != null || Dir.Exists)
                {
                    System.IO.FileInfo[] Files = Dir.GetFiles();
                    DateTime LatestDateTime = DateTime.MinValue;
                    foreach (System.IO.FileInfo File in Files)
                    {
                        // The strict > keeps the first file enumerated when two files share the
                        // latest write time.
                        if (File.LastWriteTime > LatestDateTime)
                        {
                            LatestDateTime = File.LastWriteTime;
                            strBpbkarLogFilePath = File.FullName;
                        }
                    }
                    if (LatestDateTime == DateTime.MinValue || String.IsNullOrEmpty(strBpbkarLogFilePath))
                    {
                        IsLogAvailable = false;
                    }
                    else
                    {
                        IsLogAvailable = true;
                    }
                }
            }
            catch (Exception ex)
            {
                string tmp = ex.Message;
            }
            // The out flag is assigned after the try, so it is set on every path, including after
            // an exception.
            xoIsLogAvailable = IsLogAvailable;
            return strBpbkarLogFilePath;
        }
    }
}
