/*
 * Reports the state of every VSS writer recorded in the scan database as a health check. Run first
 * rules out AIX systems and failed collectors. FillRptTable then loads the writer list into
 * VSSWritersList and builds one row per writer. ErrorsExist reads that same list, so it only works
 * after FillRptTable has run. A writer whose state is not VSS_WS_STABLE marks both its row and the
 * overall status as Error.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;

using System.Linq;
using Alvovio.Help;
using Microsoft.Win32;
using VSSWritersState = Alvovio.Diag.Framework.NativeApi.Cmd.VSSCore.VssWriterState;


namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Checks the VSS writers status
    /// </summary>
    public class RHC_VSSWriterStatus : GenericReporter
    {
        /// <summary>
        /// Test identifier used for both the normal table and the internal-failure message.
        /// </summary>
        private string RptGuid = "RHC_VSSWriterStatus";

        private string RptInternalError = "MsftOs_RHC_VSSWriterStatus_InternalError_LT";

        private string _Title = "MsftOs_RHC_VSSWriterStatus_Title_LT";

        private List<VSSWriters> VSSWritersList; // Writer states

        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Health; }
        }

        public override string Overview
        {
            get { return "MsftOs_RHC_VSSWriterStatus_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string Title
        {
            get { return _Title; }
        }

        protected override string ReportName
        {
            // This returns this class's own report name.
            get { return "RHC_VSSWriterStatus"; }
        }

        public override string TitleForReporting
        {
            get { return "Check the Windows VSS Writers State"; }
        }


        /// <summary>
        /// Returns true at the first writer that is not in the stable state. An empty list gives
        /// false, so a system with no writers reports Ok.
        /// </summary>
        private bool ErrorsExist()
        {
            bool err_found = false;
            foreach (var itr in VSSWritersList)
            {
                // StateI is cast to the native writer-state enum so it can be compared with
                // VSS_WS_STABLE.
                if (VSSWritersState.VSS_WS_STABLE != (VSSWritersState)itr.StateI)
                    return true;
            }
            return err_found;
        }

        public override SdCmdTbl.Status Run()
        {
            // The KB entry is attached before the early returns, so it is present even for AIX or
            // when the collectors failed.
            AddKb("MsftOs_RHC_VSSWriterStatus_KBTitle_LT", 0, "MsftOs_RHC_VSSWriterStatus_KBPurpose_LT", "TECH128054");

            SdSystem sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            // AIX gets NotApplicable and a successful command status, and no test is added.
            if (sys.OsType == SdOs.OsType.Aix)
            {
                Status = SdRptTbl.StatusType.NotApplicable;
                return SdCmdTbl.Status.Ok;
            }
            // When the collectors did not run cleanly there is no data to judge. The report is
            // marked as an internal failure and the command as a system failure, again without
            // adding a test.
            if (!DidCollectorsRunOk())
            {
                Status = SdRptTbl.StatusType.InternalScriptFailure;
                return SdCmdTbl.Status.SystemFailure;
            }

            SdRptTbl.StatusType status = SdRptTbl.StatusType.Ok;
            RptTest the_test = null;
            try
            {
                // FillRptTable must come first, because it loads VSSWritersList, which ErrorsExist
                // then scans.
                the_test = FillRptTable();
                if (ErrorsExist())
                {
                    status = SdRptTbl.StatusType.Error;
                }
                else
                {
                    status = SdRptTbl.StatusType.Ok;
                }

            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio(Db);
                status = SdRptTbl.StatusType.InternalScriptFailure;
                the_test =
                  new RptTestSingleCol(RptGuid, status, RptInternalError);
            }

            AddTest(the_test);
            // Only an exception from loading or building the table fails the command. Unstable
            // writers still return Ok.
            if (status != SdRptTbl.StatusType.InternalScriptFailure)
                return SdCmdTbl.Status.Ok;
            else
                return SdCmdTbl.Status.Error;

        }

        private RptTest FillRptTable()
        {
            // No conditions are added to this where clause before it is passed to the writer
            // lookup.
            SqlWhere la_fail = new SqlWhere();
            VSSWritersList = new List<VSSWriters>(VSSWriters.LookupList(Db, la_fail));
            RptTestMultipleCol the_rpt_test = new RptTestMultipleCol(RptGuid,
_Title, // title
    new List<TestColHeader>()
    {
        //Table Headers
        new TestColHeader("VSSWriterName_LTH", TestColHeader.TestColType.Description),
        new TestColHeader("VSSWriterState_LTHD", TestColHeader.TestColType.Description),
        new TestColHeader("VSSWriterError_LTHD", TestColHeader.TestColType.Description),
        new TestColHeader("VSSWriterId_LTH", TestColHeader.TestColType.Description),
        new TestColHeader("VSSInstId_LTH", TestColHeader.TestColType.Description),

    });

            // Each writer gets its own row status, so only the unstable writers are flagged Error
            // inside an otherwise Ok table.
            foreach (var itr in VSSWritersList)
            {
                SdRptTbl.StatusType rptstatus = SdRptTbl.StatusType.Ok;

                if (VSSWritersState.VSS_WS_STABLE != (VSSWritersState)itr.StateI)
                    rptstatus = SdRptTbl.StatusType.Error;

                // The five values follow the header order: name, state text, error text, writer
                // id, instance id.
                the_rpt_test.AddTestRow(new TestRow(rptstatus,
                               new string[] { itr.Name, itr.StateStr, itr.ErrorStr, itr.Id, itr.InstId }));

            }
            return the_rpt_test;
        }

    }
}
