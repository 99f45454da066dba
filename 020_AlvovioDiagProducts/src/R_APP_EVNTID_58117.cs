/*
 * Checks the event data in the report database for Application log errors with event ID 58117
 * whose message mentions NDMP. Run fills in a search entry and asks EventIDReportHelper whether
 * any matching event exists. It records one single-column test: Error if a match exists (after
 * running additional reports), Ok if none does, or NoInfo if the search throws. The command
 * returns BadResult only for NoInfo.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Diagnostics;
using Alvovio.Diag.Products.EventIdReportHelp;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// This report checks the Application log for error events with ID 58117 that mention NDMP.
    /// </summary>
    public class R_APP_EVNTID_58117 : GenericReporter
    {
        private string RptGuid = "EVNTID_58117";
        private string RptOK = "EVNTID_58117_OK_LT";
        private string RptError = "EVNTID_58117_Error_LT";
        private string RptWarn = "EVNTID_58117_Warn_LT";
        private string RptInfo = "EVNTID_58117_Info_LT"; 
        private string RptInternalError = "EVNTID_58117_InternalError_LT";


        #region Report Overrides

        public R_APP_EVNTID_58117()
        {
            // Title keys per status; Complete reuses the OK key.
            RptTitleList.AddRange(new RptTitle[] {
                new RptTitle( SdRptTbl.StatusType.Ok, RptOK ),
                new RptTitle( SdRptTbl.StatusType.Warn, RptWarn ),
                new RptTitle( SdRptTbl.StatusType.Error, RptError ),
                new RptTitle( SdRptTbl.StatusType.Info, RptInfo ),
                new RptTitle( SdRptTbl.StatusType.Complete, RptOK )
            });
        }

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
            get { return "EVNTID_58117_OV_LT"; }
        }

        protected override string ReportName
        {
            get { return "EVNTID_58117"; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName cmdRef = new ObjectName(this, ShortName);
                // A new list is built on every read, holding one knowledge-base entry that points
                // back at this report by its ShortName.
                return new List<RptKb>() { new RptKb("EVNTID_58117_KBTitle_LT", cmdRef, 0, "EVNTID_58117_KBPurpose_LT", "TECH60245")};
            }
        }

        public override SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Ok;
            RptTest testResult = null;
            try
            {
                EventIDReportHelper Reporter = new EventIDReportHelper(Db);
                Alvovio.Diag.Tables.EventLogEntry SearchEntry = new Alvovio.Diag.Tables.EventLogEntry();
                SearchEntry.EventID = 58117;
                SearchEntry.EventType = EventLogEntryType.Error;
                // The log name and the message pattern are lowercased before the lookup, so
                // "%NDMP%" is passed as "%ndmp%", with its % wildcards kept.
                SearchEntry.LogName = "application".ToLower();
                SearchEntry.Message = "%NDMP%".ToLower();

                if (Reporter.DoEventsExist(SearchEntry))
                {
                    // Additional reports run only when matching events exist, and before the Error
                    // result is built.
                    RunAdditionalReports();
                    status = SdRptTbl.StatusType.Error;
                    testResult = new RptTestSingleCol(RptGuid, status, RptError);
                }
                else
                {
                    status = SdRptTbl.StatusType.Ok;
                    testResult = new RptTestSingleCol(RptGuid, status, RptOK);
                }
            }
            catch (Exception e)
            {
                // Only the exception's stack trace is logged, not its message. The test then
                // carries the internal error key with NoInfo.
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.StackTrace));

                status = SdRptTbl.StatusType.NoInfo;
                testResult = new RptTestSingleCol(RptGuid, status, RptInternalError);
            }

            AddTest(testResult);
            // The status is both stored on the added test and assigned to the report's Status
            // property.
            Status = status;
            // Error still returns Success because the search itself ran; only NoInfo returns
            // BadResult.
            if (status != SdRptTbl.StatusType.NoInfo)
                return SdCmdTbl.Status.Success;
            else
                return SdCmdTbl.Status.BadResult;
        }
        #endregion

    }
}
