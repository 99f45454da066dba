/*
 * Looks for information event 58057 in the application log. When that event is present, it checks
 * the B2D device table for two conditions: devices with the allocate-maximum-size flag set, and
 * device paths that do not exist on disk. The constructor registers a title per status. Run builds
 * an event template and asks EventIDReportHelper whether matching events exist. If they do, each
 * of the two checks produces one row of a headerless grid, and either check can set the shared
 * b2dCheckFailed flag, which decides between Fail and Pass. Without the event the report is Info;
 * an exception makes it Error and fails the command.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Grid = Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database.ProdScan;
namespace Alvovio.Diag.Products
{
	public class R_APP_EVNTID_58057 : GenericReporter
	{

		//Reports
		string RptGuid            = "EVNTID_58057";
		string RptOK              = "EVNTID_58057_OK_LT";
		string RptError           = "EVNTID_58057_Error_LT";
		string RptWarn            = "EVNTID_58057_Warn_LT";
		string RptInfo            ="EVNTID_58057_Info_LT";
		string RptB2DAllocMaxOn         = "EVNTID_58057_ALLOC_MAX_ON_LT";
		string RptB2DAllocMaxOff          = "EVNTID_58057_ALLOC_MAX_OFF_LT";
		string RptB2DFolderMissing          = "EVNTID_58057_Folder_Missing_LT";
		string RptB2DFolderNotMissing       = "EVNTID_58057_Folder_Not_Missing_LT";
		string RptInternalError   = "EVNTID_58057_InternalError_LT";

	
		/// <summary>
		/// NotTested reuses the OK text key, so an untested report shows the same title text as a
		/// passing one.
		/// </summary>
		public R_APP_EVNTID_58057() : base()
		{
			RptTitleList.AddRange(new RptTitle[] {
                new RptTitle(SdRptTbl.StatusType.Pass, RptOK),
                new RptTitle(SdRptTbl.StatusType.Warn, RptWarn),
                new RptTitle(SdRptTbl.StatusType.Fail, RptError),
                new RptTitle(SdRptTbl.StatusType.Info, RptInfo),
                new RptTitle(SdRptTbl.StatusType.NotTested, RptOK)
            });
		}
		
		public override CategoryType Category {
			get { return CategoryType.SecurityAndTools; }
		}

		public override string Problem {
			get { return string.Empty; }
		}

		public override string Overview {
			get { return "EVNTID_58057_OV_LT"; }
		}

		protected override string ReportName {
			get { return RptGuid; }
		}

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName src = new ObjectName(this, ShortName);
                return new List<RptKb>()
                {
                    new RptKb("EVNTID_58057_KBTitle_1_LT", src, 0,
                       "EVNTID_58057_KBPurpose_1_LT", "TECH54598"),
                    new RptKb("EVNTID_58057_KBTitle_2_LT", src, 1,
                       "EVNTID_58057_KBPurpose_2_LT", "TECH23200"),
                    new RptKb("EVNTID_58057_KBTitle_3_LT", src, 2,
                       "EVNTID_58057_KBPurpose_3_LT", "TECH124232")
                };
            }
        }

		public override Tables.SdCmdTbl.Status Run()
		{
            Tables.SdRptTbl.StatusType retStatus = Tables.SdRptTbl.StatusType.Pass;
            RptTest rptTest = null;
            try
            {
                EventIdReportHelp.EventIDReportHelper eventHelper = new EventIdReportHelp.EventIDReportHelper(Db);
                EventLogEntry eventEntry = new EventLogEntry();
                eventEntry.EventID = 58057;
                eventEntry.EventType = System.Diagnostics.EventLogEntryType.Information;
                eventEntry.LogName = "application".ToLower();
                eventEntry.Message = "%Backup-to-Disk%".ToLower();

                // Loaded before the event check because ValidateB2DFolderPath iterates this field;
                // it is loaded even when no event is found.
                B2DFolders = GetB2DFolders();

                if (eventHelper.DoEventsExist(eventEntry))
                {
                    TestsMultipleCol t = new TestsMultipleCol();
                    t.Headers = new List<Header> { 
                    new Header("RBP_RAMSizeForDeDup_Status_Header_LT"), 
                    new Header("RBP_RAMSizeForDeDup_Result_Header_LT") };
                    t.ShowGridLines = false;
                    t.ShowHeaders = false;

                    // The flag is cleared before the two row builders, which only ever set it to
                    // true, so either check alone can fail the test.
                    b2dCheckFailed = false;
                    t.Rows.Add(CheckB2DForAllocateMaxSize());
                    t.Rows.Add(ValidateB2DFolderPath());
                    if (b2dCheckFailed)
                    {
                        retStatus = Tables.SdRptTbl.StatusType.Fail;
                    }
                    // The grid test is added here directly, so rptTest stays null and nothing is
                    // added again below.
                    AddTest(new TestResult(RptGuid, retStatus, b2dCheckFailed ? RptError : RptOK, t));

                }
                else
                {
                    retStatus = Tables.SdRptTbl.StatusType.Info;
                    rptTest = new RptTestSingleCol(RptGuid, retStatus, RptInfo);
                }
			}
			catch (System.Exception e)
			{
				// Only the stack trace of the exception is logged.
				base.Log(new Tables.CmdLogEntry(new ObjectName(this),
					Tables.SdCmdLogTbl.EntryType.Exception, e.StackTrace));

				retStatus = Tables.SdRptTbl.StatusType.Error;
				rptTest = new RptTestSingleCol(RptGuid, retStatus, RptInternalError);
			}
			// rptTest is set only on the Info and Error paths.
			if (rptTest != null)
				AddTest(rptTest);

            // The report status is set explicitly, for example to Fail when either grid check
            // failed; only Error fails the command.
            base.Status = retStatus;
            return retStatus != Tables.SdRptTbl.StatusType.Error ? Tables.SdCmdTbl.Status.Success : Tables.SdCmdTbl.Status.Fail;
		}

        /// <summary>
        /// Filled by Run and read by ValidateB2DFolderPath; it is null until Run has loaded it.
        /// </summary>
        internal List<BEDB_BtoD> B2DFolders;
        /// <summary>
        /// Set to true by either row builder; Run resets it to false before calling them.
        /// </summary>
        private bool b2dCheckFailed;
        internal List<BEDB_BtoD> GetB2DFolders()
        {
            // Reads every B2D row, with no filter.
            return new List<BEDB_BtoD>(Tables.BEDB_BtoD.LookupList(Db));
        }

        internal Grid.Row CheckB2DForAllocateMaxSize()
        {
            Grid.Row row = new Grid.Row();
            Tables.SdRptTbl.StatusType status = Tables.SdRptTbl.StatusType.Pass;
            // Selects devices whose allocate-max-size flag is true; any such device fails the row.
            SqlWhere where = new SqlWhere();
            where.And(Tables.BEDB_BtoDTbl.BEDB_BtoD_AllocateMaxSz_LTH, SqlWhere.Operator.Equal, true);
            List<BEDB_BtoD> lstAllocateMaxSize = new List<BEDB_BtoD>(Tables.BEDB_BtoD.LookupList(Db, where));
            string rslt = string.Empty;

            if (lstAllocateMaxSize.Count > 0)
            {
                status = Tables.SdRptTbl.StatusType.Fail;
                b2dCheckFailed = true;
                string strDevices = string.Empty;
                foreach (BEDB_BtoD b2d in lstAllocateMaxSize)
                {
                    // Names are joined with newlines and the trailing newline is trimmed: devices
                    // D1 and D2 give "D1\nD2".
                    strDevices += string.Format("{0}\n", b2d.DevName);
                }
                strDevices = strDevices.TrimEnd(new char[] { '\n' });
                rslt = LtString.Format(RptB2DAllocMaxOn, strDevices);
            }
            else
            {
                status = Tables.SdRptTbl.StatusType.Pass;
                rslt = RptB2DAllocMaxOff;
            }

            // Each row is a status cell followed by a text cell, one for each of the grid's two
            // headers.
            row.Cells.Add(new StatusCell(status));
            row.Cells.Add(new TextCell(rslt));
            return row;
        }

        internal Grid.Row ValidateB2DFolderPath()
        {
            Grid.Row row = new Grid.Row();
            Tables.SdRptTbl.StatusType status = Tables.SdRptTbl.StatusType.Pass;
            string rslt = string.Empty;
            string missingFolder = string.Empty;

            // Each DevPath is looked up in the logged-on-user view, and paths that do not exist
            // are collected one per line.
            foreach (BEDB_BtoD b2d in B2DFolders)
            {
                DirectoryInfo dir = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupByPath(Db, b2d.DevPath, SystemView.Logged_On_User);

                if (!dir.Exists)
                {
                    missingFolder += string.Format("{0}\n", b2d.DevPath);
                }
            }
            // After trimming, an empty string means every folder exists, or there were no B2D
            // rows, and the row stays Pass.
            missingFolder = missingFolder.TrimEnd(new char[] { '\n' });
            if (!string.IsNullOrEmpty(missingFolder))
            {
                status = Tables.SdRptTbl.StatusType.Fail;
                b2dCheckFailed = true;
                rslt = LtString.Format(RptB2DFolderMissing, missingFolder);
            }
            else
            {
                rslt = RptB2DFolderNotMissing;
            }

            row.Cells.Add(new StatusCell(status));
            row.Cells.Add(new TextCell(rslt));
            return row;
        }
	}
}
