/*
 * Two event-log reports search the collected application log through EventIDReportHelper and turn
 * the result into one test row and a status. The 34305 report also compares the catalog and job
 * log folders that product collection mapped under BE.Folder.Catalog and BE.Folder.JobLogs. It
 * fails when the catalog path lies inside the job log path and only warns otherwise. The 57345
 * report fails whenever a matching event exists and then runs the inherited additional reports. In
 * both, an exception becomes HurtMe, the only outcome for which Run returns Fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Products.EventIdReportHelp;
using Alvovio.Diag.Framework;
using Alvovio.Diag;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Products
{
    public class R_APP_EVNTID_34305 : GenericReporter
    {
        /// <summary>
        /// RptGuid names the test row; the other fields are string keys passed to RptTitle,
        /// RptTestSingleCol and LtString.Format.
        /// </summary>
        private string RptGuid = "EVNTID_34305";
        private string RptOK = "EVNTID_34305_OK_LT";
        private string RptError = "EVNTID_34305_Error_LT";
        private string RptErrorFmt = "EVNTID_34305_ErrorFMT_LT";
        private string RptWarn = "EVNTID_34305_Warn_LT";
        private string RptInfo = "EVNTID_34305_Info_LT";
        private string RptInternalError = "EVNTID_34305_InternalError_LT";

        public R_APP_EVNTID_34305()
        {
            // Each status is mapped to a title key; NotAvailable shares the OK key, and no status
            // uses RptErrorFmt or RptInternalError as its title.
            RptTitleList.AddRange(new RptTitle[]{new RptTitle(SdRptTbl.StatusType.Success, RptOK),
                                                  new RptTitle(SdRptTbl.StatusType.Warning, RptWarn),
                                                  new RptTitle(SdRptTbl.StatusType.Fail, RptError),
                                                  new RptTitle(SdRptTbl.StatusType.Informational, RptInfo),
                                                  new RptTitle(SdRptTbl.StatusType.NotAvailable, RptOK)});
        }

        public override ProdScan.CategoryType Category { get { return ProdScan.CategoryType.EventLog; } }
        public override string Problem { get { return String.Empty; } }

        public override string Overview { get { return "EVNTID_34305_OV_LT"; } }
        protected override string ReportName { get { return "EVNTID_34305"; } }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName app = new ObjectName(this, this.ShortName);
                // One knowledge-base reference, tied to this product's short name, is rebuilt on
                // every read.
                return new List<RptKb> { new RptKb("EVNTID_34305_KBTitle_LT", app,0, "EVNTID_34305_KBPurpose_LT", "TECH87353") };
            }
        }

        public override SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType stat = SdRptTbl.StatusType.Success;
            RptTest test = null;
            try
            {
                EventIDReportHelper evtHelper = new EventIDReportHelper(this.Db);
                // Event ID and Information type must match exactly, while the log name and message
                // are LIKE patterns lowercased here; the % signs let "catalog server" appear
                // anywhere in the message.
                EventLogEntry evtEntry = new EventLogEntry();
                evtEntry.EventID = 34305;
                evtEntry.EventType = System.Diagnostics.EventLogEntryType.Information;
                evtEntry.LogName = "application".ToLower();
                evtEntry.Message = "%Catalog server%".ToLower();

                if (evtHelper.DoEventsExist(evtEntry))
                {
                    // Both paths read the folder mappings that product collection wrote under
                    // these same keys.
                    string catPath = FsRegMap.GetPath(this.Db, "BE.Folder.Catalog");
                    string jobLogPath = FsRegMap.GetPath(this.Db, "BE.Folder.JobLogs");

                    // A matching event together with overlapping folders is a failure, and the
                    // failure text is formatted with both paths; a matching event without overlap
                    // is only a warning.
                    if (TestCatalogPath(catPath, jobLogPath))
                    {
                        stat = SdRptTbl.StatusType.Fail;
                        test = new RptTestSingleCol(RptGuid, stat, LtString.Format(RptErrorFmt, catPath, jobLogPath));
                    }
                    else
                    {
                        stat = SdRptTbl.StatusType.Warning;
                        test = new RptTestSingleCol(RptGuid, stat, RptWarn);
                    }
                }
                else
                {
                    // Every branch overwrites the initial Success, so test is never null when
                    // AddTest runs and Success is never reported by this Run.
                    stat = SdRptTbl.StatusType.Informational;
                    test = new RptTestSingleCol(RptGuid, stat, RptInfo);
                }
            }
            catch (Exception ex)
            {
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace));
                stat = SdRptTbl.StatusType.HurtMe;
                test = new RptTestSingleCol(RptGuid, stat, RptInternalError);
            }

            AddTest(test);
            Status = stat;
            // Warning, Fail and Informational results still complete the command; only an internal
            // error makes it fail.
            return (stat == SdRptTbl.StatusType.HurtMe) ? SdCmdTbl.Status.Fail : SdCmdTbl.Status.Complete;
        }

        internal bool TestCatalogPath(string CatPath, string JobLogPath)
        {
            // Either path null or empty reports no overlap. The comparison ignores case and only
            // looks for the catalog path inside the job log path: "C:\BE\Cat" against
            // "c:\be\cat\logs" returns true, while "C:\BE\Cat\Logs" against "C:\BE\Cat" returns
            // false.
            bool CatPathContainedInJobLogPath = false;

            try
            {
                if (!String.IsNullOrEmpty(CatPath) && !String.IsNullOrEmpty(JobLogPath))
                {
                    //Validate Catalog and JobLog Paths are the same
                    if (CatPath.ToLower() == JobLogPath.ToLower() || JobLogPath.ToLower().Contains(CatPath.ToLower()))
                    {
                        CatPathContainedInJobLogPath = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged and the method returns false, so Run then
                // reports a Warning rather than a Fail.
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.ToString()));
            }

            return CatPathContainedInJobLogPath;
        }
    }

    public class R_APP_EVNTID_57345 : GenericReporter
    {
        private string RptGuid = "EVNTID_57345";
        private string RptOK = "EVNTID_57345_OK_LT";
        private string RptError = "EVNTID_57345_Error_LT";
        private string RptInfo = "EVNTID_57345_Info_LT";
        private string RptInternalError = "EVNTID_57345_InternalError_LT";

        public R_APP_EVNTID_57345()
        {
            // Warning and Fail share the error title here, although Run never produces Warning.
            RptTitleList.AddRange(new RptTitle[]{new RptTitle(SdRptTbl.StatusType.Success, RptOK),
                                                  new RptTitle(SdRptTbl.StatusType.Warning, RptError),
                                                  new RptTitle(SdRptTbl.StatusType.Fail, RptError),
                                                  new RptTitle(SdRptTbl.StatusType.Informational, RptInfo),
                                                  new RptTitle(SdRptTbl.StatusType.NotAvailable, RptOK)});
        }

        public override ProdScan.CategoryType Category { get { return ProdScan.CategoryType.EventLog; } }
        public override string Problem { get { return String.Empty; } }

        public override string Overview { get { return "EVNTID_57345_OV_LT"; } }
        protected override string ReportName { get { return "EVNTID_57345"; } }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName app = new ObjectName(this, this.ShortName);
                return new List<RptKb> { new RptKb("EVNTID_57345_KBTitle_LT", app,0, "EVNTID_57345_KBPurpose_LT", "TECH51462") };
            }
        }

        public override SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType stat = SdRptTbl.StatusType.Success;
            RptTest test = null;

            try
            {
                EventIDReportHelper evtHelper = new EventIDReportHelper(this.Db);
                EventLogEntry evtEntry = new EventLogEntry();
                evtEntry.EventID = 57345;
                evtEntry.EventType = System.Diagnostics.EventLogEntryType.Information;
                evtEntry.LogName = "application".ToLower();
                // The % wildcards let the given code appear anywhere in the message text.
                evtEntry.Message = "%536837662%".ToLower();

                //Sets the error code status and test
                if (evtHelper.DoEventsExist(evtEntry))
                {
                    stat = SdRptTbl.StatusType.Fail;
                    test = new RptTestSingleCol(RptGuid, stat, RptError);

                    // This runs only in the failing case, after the test row is built but before
                    // it is added.
                    RunAdditionalReports();
                }
                else
                {
                    stat = SdRptTbl.StatusType.Informational;
                    test = new RptTestSingleCol(RptGuid, stat, RptInfo);
                }
            }
            catch (Exception ex)
            {
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace));
                stat = SdRptTbl.StatusType.HurtMe;
                test = new RptTestSingleCol(RptGuid, stat, RptInternalError);
            }

            AddTest(test);
            Status = stat;
            return (stat == SdRptTbl.StatusType.HurtMe) ? SdCmdTbl.Status.Fail : SdCmdTbl.Status.Complete;
        }
    }
}
