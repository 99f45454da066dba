/*
 * Checks whether each tape drive and medium changer that Windows reports has a matching row in the
 * product database, and flags with a warning any that does not. Run calls GenerateReport, which
 * gets devices from two other reporters. GetHWBackupDevices and ParseIDs pair each device with
 * SCSI numbers parsed from its physical name. Drives are then matched by device ID and changers by
 * SCSI address. Each device yields one status row, and the per-list flags and empty-list cases are
 * folded into one report status, which Run turns into a recommendation key and a command status.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Database;

using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Diag.Products
{
    public class RHC_MisMatchedDevices : GenericReporter  
    {
        /// <summary>
        /// Resource keys for the report. RptOK, RptWarn and RptNoInfo double as recommendation keys
        /// in Run, and the two FMT keys are per-device row formats that receive the device
        /// description.
        /// </summary>
        String RptGuid = "RHC_MisMatchedDevices";
        String RptOK = "RHC_MisMatchedDevices_OK_LT";
        String RptError = "RHC_MisMatchedDevices_Error_LT";
        String RptWarn = "RHC_MisMatchedDevices_Warn_LT";
        String RptInfo = "RHC_MisMatchedDevices_Info_LT";
        String RptNoInfo = "RHC_MisMatchedDevices_No_Info_LT";
        String RptInternalError = "RHC_MisMatchedDevices_InternalError_LT";

        String RptFmtErr = "RHC_MisMatchedDevices_FMT_ERR_LT";
        String RptFmtOK = "RHC_MisMatchedDevices_FMT_OK_LT";

        
        public RHC_MisMatchedDevices() : base()
        {
            // Registers one title key per report status, six in all, with the base class's title
            // list; several statuses share a key.
            RptTitleList.AddRange(new RptTitle[] {new RptTitle(SdRptTbl.StatusType.OK, RptOK), new RptTitle(SdRptTbl.StatusType.WARNING, RptWarn),
                                                                        new RptTitle(SdRptTbl.StatusType.ERROR, RptError),  new RptTitle(SdRptTbl.StatusType.INFORMATION, RptInfo),
                                                                        new RptTitle(SdRptTbl.StatusType.NOINFORMATION, RptInfo),
                                                                        new RptTitle(SdRptTbl.StatusType.NORESULT, RptOK)});        

 
        }



        public override CategoryType Category
        {
            get { return CategoryType.Installation; }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        public override string Overview
        {
            get { return "RHC_MisMatchedDevices_OV_LT"; }
        }

        protected override string ReportName
        {
            get { return "RHC_MisMatchedDevices"; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                // Builds a fresh one-entry list on every read, tagged with this reporter's
                // ShortName.
                ObjectName AI = new ObjectName(this, ShortName);
                List<RptKb> ListKb = new List<RptKb>();
                ListKb.Add(new RptKb("RHC_MisMatchedDevices_KBTitle_LT", AI, 0, "RHC_MisMatchedDevices_KBPurpose_LT", "TECH24414"));
                return ListKb;
            }
        }
        public override SdCmdTbl.Status Run()
        {

            // Status starts as OK and t as a prebuilt table, so the catch below has a table to
            // clear and fill even when GenerateReport never returned.
            SdRptTbl.StatusType Status = SdRptTbl.StatusType.OK;
            TestsMultipleCol t = new TestsMultipleCol(true);
            String recommendation = String.Empty;

            try
            {    
                t = GenerateReport(out Status);
               
                // GenerateReport yields only OK, WARNING or NOINFORMATION, and each of those maps
                // to its own recommendation key here.
                if (Status == SdRptTbl.StatusType.WARNING)
                    recommendation = RptWarn;
                if (Status == SdRptTbl.StatusType.OK)
                    recommendation = RptOK;
                if (Status == SdRptTbl.StatusType.NOINFORMATION)
                    recommendation = RptNoInfo;
            }
            catch (Exception e)
            {
                // An exception escaping GenerateReport replaces any rows with a single
                // internal-error row. Only the stack trace is logged, and recommendation stays
                // empty.
                t.Rows.Clear();
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.StackTrace));
                Status = SdRptTbl.StatusType.NOINFORMATION;
                Row R = new Row();
                R.Cells.Add(new StatusCell(Status));
                R.Cells.Add(new TextCell(RptInternalError));
                t.Rows.Add(R);
            }
            // Exactly one test result is added per run, whichever path was taken.
            AddTest(new TestResult(RptGuid, Status, recommendation, t));

            // NOINFORMATION, from empty device lists or a caught exception, is returned to the
            // caller as COMP_NOT_INSTALLED; every other status is returned as OK.
            if (Status != SdRptTbl.StatusType.NOINFORMATION)
                return SdCmdTbl.Status.OK;

            return SdCmdTbl.Status.COMP_NOT_INSTALLED; 
        }


        internal TestsMultipleCol GenerateReport(out SdRptTbl.StatusType Status)
        {
            // Headers are set but hidden; each row holds one status cell and one text cell.
            TestsMultipleCol t = new TestsMultipleCol();
            t.ShowHeaders = false;
            t.ShowGridLines = false;
            t.Headers = new List<Header>(new Header[] { new Header("RBP_RAMSizeForDeDup_Status_Header_LT"), new Header("RBP_RAMSizeForDeDup_Result_Header_LT")});
            SdRptTbl.StatusType rptStatus = SdRptTbl.StatusType.OK;

            try
            {
  
                // Both lists come from other reporters' device queries, and each entry is paired
                // with SCSI numbers parsed from its physical name.
                List<ParsedHWType> TapeDrives = GetHWBackupDevices((new RHC_SYVENORDrivers()).GetTapeDrives());
                List<ParsedHWType> Changers = GetHWBackupDevices((new RHC_UnknownMediumChanger()).GetMediumChangers());

                bool TapesFlag = false, ChangersFlag = false;

                // Tape rows come first. With no tape drives, the status becomes NOINFORMATION and
                // a no-info row stands in for the tape section.
                if (TapeDrives.Count > 0)
                {
                    t.Rows.AddRange(MatchTapeToBEDB(TapeDrives, out TapesFlag));
                    if (TapesFlag)
                        rptStatus = SdRptTbl.StatusType.WARNING;
                }
                else
                {
                    rptStatus = SdRptTbl.StatusType.NOINFORMATION; 
                    Row R = new Row();
                    R.Cells.Add(new StatusCell(rptStatus));
                    R.Cells.Add(new TextCell(RptNoInfo));
                    t.Rows.Add(R);
                }

                // The changer result overwrites the tape result, except that a tape warning is kept
                // when the changer list is empty; an empty tape list followed by a changer warning ends as WARNING.
                if (Changers.Count > 0)
                {
                    t.Rows.AddRange(MatchChangerToBEDB(Changers, out ChangersFlag));
                    if (ChangersFlag)
                        rptStatus = SdRptTbl.StatusType.WARNING;
                }
                else
                {
                    if (rptStatus != SdRptTbl.StatusType.WARNING)
                        rptStatus = SdRptTbl.StatusType.NOINFORMATION;
                    Row R = new Row();
                    // This placeholder row always shows NOINFORMATION, even when the overall
                    // status stays WARNING because of the tapes.
                    R.Cells.Add(new StatusCell(SdRptTbl.StatusType.NOINFORMATION));
                    R.Cells.Add(new TextCell(RptNoInfo));
                    t.Rows.Add(R);
                }

                TapeDrives.Clear();
                Changers.Clear();
            }
            catch (Exception e)
            {
                // Any failure while querying or matching discards the partial rows, logs the full
                // exception text and leaves one internal-error row with NOINFORMATION.
                t.Rows.Clear();
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.ToString()));
                rptStatus = SdRptTbl.StatusType.NOINFORMATION;
                Row R = new Row();
                R.Cells.Add(new StatusCell(rptStatus));
                R.Cells.Add(new TextCell(RptInternalError));
                t.Rows.Add(R);
            }
            Status = rptStatus;
            return t;
        }

        /// <summary>
        /// Returns one row per drive, in input order. MisMatchFound is true when at least one drive
        /// had no database match, and false for an empty list.
        /// </summary>
        internal  List<Row> MatchTapeToBEDB(List<ParsedHWType> DriveList, out Boolean MisMatchFound)
        {
            List<Row> Rows = new List<Row>();

            Boolean foundMisMatchedDrive = false;

            foreach (ParsedHWType HWDrive in DriveList)
            {
                SdRptTbl.StatusType resStatus = SdRptTbl.StatusType.OK;
                string Detail = RptFmtOK;

                SqlWhere W = new SqlWhere();
                // The Windows device ID is lowercased, its backslashes become '#', and % wildcards
                // turn it into a substring match on the stored OS device name; for example, ID
                // 'ABC\DEF' gives the pattern '%abc#def%'.
                W.And(BEDB_TapeTbl.BEDB_Tape_OSDevSecName_LTH, SqlWhere.Operator.Like, String.Format("%{0}%", HWDrive.WinHardware.DeviceID.ToLower().Replace('\\', '#')));
                List<BEDB_Tape> Drives = new List<BEDB_Tape>(BEDB_Tape.LookupList(Db, W));

                // A drive counts as matched if at least one row is found; several matching rows
                // are not told apart.
                if (Drives.Count < 1)
                {
                    foundMisMatchedDrive = true;
                    resStatus = SdRptTbl.StatusType.WARNING;
                    Detail = RptFmtErr;
                }

                Row R = new Row();
                R.Cells.Add(new StatusCell(resStatus));
                // The row text is the OK or error format key, filled with the drive's Windows
                // description.
                R.Cells.Add(new TextCell(LtString.Format(Detail, HWDrive.WinHardware.Description)));

                Rows.Add(R);
            }

            MisMatchFound = foundMisMatchedDrive;
            return Rows;
        }

        /// <summary>
        /// Same shape as MatchTapeToBEDB, but changers are matched by SCSI address instead of by
        /// device ID.
        /// </summary>
        internal  List<Row> MatchChangerToBEDB(List<ParsedHWType> ChangerList, out Boolean MisMatchFound)
        {
            List<Row> Rows = new List<Row>();

            Boolean foundMisMatchedChanger = false;

            foreach (ParsedHWType HWChanger in ChangerList)
            {
                SdRptTbl.StatusType resStatus = SdRptTbl.StatusType.OK;
                string Detail = RptFmtOK;

                // Builds a port:bus:target:lun substring pattern from the parsed numbers; port 2,
                // bus 0, target 4 and LUN 1 give '%2:0:4:1%'. Fields that ParseIDs could not fill
                // remain -1 and appear in the pattern as '-1'.
                string WinSCSIAddr = String.Format("%{0}:{1}:{2}:{3}%", HWChanger.SCSIData.PortNumber.ToString(), HWChanger.SCSIData.BusNumber.ToString(),
                                                        HWChanger.SCSIData.TargetId.ToString(), HWChanger.SCSIData.LUNNumber.ToString());

                SqlWhere W = new SqlWhere();
                W.And(BEDB_ChangerTbl.BEDB_Changer_SCSIAddr_LTH, SqlWhere.Operator.Like, WinSCSIAddr);
                List<BEDB_Changer> Changers = new List<BEDB_Changer>(BEDB_Changer.LookupList(Db, W));

                if (Changers.Count < 1)
                {
                    foundMisMatchedChanger = true;

                    resStatus = SdRptTbl.StatusType.WARNING;
                    Detail = RptFmtErr;
                }

                Row R = new Row();
                R.Cells.Add(new StatusCell(resStatus));
                R.Cells.Add(new TextCell(LtString.Format(Detail, HWChanger.WinHardware.Description)));

                Rows.Add(R);
            }


            MisMatchFound = foundMisMatchedChanger;
            return Rows;
        }


        /// <summary>
        /// Pairs a Windows hardware record with the SCSI numbers parsed from its physical name.
        /// </summary>
        internal struct ParsedHWType
        {
            internal Win_Hardware  WinHardware;
            internal SCSIInfo SCSIData;


            internal ParsedHWType (Win_Hardware _WinHardware, SCSIInfo _SCSIData)
            {
                WinHardware = _WinHardware;
                SCSIData = _SCSIData;
            }
       }

        internal struct SCSIInfo
        {
            internal int PortNumber, BusNumber, TargetId, LUNNumber;
            
            /// <summary>
            /// The argument is never read. This constructor sets every field to -1 to mark it as
            /// not parsed, whereas new SCSIInfo() with no arguments would leave zeros.
            /// </summary>
            internal SCSIInfo(bool SetBelowZero)
            {
                PortNumber = BusNumber = TargetId = LUNNumber = -1;
            }
        }



        internal List<ParsedHWType> GetHWBackupDevices(List<Win_Hardware> Devices)
        {
            List<ParsedHWType> foundDevices = new List<ParsedHWType>();

            foreach(Win_Hardware currentDrv in Devices)
            {
                // A null physical name becomes empty so that ParseIDs can call ToLower on it; one
                // entry is added per device, in order.
                String pName = String.IsNullOrEmpty(currentDrv.PhysicalName) ? String.Empty : currentDrv.PhysicalName;

                foundDevices.Add(new ParsedHWType(currentDrv, ParseIDs(pName)));
            }

            return foundDevices;
        }



        internal SCSIInfo  ParseIDs(string PhysicalName)
        {
            SCSIInfo sIds = new SCSIInfo(true);
            /*New condition added for conditional check, if current physical device is having any SCSI addresses attached to it,
             * use the same approach for fetching the SCSI addreses from physical device*/
            if (PhysicalName.ToLower().Contains("LUN".ToLower()) || PhysicalName.ToLower().Contains("target".ToLower()) || PhysicalName.ToLower().Contains("port".ToLower()))
            {
                try
                {
                    if (!String.IsNullOrEmpty(PhysicalName))
                    {
                        // Each step cuts the name at a keyword. The text from 'lun' onward gives
                        // the LUN; the text before 'lun', cut from 'target', gives the target; and
                        // so on back through 'path' and 'port'. 'Port 2 Path 0 Target 4 Lun 1'
                        // yields LUN 1, target 4, bus 0 and port 2. Matching is case-insensitive,
                        // but all four keywords must be present in that order.
                        sIds.LUNNumber = GetNumber(PhysicalName.Remove(0, PhysicalName.ToLower().IndexOf("LUN".ToLower())));
                        String tmpPN = PhysicalName.Remove(PhysicalName.ToLower().IndexOf("LUN".ToLower()));
                        sIds.TargetId = GetNumber(tmpPN.Remove(0, tmpPN.ToLower().IndexOf("Target".ToLower())));
                        tmpPN = PhysicalName.Remove(PhysicalName.ToLower().IndexOf("Target".ToLower()));
                        sIds.BusNumber = GetNumber(tmpPN.Remove(0, tmpPN.ToLower().IndexOf("Path".ToLower())));
                        tmpPN = PhysicalName.Remove(PhysicalName.ToLower().IndexOf("Path".ToLower()));
                        sIds.PortNumber = GetNumber(tmpPN.Remove(0, tmpPN.ToLower().IndexOf("Port".ToLower())));
                    }
                }
                catch (Exception e)
                {
                    // A missing keyword makes IndexOf return -1 and Remove throw, and a section
                    // without digits makes GetNumber throw. Either way the error is logged, and
                    // the fields not yet set stay -1.
                    Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Physical Name: " + PhysicalName + "\n" + e.ToString()));
                }
            }
            else
            {
                // Names with none of the keywords, including empty ones, are only logged at Info
                // level and leave all four numbers at -1.
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Physical Name: " + PhysicalName));
            }

            return sIds;
        }

        /// <summary>
        /// Concatenates every ASCII digit in the string and ignores all other characters, so
        /// 'Target 0 4' gives 4 and 'a1b2' gives 12.
        /// </summary>
        internal int GetNumber(String StrIn)
        {
            int number = -1;
            string tmp = String.Empty;

            foreach (char o in StrIn)
            {
                if (o >= 48 && o < 58)
                    tmp += o;

            }
            // An empty digit string makes Convert.ToInt32 throw a FormatException, and more digits
            // than an int can hold throw an OverflowException; ParseIDs catches both.
            number = Convert.ToInt32(tmp);

            return number;
        }
        
    }
}
