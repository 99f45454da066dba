/*
 * Compares the scan thread counts set in the registry with a value derived from the CPU core
 * count. On Exchange 2007 it also checks that the EWS concurrency limit from a collected
 * throttling policy is not below those counts. Run calls TestScanThreads, which computes the
 * suggestion once, adds a formula table, then runs ScanThreadTest for the PELVEZO key and, on
 * versions below Exchange 2010, for the VSAPI key. Each check appends its own TestResult through
 * AddTest and returns true only on Pass, and TestScanThreads folds these results into one status.
 * Registry, CPU and policy data are all looked up through Db.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using Alvovio.Help;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;
using StatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;
namespace Alvovio.Diag.Products
{
    /// <summary>
    /// defines composite report to find best scan threads count calculations results
    /// </summary>
    public class RptBestForScanning : GenericReporter
    {
        /// <summary>
        /// Stores Problem Section string
        /// </summary>
        String _Problem = String.Empty;

        /// <summary>
        /// report guid
        /// </summary>
        String RptGuid = "RptBestForScanning";

        /// <summary>
        /// Localizable resource keys. The OK, Warn, Info and Error keys become the per-status
        /// titles in the constructor, and RptInternalError is reported whenever a check cannot
        /// obtain its data.
        /// </summary>
        String RptOK = "RptBestForScanning_OK_LT";
        String RptWarn = "RptBestForScanning_Warn_LT";
        String RptInfo = "RptBestForScanning_Info_LT";
        String RptError = "RptBestForScanning_Error_LT";
        String RptNoInfo = "RptBestForScanning_No_Info_LT";
        String RptInternalError = "RptBestForScanning_InternalError_LT";
        /// <summary>
        /// Product labels passed as the format argument to the result string built in
        /// ScanThreadTest.
        /// </summary>
        String VSAPI_Scanning = "VSAPI_Scanning_LT";
        String PELVEZO_Scanning = "PELVEZO_Scanning_LT";
        /// <summary>
        /// Result keys for CheckThrottlingPolicy. The pass key is the default, and the error key
        /// replaces it when the EWS limit is below a thread count.
        /// </summary>
        string ConCurrentErrorFMT = "PELVEZO_ConCurrent_Error_FMT_LT";
        string ConCurrentPassFMT = "PELVEZO_ConCurrent_Pass_FMT_LT";
        /// <summary>
        /// Contains Cpu related Information
        /// </summary>
        internal struct CPUDataType
        {
            /// <summary>
            /// Core count from the collected data. A value of 0 means the count could not be
            /// obtained, and TestScanThreads then reports an internal error instead of running the
            /// checks.
            /// </summary>
            public int Cores;
            /// <summary>
            /// Recommended thread count, set by CalculateScanThreads to 2 * Cores + 1; for example,
            /// 4 cores give 9.
            /// </summary>
            public int SuggestedScanThreads;

            /// <summary>
            /// constructor to initiate important varibles
            /// </summary>
            public CPUDataType(int nCpuCores, int nScanThreads)
            {
                this.Cores = nCpuCores;
                this.SuggestedScanThreads = nScanThreads;
            }
        }
		
        /// <summary>
        /// Overridden methods from base class to add report names
        /// </summary>
        protected override string ReportName
        {
            get { return "RptBestForScanningThreads"; }
        }

        // Short name of the report
        public override string ShortName
        {
            get { return PELVEZO.ProductShortName; }
        }

        // Report Category
        public override CategoryType Category
        {
            get { return CategoryType.Performance; }
        }

        // Report Overview section
        public override string Overview
        {
            get { return "RptBestForScanningOverview_LT"; }
        }

        // Report Description section
        public override String Problem
        {
            get
            {
                return _Problem;
            }
        }

        // Report Title in Report Section
        public override String TitleForReporting
        {
            get
            {
                return "Check for the recommended VSAPI threads and processes configuration";
            }
        }

        // RptKb Information
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName pn = new ObjectName(this, this.ShortName);
                return new List<RptKb> { new RptKb(  "PELVEZOKbCalcScans_LT", pn, 0,
                                                        "PELVEZOScanThreadsPKbPurpose_LT", 
                                                        "http://support.example/business/support/index?page=content&id=TECH84394"),
                                               NewKb("PELVEZOKb1_LT", 1, "", "TECH172095")
                                       };
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RptBestForScanning()
        {
            // Maps each report status to its title key. Fail uses the Error key, and All reuses
            // the OK key.
            RptTitleList.AddRange(new RptTitle[] 
                              {
                                 new RptTitle(StatusType.Pass, RptOK), 
                                 new RptTitle(StatusType.Warning, RptWarn),
                                 new RptTitle(StatusType.Fail, RptError),
                                 new RptTitle(StatusType.Info, RptInfo),
                                 new RptTitle(StatusType.All, RptOK)
                              });
        }

          /// <summary>
        /// Overrride Function from base class -  ReporterBase Class
        /// </summary>
        /// <returns>Returns Report execution status</returns>
        public override Status Run()
        {
            StatusType rptStatus = StatusType.Pass;

            try
            {
                rptStatus = TestScanThreads();
            }
            catch (Exception ex)
            {
                // Exceptions escaping TestScanThreads are logged and recorded as an internal-error
                // test instead of propagating.
                ex.ReportTo(ReportException.To.Exception);
                this.AddTest(new RptTestSingleCol(RptGuid, StatusType.TestFail, RptInternalError));
            }

            // Only TestFail, meaning the report itself could not run, maps to Status.Fail. Warning
            // and Fail results from the checks still return Pass.
            return ((rptStatus == StatusType.TestFail) ? SdCmdTbl.Status.Fail : SdCmdTbl.Status.Pass) ;
        }

        /// <summary>
        /// Runs the scan thread checks and the throttling policy check
        /// </summary>
        /// <returns>Returns Report execution status</returns>
        internal StatusType TestScanThreads()
        {
            // The status leaves Pass at most once, because each later check tests for Pass before
            // changing it. For example, a Warning from a thread check is not raised to Fail by the
            // throttling check.
            StatusType rptStatus = StatusType.Pass;
            try
            {
                bool passStatus = false;
                // The suggestion is computed once, so both ScanThreadTest calls compare against
                // the same value.
                CPUDataType cpuInfo = CalculateScanThreads();

                // A core count that is not positive gives 0 for both fields (see
                // CalculateScanThreads). In that case no check runs and only an internal-error
                // test is added.
                if (cpuInfo.Cores > 0 && cpuInfo.SuggestedScanThreads > 0)
                {
                    // The formula table is added before any check result.
                    AddScanFormulaInformation(cpuInfo);
                    // The version read from the collected data decides which of the following
                    // checks apply.
                    var exgtype = MsftExchange.GetExchangeType(Db);
					
                    // Run PELVEZO specific check
                    passStatus = ScanThreadTest(cpuInfo, false);
                    if (!passStatus && rptStatus == StatusType.Pass) 
                        rptStatus = StatusType.Warning;

                    //Run if Exchange is less than 2010
                    if (exgtype < MsftExchange.ExchangeVersionType.Exchange2010)
                    {
                        // Run VSAPI specific check
                        passStatus = ScanThreadTest(cpuInfo, true);
                        if (!passStatus && rptStatus == StatusType.Pass) 
                            rptStatus = StatusType.Warning;
                    }
                    else
                    {
                        // Records that the VSAPI check was skipped and names the detected version,
                        // so the report shows why that result is absent.
                        this.AddTest(
                            new TestResult(RptGuid, StatusType.Info,
                                LtString.Format("RptBestForScanning_VSAPIDoesNotApply_FMT_LT",
                                              exgtype.ToString())));
                    }

                    // The throttling check runs only for Exchange 2007. A failure there raises
                    // Fail rather than Warning.
                    if (exgtype == MsftExchange.ExchangeVersionType.Exchange2007)
                    {
                        // Check Throttling Policy
                        passStatus = CheckThrottlingPolicy();
                        if (!passStatus && rptStatus == StatusType.Pass)
                            rptStatus = StatusType.Fail;
                    }
                    else
                    {
                        this.AddTest(
                            new TestResult(RptGuid, StatusType.Info,
                                LtString.Format("RptBestForScanning_ConcurrentScansDoesNotApply_FMT_LT",
                                              exgtype.ToString())));
                    }
                }
                else
                {
                    this.AddTest(new TestResult(RptGuid, rptStatus, RptInternalError));
                }
            }
            catch (Exception ex)
            {
                // Any exception marks the whole run as TestFail, which Run turns into a failed
                // command.
                ex.ReportTo(ReportException.To.Internal);
                rptStatus = StatusType.TestFail;
                this.AddTest(new TestResult(RptGuid, rptStatus, RptInternalError));
            }

            return rptStatus;
        }

        /// <summary>
        /// Compares one product's configured thread count with the suggestion and adds a two-row
        /// table (suggested, current). With TestForVSAPI set it reads the MSExchangeIS VirusScan
        /// value in the 32-bit view; otherwise it reads the PELVEZO value in the 64-bit view with
        /// the version placeholder expanded. Returns true only when the two counts are equal.
        /// </summary>
        private bool ScanThreadTest(CPUDataType cpuInfoData, bool TestForVSAPI)
        {
            bool ret = false;
            StatusType scanthreadstatus = StatusType.Pass;
            // Default format key, kept when the counts match and replaced by the Greater or Less
            // key below.
            string tstring = "RptBestForScanning_MainString_FMT_LT";

            int productcore = 0;
            string Rpttitle = string.Empty;

            if (TestForVSAPI)
            {
                Rpttitle = VSAPI_Scanning;
                productcore = GetScanThreadsFromRegistry(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\MSExchangeIS\VirusScan",
                    "ScanningThreads", ExpandBy.None, SystemView.Native32);
            }
            else
            {
                Rpttitle = PELVEZO_Scanning;
                productcore = GetScanThreadsFromRegistry(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\PELVEZO\%PELVEZO.InPathVersion%\Server\Components\NaveCtrl",
                    "ScannerCount", ExpandBy.InPathVersion, SystemView.Native64);
            }

            // A value of 0 or less means the registry value was absent or unreadable (-1) or set
            // to 0. Any of these makes the check TestFail.
            if (productcore > 0)
            {
                // A configured count above the suggestion gives a Warning with the Greater key;
                // for example, suggested 9 and configured 12.
                if (cpuInfoData.SuggestedScanThreads < productcore)
                {
                    scanthreadstatus = StatusType.Warning;
                    tstring = "RptBestForScanning_Greater_FMT_LT";
                }

                // A configured count below the suggestion, for example 4 against 9, gives the Less
                // key. Equal values keep Pass.
                if (cpuInfoData.SuggestedScanThreads > productcore)
                {
                    scanthreadstatus = StatusType.Warning;
                    tstring = "RptBestForScanning_Less_FMT_LT";
                }
            }
            else
            {
                scanthreadstatus = StatusType.TestFail;
            }

            // Headers are hidden. AddReportHeader supplies two columns to match the status cell
            // and the text cell of each row.
            TestsMultipleCol tmulticol = new TestsMultipleCol();
            tmulticol.ShowHeaders = false;
            tmulticol.ShowGridLines = false;
            tmulticol.Headers = this.AddReportHeader();

            tmulticol.Rows.Add(this.CreateTestRow
                (scanthreadstatus, 
                 LtString.Format("RptBestForScanning_SuggestedVal_FMT_LT", cpuInfoData.SuggestedScanThreads))
                 );
            tmulticol.Rows.Add(this.CreateTestRow
                (scanthreadstatus, 
                 LtString.Format("RptBestForScanning_Current_FMT_LT", productcore)));
				 
            // On TestFail the table is built but not attached; only the internal-error string is
            // reported.
            if (scanthreadstatus != StatusType.TestFail)
            {
                this.AddTest(new TestResult(RptGuid, scanthreadstatus,
                                            LtString.Format(tstring, Rpttitle), tmulticol));
            }
            else
            {
                this.AddTest(new TestResult(RptGuid, scanthreadstatus, RptInternalError));
            }

            // Only Pass counts as success, so a Warning also returns false to TestScanThreads.
            if (scanthreadstatus == StatusType.Pass)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Reads the EWS concurrency limit and both configured thread counts, and fails when the
        /// limit is strictly smaller than either count. For example, a limit of 10 with counts 12
        /// and 8 fails because 10 &lt; 12. All three values must be positive, otherwise the result
        /// is TestFail with the internal-error text. Adds one table listing the three raw values,
        /// including any -1 or -2 sentinels, and returns true only on Pass.
        /// </summary>
        private bool CheckThrottlingPolicy()
        {
            bool ret = false;
            StatusType throttlingstatus = StatusType.Pass;
            string resultstring = ConCurrentPassFMT;
            string rptstr = string.Empty;

            int exchangeEWSScanThreads = MSEMaxConcurrentConnections();
            int pelvezoScanThreads = GetScanThreadsFromRegistry(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\PELVEZO\%PELVEZO.InPathVersion%\Server\Components\NaveCtrl",
                    "ScannerCount", ExpandBy.InPathVersion, SystemView.Native64);

            int vsapiScanThreads = GetScanThreadsFromRegistry(
                        @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\MSExchangeIS\VirusScan",
                        "ScanningThreads", ExpandBy.None, SystemView.Native32);

            if (exchangeEWSScanThreads > 0 && pelvezoScanThreads > 0 && vsapiScanThreads > 0)
            {
                // Equal values pass; only a limit strictly below a count fails.
                if (exchangeEWSScanThreads < pelvezoScanThreads || exchangeEWSScanThreads < vsapiScanThreads)
                {
                    throttlingstatus = StatusType.Fail;
                    resultstring = ConCurrentErrorFMT;
                }

                rptstr = resultstring;
            }
            else
            {
                throttlingstatus = StatusType.TestFail;
                rptstr = RptInternalError;
            }

            TestsMultipleCol tmulticol = new TestsMultipleCol();
            tmulticol.ShowHeaders = false;
            tmulticol.ShowGridLines = false;
            tmulticol.Headers = this.AddReportHeader();

            // Each row has Info status, so the values are listed without a per-row verdict. The
            // overall verdict is carried by the TestResult.
            tmulticol.Rows.Add(this.CreateTestRow
                (StatusType.Info,
                 LtString.Format("PELVEZO_ConCurrent_Count_FMT_LT", exchangeEWSScanThreads)));
            tmulticol.Rows.Add(this.CreateTestRow
                (StatusType.Info,
                 LtString.Format("PELVEZO_Process_Count_FMT_LT", pelvezoScanThreads)));
            tmulticol.Rows.Add(this.CreateTestRow
               (StatusType.Info,
                LtString.Format("PELVEZO_VSAPIScanThread_Count_FMT_LT", vsapiScanThreads)));

            this.AddTest(new TestResult(RptGuid, throttlingstatus, rptstr, tmulticol));

            if(throttlingstatus == StatusType.Pass)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Add scan formula information - Table covering test multiple cols
        /// </summary>
        private void AddScanFormulaInformation(CPUDataType cpuDataInfo)
        {
            // Adds an Info result with two rows: the core count with the derived suggestion, and
            // the formula text.
            TestsMultipleCol tmulticol = new TestsMultipleCol();

            tmulticol.ShowHeaders = false;
            tmulticol.ShowGridLines = false;
            tmulticol.Headers = this.AddReportHeader();

            Row row = new Row();
            row = CreateTestRow(StatusType.Info, 
                LtString.Format("RptBestForScanning_Suggested_FMT_LT",
                                cpuDataInfo.Cores, cpuDataInfo.SuggestedScanThreads));
            tmulticol.Rows.Add(row);

            row = CreateTestRow(StatusType.Info,
                LtString.Format("RptBestForScanning_Formula_LT"));
            tmulticol.Rows.Add(row);

            this.AddTest(
                new TestResult(RptGuid, StatusType.Info, 
                               "RptBestForScanning_TestCalculations_LT",
                               tmulticol)); 
        }

        /// <summary>
        /// Builds a two-cell row, a status cell followed by the text, matching the two columns from
        /// AddReportHeader.
        /// </summary>
        private Row CreateTestRow(StatusType TestStatus, string TestString)
        {
            Row tRow = new Row()
            {
                Cells = 
                { 
                  new StatusCell(TestStatus),
                  new TextCell(TestString)
                }
            };

            return tRow;
        }

        /// <summary>
        /// gets reg value
        /// </summary>
        private int GetScanThreadsFromRegistry(string rKey, string rValue, ExpandBy expandBY, SystemView sysView)
        {
            // Returns the registry value as an int. Returns -1 when the value is absent or any
            // step throws, for example when a non-numeric value fails Convert.ToInt32. Callers
            // treat anything not above 0 as unavailable.
            int ret = 0;
            try
            {
                // Replaces placeholders such as %PELVEZO.InPathVersion% in the key path as
                // selected by expandBY. Callers pass ExpandBy.None for the path that has no
                // placeholder.
                string property = Expand.Value(this.Db, expandBY, rKey);

                // The lookup takes the registry view from the caller, because the two keys are
                // read under different 32/64-bit views.
                StRegValue regValue = StRegValue.LookupByPath(this.Db, property, rValue, sysView);

                ret = (regValue == null) ? -1 : Convert.ToInt32(regValue.Value);
            }
            catch(Exception ex)
            {
                ex.ReportTo(ReportException.To.Internal);
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// gets the EWS maximum concurrency from the collected throttling policy
        /// </summary>
        private int MSEMaxConcurrentConnections()
        {
            // Returns the EwsMaxConcurrency value from a stored text file. Returns -1 when no line
            // yields a value, and -2 when any step throws, such as a missing variable or a
            // non-numeric id or value.
            int ret = -1;

            try
            {
                // The product variable ThrottlingPolicy holds the id of a collected text file,
                // which is then fetched without formatting.
                long uID = long.Parse(SdProdVar.Get<string>(this.Db, "ThrottlingPolicy", PELVEZO.ProductShortName));
                String json = TextFileCollector.GetFile(this.Db, uID, FormatType.None);

                // Splits the text into lines and drops empty ones; each line is treated as a
                // key:value pair.
                var jsonItems = json.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                if (jsonItems != null && jsonItems.Length >= 1)
                {
                    foreach (var s in jsonItems)
                    {
                        // The first matching line wins, compared case-insensitively. For
                        // "EwsMaxConcurrency: 10", the split on ':' yields " 10", which int.Parse
                        // accepts despite the surrounding whitespace (including a trailing \r),
                        // giving 10.
                        if (s.StartsWith("EwsMaxConcurrency", StringComparison.CurrentCultureIgnoreCase))
                        {
                            var keyvalue = s.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (keyvalue != null && keyvalue.Length >= 2)
                            {
                                // A non-numeric value throws here, and the catch maps it to -2.
                                ret = int.Parse(keyvalue[1]);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Internal);
                ret = -2;
            }
            return ret;
        }

        /// <summary>
        /// function to evaluate total no of available threads for a given system
        /// </summary>
        private CPUDataType CalculateScanThreads()
        {
            // The default struct already has both fields at 0; the else branch below sets the same
            // result explicitly.
            CPUDataType ret = new CPUDataType();

            //To find no. of CPU Cores available on system        
            int ScanThreadsForCPU = CpuInfo.CountCores(this.Db);
            if (ScanThreadsForCPU > 0)
            {                
                // The suggestion is twice the core count plus one: 2 cores give 5, and 8 cores
                // give 17.
                ret = new CPUDataType(ScanThreadsForCPU, ((ScanThreadsForCPU * 2) + 1));
            }
            else
            {
                ret = new CPUDataType(0, 0);
            }

            return ret;
        }
	/// <summary>
        /// Adds column headers in the Test output.
        /// </summary>
        /// <returns>Newly created List of Header, are added to the column header file displayed in UI.</returns>
        internal List<Header> AddReportHeader()
        {
            // Two headers with the same key, one per row cell; the tables that use them hide their
            // headers.
            List<Header> retHead = new List<Header>() 
                          { new Header("Unseen_LT"), new Header("Unseen_LT")};
            return retHead;
        }
    }
}
