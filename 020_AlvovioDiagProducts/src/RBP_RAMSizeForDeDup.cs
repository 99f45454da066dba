/*
 * Checks the machine's memory against its fixed drives when PDDEFeatureInstalled reports the
 * feature as installed. If it is not installed, the report is marked Skipped and no test is added.
 * Otherwise Run reads the stored physical memory total and builds a two-column grid: one row per
 * fixed drive from CheckDrives, then one memory row from CheckRamSize. The grid is added as a
 * single test. Rpt_Status is reset to OK in Run and changed by the helpers only when they find a
 * non-OK state. Its final value picks the test text and whether Run returns PassedWarning (Alert
 * only) or Passed.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Grid;
using StatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;

using static Alvovio.Diag.Tables.SdCmdTbl.Status;
namespace Alvovio.Diag.Products
{
    public class RBP_RAMSizeForDeDup : Reporter
    {
        /// <summary>
        /// String keys used for the report's GUID, titles and row texts; the texts themselves are
        /// looked up by key elsewhere.
        /// </summary>
        string RptGuid = "RBP_RAMSizeForDeDup";
        string RptOK = "RBP_RAMSizeForDeDup_OK_LT";
        string RptTestOk = "RBP_RAMSizeForDeDup_TEST_OK_LT";
        string RptTestFail = "RBP_RAMSizeForDeDup_TEST_FAIL_LT";
        string RptError = "RBP_RAMSizeForDeDupFinal_FAIL_LT";
        string RptInternalError = "RBP_RAMSizeForDeDup_InternalError_LT";
        string RptInternalMemError = "RBP_RAMSizeForDeDup_IntMEMERR_LT";
        string RptTitle = "RBP_RAMSizeForDeDup_Title_LT";
        string RptDiskFail = "RBP_RAMSizeForDeDup_DiskFail_LT";
        string RptDiskPass = "RBP_RAMSizeForDeDup_DiskPass_LT";
        string RptMemPass = "RBP_RAMSizeForDeDup_MEMPass_LT";
        string RptMemFail = "RBP_RAMSizeForDeDup_MEMFail_LT";

        /// <summary>
        /// Status shared by Run, CheckDrives and CheckRamSize; each helper writes it only for a
        /// non-OK outcome, so Run must set it to OK before calling them.
        /// </summary>
        internal StatusType Rpt_Status;
        /// <summary>
        /// Provides source specification information.
        /// </summary>
        protected override bool AddNameToSource { get { return true; } }
        /// <summary>
        /// Provides source specification for each test.
        /// </summary>
        public override string ShortName
        {
            get { return "BE_MS"; }
        }

       /// <summary>
        /// Category for the report.
       /// </summary>
       public override Diag.Database.ProdScan.CategoryType Category 
        {
            get { return Diag.Database.ProdScan.CategoryType.Config; } 
        }

        /// <summary>
        /// An overview of the information returned in the report.
        /// </summary>
        public override string Overview 
        {
            get { return "RBP_RAMSizeForDeDup_OV_LT"; }
        }
        /// <summary>
        /// The information that results from the diagnostic report
        /// successfully indentifying a problem; report with 'Fail' status.
        /// </summary>
        public override string Problem 
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Returns the KB list when TechSpec is tied to the Report.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName ObjName = new ObjectName(this, ShortName);
                return new List<RptKb>(new RptKb[]{new RptKb("RBP_RAMSizeForDeDup_KBTitle_LT", ObjName,
                                0, "RBP_RAMSizeForDeDup_KBPurpose_LT", "TECH143494")});
            }
        }
        /// <summary>
        /// Collects information about Ram Size.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
           // Titles are registered before any early exit, so even a Skipped report has its title
           // list.
           SetReportTitles();
           Rpt_Status = StatusType.OK;
           // The remaining checks apply only when this returns true; otherwise the report is
           // Skipped and Rpt_Status stays OK, giving Passed.
           bool isDedupInstalled = new RHC_PDDE_Postgresql().PDDEFeatureInstalled(); 
           if (!isDedupInstalled)
           {
               Status = SdRptTbl.StatusType.Skipped;
               Rpt_Status= SdRptTbl.StatusType.OK;
           }
           else
           {
               TestsMultipleCol Tests = new TestsMultipleCol();
               Tests.Headers = AddReportHeader();
               Tests.ShowGridLines = false;
               Tests.ShowHeaders = false;

               // The memory record may be absent; that case produces a single Alert row instead of
               // drive and memory rows.
               Memory PhysMemory = DbVarClass<Memory>.Lookup(this.Db, App.Current.ExecutionDir);
               if (PhysMemory != null)
               {
                   // Drive rows come before the memory row. Because CheckRamSize runs last, a Fail
                   // it sets replaces any Alert that CheckDrives left in Rpt_Status.
                   Tests.Rows.AddRange(CheckDrives(PhysMemory.TotalPhys));
                   Tests.Rows.Add(CheckRamSize(PhysMemory.TotalPhys));
               }
               else
               {
                   // The grid holds no rows yet at this point; the error row becomes its only row.
                   Tests.Rows.Clear();
                   Row row = new Row();
                   row.Cells.AddRange(new Cell[] { new StatusCell(StatusType.Alert),
                                                   new TextCell(RptInternalMemError) });
                   Tests.Rows.Add(row);
                   Rpt_Status = StatusType.Alert;
               }
               // Only an OK status uses the TEST_OK text; Fail and Alert both use the TEST_FAIL
               // text.
               AddTest(new TestResult(RptGuid, Rpt_Status, 
                                        ((Rpt_Status == StatusType.OK) ? RptTestOk : RptTestFail), Tests));
           }
           // A Fail found by the checks still returns Passed; only an Alert, from missing memory
           // data or an exception in CheckDrives, returns PassedWarning.
           return (Rpt_Status == StatusType.Alert) ? PassedWarning : Passed;
        }

        /// <summary>
        /// Set Report Titles
        /// </summary>
        internal void SetReportTitles()
        {
            // Warning and Fail share the same final-failure title key, while NA maps to the plain
            // report title.
            RptTitleList.AddRange(new RptTitle[]{new RptTitle(StatusType.OK, RptOK),
                                                 new RptTitle(StatusType.Warning, RptError),
                                                 new RptTitle(StatusType.Fail, RptError),
                                                 new RptTitle(StatusType.NA, RptTitle)});
        }
        /// <summary>
        /// Results Headers.
        /// </summary>
        internal List<Header> AddReportHeader()
        {
            // Two headers match the two cells, status then text, that every row in this report
            // carries.
            return new List<Header>{ new Header("RBP_RAMSizeForDeDup_Status_Header_LT"),
                                   new Header("RBP_RAMSizeForDeDup_Result_Header_LT")};
        }
        /// <summary>
        /// Check Memory and Drives
        /// </summary>
        internal List<Row> CheckDrives(ulong mem)
        {
            List<Row> rows = new List<Row>();
            // stat is not reset per drive, so one failing drive keeps the returned status at Fail
            // for the whole list.
            StatusType stat = StatusType.OK;
            try
            {
                SqlWhere sw = new SqlWhere();
                // Only drives whose stored type text equals the Fixed drive type name are checked.
                sw.And(FsDriveTbl.TypeI, SqlWhere.Operator.Equal,System.IO.DriveType.Fixed.ToString());
                List<FsDrive> dbDrives = new List<FsDrive>(FsDrive.LookupList(this.Db, sw));
                foreach (FsDrive D in dbDrives)
                {
                    // The value compared is used space, total size minus free space, in bytes, not
                    // the drive's capacity.
                    ulong diskSize = Convert.ToUInt64(D.TotalSizeI) - Convert.ToUInt64(D.TotalFreeSpaceI);
                    Row row = new Row();
                    // Only drives with more than 5 TiB (5 × 1099511627776 bytes) used are checked
                    // against memory; smaller ones get a pass row straight away.
                    if (diskSize > 5497558138880)
                    {
                        // Integer division floors to whole TiB. For example, 6 TiB used gives 6 *
                        // 10 = 60 GiB as the threshold, converted to bytes before comparing with mem.
                        if (mem < Convert.ToUInt64(diskSize / 1099511627776) * 10 * 1073741824)
                        {
                            // For example, 5.5 TiB used floors to 5 TiB, so the drive fails when
                            // memory is below 50 GiB, and the row text shows 50.
                            stat = StatusType.Fail;
                            row.Cells.AddRange(new Cell[]{new StatusCell(SdRptTbl.StatusType.Fail),
                                                          new TextCell(LtString.Format(RptDiskFail, 
                                                            D.Name,diskSize,(Convert.ToUInt64(diskSize / 1099511627776) * 10)))});
                        }
                    }
                    else
                    {
                        row.Cells.AddRange(new Cell[]{new StatusCell(SdRptTbl.StatusType.OK),
                                                      new TextCell(LtString.Format(RptDiskPass, D.Name, diskSize))});
                    }
                    rows.Add(row);
                }
            }
            catch(Exception ex)
            {
                // Partial drive rows are dropped so the grid shows just the internal-error row,
                // and the full exception is logged.
                rows.Clear();
                Row row = new Row();
                row.Cells.Add(new StatusCell(StatusType.Alert));
                row.Cells.Add(new TextCell(RptInternalError));
                rows.Add(row);
                Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Error, ex.Message + "\n" + ex.ToString()));
                stat = StatusType.Alert;
            }
            // Rpt_Status is only written for Fail or Alert, so an OK drive scan never clears a
            // status set earlier.
            if (stat != StatusType.OK)
            {
                this.Rpt_Status = stat;
            }
            return rows;
        }

        /// <summary>
        /// CheckRamSize
        /// </summary>
        internal Row CheckRamSize(ulong mem)
        {
           Row row= new Row();
           // 8589934592 bytes is 8 × 1073741824, that is 8 GiB. The text shows memory in GiB
           // rounded to two places, for example 6442450944 bytes shows as 6.
           row.Cells.AddRange(new Cell[]{new StatusCell(((mem < 8589934592) ? StatusType.Fail : StatusType.OK)),
                                         new TextCell(LtString.Format(((mem < 8589934592) ? RptMemFail : RptMemPass), 
                                                            Math.Round(((double)mem / Math.Pow(1024, 3)),2)))});
           // Below 8 GiB the whole report fails; at or above it Rpt_Status is left as it was.
           if (mem < 8589934592)
           {
               this.Rpt_Status = StatusType.Fail;
           }
           return row;
        }
    }
}
