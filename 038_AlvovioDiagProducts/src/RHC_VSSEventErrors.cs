/*
 * Reports VSS and VOLSNAP event-log entries found in the scan database as a health check. Run
 * calls ErrorsExist, which queries the event log table and caches the matching rows in
 * VSSErrItems. FillRptTable turns those cached rows into a multi-column error table only when the
 * list is non-empty, so the query must run before the table is built. Any exception from either
 * step is sent to ReportToAlvovio and becomes a single-column internal-failure result.
 */
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Help;


namespace Alvovio.Diag.Products
{
    public class RHC_VSSEventErrors : GenericReporter
    {
        /// <summary>
        /// Filled by ErrorsExist on each Run and then read by FillRptTable. It is null until the
        /// first query.
        /// </summary>
        private List<EventLogEntry> VSSErrItems;
        /// <summary>
        /// Test identifier shared by every result this reporter adds. The three fields below hold
        /// the text keys for the OK, error and internal-failure outcomes.
        /// </summary>
        private string RptGuid = "RHC_VSSEventErrors";
        private string RptOK = "MsftOs_RHC_VSSEventErrors_OK_LT";
        private string RptError = "MsftOs_RHC_VSSEventErrors_Error_LT";
        private string RptInternalError = "MsftOs_RHC_VSSEventErrors_InternalError_LT";

        #region "Constructor "

        /// <summary>
        /// The finalizer only empties the cached list, and only when it holds entries. It touches
        /// no other state.
        /// </summary>
        ~RHC_VSSEventErrors()
        {
            if (VSSErrItems != null && VSSErrItems.Count > 0)
            {
                VSSErrItems.Clear();
            }
        }

        private string _Title = "MsftOs_RHC_VSSEventErrors_Title_LT";
        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return CategoryType.Health; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string Overview
        {
            get { return "MsftOs_RHC_VSSEventErrors_LT"; }
        }

        public override string Title
        {
            get
            {
                return _Title;
            }
        }

        protected override string ReportName
        {
            get
            {
                return "RHC_VSSEventErrors";
            }
        }

        public override string TitleForReporting
        {
            get
            {
                return "Check the VOLSNAP and VSS Event Logs for errors";
            }
        }

        private bool ErrorsExist()
        {
            // The KB entry is attached on every call, before the query, so it is present even when
            // the query throws.
            AddKb("MsftOs_RHC_VSSEventErrors_KBTitle_LT", 0, "MsftOs_RHC_VSSEventErrors_KBPurpose_LT", "TECH129310");
            bool err_found = false;

            SqlWhere vol_err = new SqlWhere();
            // The filter reads as event type code 1 AND (source like VSS OR source like VOLSNAP).
            // The two source tests are built as their own SqlWhere and nested into the event-type
            // condition.
            vol_err.And(EventLogTbl.EventTypeI, SqlWhere.Operator.eq, 1);

            var src_vol_err = new SqlWhere();
            src_vol_err.And(EventLogTbl.Source_LTH, SqlWhere.Operator.like, "VSS");
            src_vol_err.Or(EventLogTbl.Source_LTH, SqlWhere.Operator.like, "VOLSNAP");
            vol_err.And(src_vol_err);
            // The lookup result is copied into a new list, which replaces anything left from an
            // earlier Run.
            VSSErrItems = new List<EventLogEntry>(EventLogEntry.LookupList(Db, vol_err));
            if (VSSErrItems.Count > 0)
            {
                err_found = true;
            }
            return err_found;
        }


        public override SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Ok;
            RptTest the_test = null;
            try
            {
                if (ErrorsExist())
                {
                    // An error status goes with the detailed table. The OK branch keeps status Ok
                    // and adds only a single-line message.
                    status = SdRptTbl.StatusType.Error;
                    the_test = FillRptTable();

                }
                else
                {
                    the_test = new RptTestSingleCol(RptGuid, status, RptOK);
                }

            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio(Db);
                status = SdRptTbl.StatusType.InternalScriptFailure;
                the_test =
                  new RptTestSingleCol(RptGuid, status, RptInternalError);
            }

            // Every branch sets the_test, so exactly one test is added, and Status records the
            // report outcome.
            AddTest(the_test);
            Status = status;
            // Only an internal failure makes the command fail. Finding VSS errors still counts as
            // a successful run.
            if (status != SdRptTbl.StatusType.InternalScriptFailure)
                return SdCmdTbl.Status.Ok;
            else
                return SdCmdTbl.Status.Error;

        }

        private RptTest FillRptTable()
        {
            // Eight description columns, in the same order as the values each TestRow passes
            // below.
            RptTestMultipleCol the_rpt_test = new RptTestMultipleCol(RptGuid,
RptError,
          new List<TestColHeader>()
              {
                  new TestColHeader("EventType_LTHD", TestColHeader.TestColType.Description),
                  new TestColHeader("EventID_LTH", TestColHeader.TestColType.Description),
                  new TestColHeader("Date_LTH", TestColHeader.TestColType.Description),
                  new TestColHeader("LogName_LTH", TestColHeader.TestColType.Description),
                  new TestColHeader("Source_LTH", TestColHeader.TestColType.Description),
                  new TestColHeader("Computer_LTH", TestColHeader.TestColType.Description),
                  new TestColHeader("User_LTH", TestColHeader.TestColType.Description),
                  new TestColHeader("Message_LTH", TestColHeader.TestColType.Description)


              });

            // Each cached entry becomes one row marked Error, so every matching event gets its own
            // row.
            foreach (var err_itr in VSSErrItems)
            {

                the_rpt_test.AddTestRow(new TestRow(SdRptTbl.StatusType.Error,
                               err_itr.EventType,
                               err_itr.EventID,
                               err_itr.Date,
                               err_itr.LogName,
                               err_itr.Source,
                               err_itr.Computer,
                               err_itr.User,
                               err_itr.Message));
            }
            return the_rpt_test;
        }
        #endregion

    }

}
