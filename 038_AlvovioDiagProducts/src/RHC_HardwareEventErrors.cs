/*
 * Queries the event log tables for three groups of System log entries and adds one report test per
 * group. The groups are hardware errors (event ID and message-text pairs), Plug and Play manager
 * events, and event 50 entries whose message contains "delayed". Run calls GetHWErrors,
 * GetPnPErrors and GetDWErrors in that order. A non-empty result becomes a multi-column table
 * through FillRptTable and moves the local status to Error; an empty one becomes a one-line OK
 * test. An exception skips the remaining queries, reports itself and adds one internal-error test,
 * and that NoData status is the only one that makes Run return FailedAboveTheLine.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using EventLogEntry = Alvovio.Diag.Tables.EventLogEntry;

namespace Alvovio.Diag.Products
{
    public class RHC_HardwareEventErrors : GenericReporter
    {
        /// <summary>
        /// Text keys for the tests; RptGuid is the test identifier for both the event tables and
        /// the internal-error test.
        /// </summary>
        string RptGuid = "RHC_HardwareEventErrors";
        string RptHW_OK = "MsftOs_RHC_HWEventErrors_OK_LT";
        string RptPnP_OK = "MsftOs_RHC_PnPEventErrors_OK_LT";
        string RptDW_OK = "MsftOs_RHC_DWEventErrors_OK_LT";
        string RptInternalError = "MsftOs_RHC_HardwareEventErrors_InternalError_LT";
        string _Title = "MsftOs_RHC_HardwareEventErrors_Title_LT";

        /// <summary>
        /// Section titles, one per query, used as the test title whether that query found rows or
        /// not.
        /// </summary>
        string HWTitle = "MsftOs_RHC_HWErrors_Title_LT";
        string PnPTitle = "MsftOs_RHC_PnPErrors_Title_LT";
        string DWTitle = "MsftOs_RHC_DWErrors_Title_LT";


        ~RHC_HardwareEventErrors()
        {
        }

        public override CategoryType Category
        {
            get
            {
                return CategoryType.OsConfiguration;
            }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        public override string Overview
        {
            get
            {
                return "MsftOs_RHC_HardwareEventErrors_LT";
            }
        }

        public override string Title
        {
            get { return _Title; }
        }

        protected override string ReportName
        {
            get { return "RHC_HardwareEventErrors"; }
        }

        public override string TitleForReporting
        {
            get { return "Checks if hardware errors have been logged by Windows"; }
        }

        /// <summary>
        /// Also registers a knowledge-base entry on each call, before querying.
        /// </summary>
        private List<EventLogEntry> GetHWErrors()
        {
            AddKb("MsftOs_RHC_HardwareEventErrors_KBTitle_LT", 0, "MsftOs_RHC_HardwareEventErrors_KBPurpose_LT", "TECH128041");

            List<EventLogEntry> EventList;

            // Base filter: EventTypeI equal to 1 in the System log; the ID and message pairs below
            // are added to it as one group.
            var where = new SqlWhere();
            where.And(EventLogTbl.EventTypeI, SqlWhere.Operator.eq, 1);
            where.And(EventLogTbl.LogName_LTH, SqlWhere.Operator.Like, "System");

            var where1 = new SqlWhere();
            // Each pair needs both conditions, so event 5 only counts when its message also
            // contains "parity"; an event 5 with other text is not reported.
            where1.And(EventLogTbl.EventID_LTH, SqlWhere.Operator.eq, 5);
            where1.And(EventLogTbl.Message_LTH, SqlWhere.Operator.Like, "%parity%");

            var where2 = new SqlWhere();
            where2.And(EventLogTbl.EventID_LTH, SqlWhere.Operator.eq, 7);
            where2.And(EventLogTbl.Message_LTH, SqlWhere.Operator.Like, "%block%");

            var where3 = new SqlWhere();
            where3.And(EventLogTbl.EventID_LTH, SqlWhere.Operator.eq, 9);
            where3.And(EventLogTbl.Message_LTH, SqlWhere.Operator.Like, "%timeout%");

            var where4 = new SqlWhere();
            where4.And(EventLogTbl.EventID_LTH, SqlWhere.Operator.eq, 11);
            where4.And(EventLogTbl.Message_LTH, SqlWhere.Operator.Like, "%controller%");

            var where5 = new SqlWhere();
            where5.And(EventLogTbl.EventID_LTH, SqlWhere.Operator.eq, 15);
            where5.And(EventLogTbl.Message_LTH, SqlWhere.Operator.Like, "%not ready for access%");

            // The other four pairs are Or-ed onto where1, which is then And-ed into the base
            // filter as one group, so a row must pass the base filter and match at least one pair.
            where1.Or(where2);
            where1.Or(where3);
            where1.Or(where4);
            where1.Or(where5);
            where.And(where1);

            // The lookup result is copied into a new List so Run can count it and clear it
            // afterwards.
            EventList = new List<EventLogEntry>(EventLogEntry.LookupList(Db, where));

            return EventList;
        }

        /// <summary>
        /// Unlike GetHWErrors, there is no event-type or message filter: every System entry from a
        /// source matching "plugplaymanager" with ID 271 or 12 is returned.
        /// </summary>
        private List<EventLogEntry> GetPnPErrors()
        {
            List<EventLogEntry> EventList;

            var where = new SqlWhere();
            where.And(EventLogTbl.LogName_LTH, SqlWhere.Operator.Like, "system");
            where.And(EventLogTbl.Source_LTH, SqlWhere.Operator.Like, "plugplaymanager");

            var where1 = new SqlWhere();
            where1.And(EventLogTbl.EventID_LTH, SqlWhere.Operator.eq, 271);
            // The Or sits inside where1, so the ID alternatives are grouped before being And-ed
            // with the log and source conditions.
            where1.Or(EventLogTbl.EventID_LTH, SqlWhere.Operator.eq, 12);
            where.And(where1);


            EventList = new List<EventLogEntry>(EventLogEntry.LookupList(Db, where));

            return EventList;
        }

        private List<EventLogEntry> GetDWErrors()
        {
            List<EventLogEntry> EventList;

            // All three conditions are And-ed directly: System log, event ID 50, and a message
            // containing "delayed".
            var where = new SqlWhere();
            where.And(EventLogTbl.LogName_LTH, SqlWhere.Operator.Like, "system");
            where.And(EventLogTbl.EventID_LTH, SqlWhere.Operator.eq, 50);
            where.And(EventLogTbl.Message_LTH, SqlWhere.Operator.Like, "%delayed%");

            EventList = new List<EventLogEntry>(EventLogEntry.LookupList(Db, where));

            return EventList;
        }

        public override SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType status;
            RptTest rptTest = null;

            // The status starts as Ok and is only ever raised. An empty later list does not reset
            // an Error set by an earlier one, because the else branches leave status alone.
            status = SdRptTbl.StatusType.Ok;

            try
            {
                var HWList = GetHWErrors();

                if (HWList.Count > 0)
                {
                    status = SdRptTbl.StatusType.Error;
                    rptTest = FillRptTable(HWList, HWTitle);
                }
                else
                {
                    rptTest = new RptTestSingleCol(HWTitle, SdRptTbl.StatusType.Ok, RptHW_OK);
                }

                AddTest(rptTest);
                // The rows already sit in rptTest as their own value arrays, so emptying the list
                // does not change the added test.
                HWList.Clear();

                var PnPList = GetPnPErrors();

                if (PnPList.Count > 0)
                {
                    status = SdRptTbl.StatusType.Error;
                    rptTest = FillRptTable(PnPList, PnPTitle);
                }
                else
                {
                    rptTest = new RptTestSingleCol(PnPTitle, SdRptTbl.StatusType.Ok, RptPnP_OK);
                }

                AddTest(rptTest);
                PnPList.Clear();

                var DWList = GetDWErrors();

                if (DWList.Count > 0)
                {
                    status = SdRptTbl.StatusType.Error;
                    rptTest = FillRptTable(DWList, DWTitle);
                }
                else
                {
                    rptTest = new RptTestSingleCol(DWTitle, SdRptTbl.StatusType.Ok, RptDW_OK);
                }

                AddTest(rptTest);
            }
            catch (Exception e)
            {
                e.ReportToAlvovio(Db);
                status = SdRptTbl.StatusType.NoData;
                rptTest = new RptTestSingleCol(RptGuid, status, RptInternalError);

                AddTest(rptTest);
            }

            // Error still counts as Success here, because the check itself completed; only the
            // exception path fails.
            if (status != SdRptTbl.StatusType.NoData) { return SdCmdTbl.Status.Success; }
            else { return SdCmdTbl.Status.FailedAboveTheLine; }
        }

        /// <summary>
        /// Builds a seven-column table. Each row's values follow the header order, and every row is
        /// marked Error regardless of the entry's own event type.
        /// </summary>
        private RptTest FillRptTable(List<EventLogEntry> EventList, string inTitle)
        {
            var rptTest = new RptTestMultipleCol(RptGuid, inTitle, new List<TestColHeader>
                                                                       {
                                                                       new TestColHeader("EventID_LTH", 0),
                                                                       new TestColHeader("Source_LTH", 0),
                                                                       new TestColHeader("LogName_LTH", 0),
                                                                       new TestColHeader("EventType_LTHD",0),
                                                                       new TestColHeader("Computer_LTH", 0),
                                                                       new TestColHeader("Message_LTH", 0),
                                                                       new TestColHeader("Date_LTH", 0)});

            foreach (EventLogEntry EL_Entry in EventList)
            {
                rptTest.AddTestRow(new TestRow(SdRptTbl.StatusType.Error, new object[] {   
                                                 EL_Entry.EventID,    EL_Entry.Source,
                                                 EL_Entry.LogName,    EL_Entry.EventType,
                                                 EL_Entry.Computer,   EL_Entry.Message,
                                                 EL_Entry.Date}));
            }

            return rptTest;
        }
    }
}
