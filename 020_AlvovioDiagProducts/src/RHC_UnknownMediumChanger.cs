/*
 * Flags medium changer devices whose recorded description contains "unknown", reading them from
 * the scan database's hardware tables. Run calls GenerateReport, which gets the devices from
 * GetMediumChangers and has TestDrivers build one status row for each device. Any flagged device
 * makes the whole report Warn. No devices, or an exception while building the table, gives NoInfo.
 * Run maps that status to a summary key, records one test, and returns BadResult only for NoInfo.
 */
using System.Collections.Generic;

using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Grid;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// This report will check all Medium Changer devices to determine if the 
    /// driver was installed incorrectly.
    /// </summary>
    public class RHC_UnknownMediumChanger : GenericReporter
    {


        #region Private Variables
        //Report.xml references
        private string RptGuid = "RHC_UnknownMediumChanger";
        private string RptOK = "RHC_UnknownMediumChanger_OK_LT";
        private string RptError = "RHC_UnknownMediumChanger_Error_LT";
        private string RptWarn = "RHC_UnknownMediumChanger_Warn_LT";
        private string RptInfo = "RHC_UnknownMediumChanger_Info_LT";
        /// <summary>
        /// Unlike the other keys, this one is resolved through LtString.Format when the instance is
        /// built, with a fixed help name as its argument. It serves both as the NoInfo title and as
        /// the row text when no medium changer is found.
        /// </summary>
        private string RptNoInfo = LtString.Format("RHC_UnknownMediumChanger_No_Info_LT", "Alvovio Help");
        private string RptInternalError = "RHC_UnknownMediumChanger_InternalError_LT";
        /// <summary>
        /// TestDrivers formats these keys with each device's description: FMT_ERR for a flagged
        /// device, FMT_OK otherwise.
        /// </summary>
        private string RptFmtErr = "RHC_UnknownMediumChanger_FMT_ERR_LT";
        private string RptFmtOK = "RHC_UnknownMediumChanger_FMT_OK_LT";
        #endregion

        public RHC_UnknownMediumChanger()
        {
            // Maps each report status to its title key. Complete reuses the OK key, and NoInfo
            // uses the preformatted RptNoInfo text.
            RptTitleList.AddRange(new RptTitle[] {
                new RptTitle(SdRptTbl.StatusType.Ok, RptOK),
                new RptTitle(SdRptTbl.StatusType.Warn, RptWarn),
                new RptTitle(SdRptTbl.StatusType.Error, RptError),
                new RptTitle(SdRptTbl.StatusType.Info, RptInfo),
                new RptTitle(SdRptTbl.StatusType.NoInfo, RptNoInfo),
                new RptTitle(SdRptTbl.StatusType.Complete, RptOK)
            });
        }

        #region GenericReporter Overrides
        public override CategoryType Category
        {
            get { return CategoryType.Error; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string Overview
        {
            get { return "RHC_UnknownMediumChanger_OV_LT"; }
        }

        protected override string ReportName
        {
            get { return "RHC_UnknownMediumChanger"; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName cmdRef = new ObjectName(this, ShortName);
                // A new list is built on every read, holding one knowledge-base entry that refers
                // back to this report by its ShortName.
                return new List<RptKb>() { new RptKb("RHC_UnknownMediumChanger_KBTitle_LT", cmdRef, 0, "RHC_UnknownMediumChanger_KBPurpose_LT", "TECH24414") }; ;
            }
        }

        /// <summary>
        /// This report depends on Win_Hardware. No supporting cmd is needed.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType Status = SdRptTbl.StatusType.Ok;
            TestsMultipleCol testResult = new TestsMultipleCol(true);
            string summary = string.Empty;
            try
            {
                // GenerateReport catches failures from the device lookup and testing itself and
                // turns them into a NoInfo row, so here Status is normally Ok, Warn or NoInfo.
                testResult = GenerateReport(out Status);

                // Only these three statuses get a summary key; for any other status the summary
                // stays empty.
                if (Status == SdRptTbl.StatusType.Warn)
                    summary = RptWarn;
                if (Status == SdRptTbl.StatusType.Ok)
                    summary = RptOK;
                if (Status == SdRptTbl.StatusType.NoInfo)
                    summary = RptNoInfo;

            }
            catch (System.Exception e)
            {
                testResult.Rows.Clear();
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.ToString()));

                Status = SdRptTbl.StatusType.NoInfo;
                Row errRow = new Row();
                errRow.Cells.Add(new StatusCell(Status));
                errRow.Cells.Add(new TextCell(RptInternalError));
                testResult.Rows.Add(errRow);
            }

            AddTest(new TestResult(RptGuid, Status, summary, testResult));

            // Warn still counts as a successful command. Only NoInfo, meaning no devices or an
            // internal error, makes the command report BadResult.
            if (Status != SdRptTbl.StatusType.NoInfo)
                return SdCmdTbl.Status.Success;
            else
                return SdCmdTbl.Status.BadResult;
        }
        #endregion

        /// <summary>
        /// Builds the result table from the medium changer devices and returns the overall status.
        /// </summary>
        internal TestsMultipleCol GenerateReport(out SdRptTbl.StatusType Status)
        {
            TestsMultipleCol testResult = new TestsMultipleCol();

            //Format the table removing the headers.
            testResult.ShowHeaders = false;
            testResult.ShowGridLines = false;
            testResult.Headers = new List<Header>(new Header[] { new Header("RBP_RAMSizeForDeDup_Status_Header_LT"), new Header("RBP_RAMSizeForDeDup_Result_Header_LT") });

            SdRptTbl.StatusType status = SdRptTbl.StatusType.Ok;

            try
            {
                // GetMediumChangers returns an empty list both when nothing matches and when its
                // own lookup throws, so both cases end up in the NoInfo branch below.
                List<Win_Hardware> DriveList = GetMediumChangers();
                if (DriveList.Count > 0)
                {
                    bool FoundOne = false;
                    testResult.Rows.AddRange(TestDrivers(DriveList, out FoundOne));
                    DriveList.Clear();

                    if (FoundOne)
                        status = SdRptTbl.StatusType.Warn;
                }
                else
                {
                    status = SdRptTbl.StatusType.NoInfo;
                    //if there are no medium changers, put a message in the table
                    Row row = new Row();
                    row.Cells.Add(new StatusCell(status));
                    row.Cells.Add(new TextCell(RptNoInfo));
                    testResult.Rows.Add(row);
                }
            }
            catch (System.Exception e)
            {
                // For example, a device with a null Description makes TestDrivers throw on
                // ToLower, and the table is reduced to this single internal-error row with NoInfo.
                testResult.Rows.Clear();
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.ToString()));

                status = SdRptTbl.StatusType.NoInfo;
                Row row = new Row();
                row.Cells.Add(new StatusCell(status));
                row.Cells.Add(new TextCell(RptInternalError));
                testResult.Rows.Add(row);
            }

            Status = status;

            return testResult;
        }

        /// <summary>
        /// This is a two-step query. It finds the hardware class that Win_HWClass.Lookup returns
        /// for the medium changer name pattern, then lists the hardware rows whose ClassGUID
        /// matches that class's GUID.
        /// </summary>
        public List<Win_Hardware> GetMediumChangers()
        {
            List<Win_Hardware> DriveList = new List<Win_Hardware>();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    SqlWhere hwWhere = new SqlWhere();
                    SqlWhere hwClassWhere = new SqlWhere();

                    hwClassWhere.And(Win_HWClassTbl.HW_Class_Name, SqlWhere.Operator.Like, "%medium changer%".ToLower());

                    // The GUID is passed as a LIKE pattern with no % wildcards, so it acts as a
                    // match on the whole GUID text.
                    hwWhere.And(Win_HardwareTbl.HW_ClassGUID, SqlWhere.Operator.Like, Win_HWClass.Lookup(db, hwClassWhere).ClassGUID);

                    DriveList = new List<Win_Hardware>(Win_Hardware.LookupList(db, hwWhere));
                }
                catch
                {
                    // A failure in either lookup yields an empty list, which GenerateReport then
                    // reports as NoInfo rather than as an internal error.
                    DriveList = new List<Win_Hardware>();
                }
            }
            return DriveList;
        }

        /// <summary>
        /// Produces one two-cell row (status, then text) per device, in input order. An empty list
        /// gives no rows and sets FoundOne to false.
        /// </summary>
        internal List<Row> TestDrivers(List<Win_Hardware> DriveList, out bool FoundOne)
        {
            List<Row> rows = new List<Row>();
            // Tracks across the loop whether any device was flagged. The out parameter is set
            // once, after every device has its row.
            bool unknownFound = false;
            //Go through each entry and check to see if the table entry has a "Unknown" phrase in the hardware descriptor.
            foreach (Win_Hardware currentHardware in DriveList)
            {
                SdRptTbl.StatusType status = SdRptTbl.StatusType.Ok;
                string description = RptFmtOK;
                // A device is flagged when its description contains "unknown" in any case;
                // a device whose description lacks it counts as OK.
                if (currentHardware.Description.ToLower().Contains("unknown".ToLower()))
                {
                    status = SdRptTbl.StatusType.Warn;
                    description = RptFmtErr;
                    unknownFound = true;
                }

                Row errRow = new Row();
                errRow.Cells.Add(new StatusCell(status));
                // The chosen key is formatted with the raw description. For example, "Unknown
                // Medium Changer" lowercases to contain "unknown", so it gives a Warn row built
                // from the FMT_ERR key with that text.
                errRow.Cells.Add(new TextCell(LtString.Format(description, currentHardware.Description)));
                rows.Add(errRow);
            }

            FoundOne = unknownFound;
            return rows;
        }

       
    }
}
