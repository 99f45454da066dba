/*
 * Searches the collected event log for Application entries from source "Alvovio AntiVirus" with
 * event ID 74, newest first. It reports one Error row for the first message that contains "PTS"
 * and one of error codes 9, 11 or 14; otherwise it reports a single Ok row.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RPI_PTPErrors : Reporter
    {
        public override string TitleForReporting
        {
            get { return "Are Proactive Threat Protection errors 9, 11 or 14 are occurring?"; }
        }

        public override string ShortName { get { return "EPClient"; } }

        public override Alvovio.Diag.Database.ProdScan.CategoryType Category { get { return Alvovio.Diag.Database.ProdScan.CategoryType.Reporter; } }

        public override string Overview { get { return "EPClient_RPI_PTPErrors_Overview_LT"; } }

        public override string Problem { get { return string.Empty; } }

        public override string Title
        {
            get
            {
                // Error and Ok have their own titles; any other status falls back to the base
                // title.
                switch (Status)
                {
                    case Alvovio.Diag.Tables.SdRptTbl.StatusType.Error:
                        return "| EPClient_RPI_PTPErrors_TitleError_LT| ";

                    case Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok:
                        return "| EPClient_RPI_PTPErrors_TitleOK_LT |";
                }
                return base.Title;
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                List<RptKb> result = new List<RptKb>();
                result.Add(NewKb("EPClient_RPI_PTPErrorsKBTitle_LT", 0, "", "TECH106159"));
                return result;
            }
        }

        public override SdCmdTbl.Status Run()
        {
            // The query runs inside a database transaction that is ended after the result row is
            // added.
            Sql.TransactionBegin(Db);
            bool found = false;
            try
            {
                Sql sql = new Sql(Db, Tables.EventLogTbl.ToString());
                sql.Where.And(Tables.EventLogTbl.LogName_LTH, SqlWhere.Operator.Equal, "Application");
                sql.Where.And(Tables.EventLogTbl.Source_LTH, SqlWhere.Operator.Equal, "Alvovio AntiVirus");
                sql.Where.And(Tables.EventLogTbl.EventID_LTH, SqlWhere.Operator.Equal, 74);
                // Sorting by date descending makes the reported entry the most recent match.
                sql.OrderByList.Add(Tables.EventLogTbl.Date_LTH + " desc");

                DebugLog.Current.Write(DebugLog.EntryType.DbDetail, sql.StatementSelect);

                var eventLogEntries = Framework.TableRow<Tables.EventLogEntry, Tables.EventLogTbl>.LookupList(sql);

                DebugLog.Current.Write(DebugLog.EntryType.DbDetail, "Got the events");

                foreach (Tables.EventLogEntry eventLogEntry in eventLogEntries)
                {
                    // The loop stops at the first match, so at most one Error row is added however
                    // many entries match.
                    if (eventLogEntry.Message.Contains("PTS") && CheckForErrorCode(eventLogEntry.Message))
                    {
                        string output = "| EPClient_RPI_RPI_PTPErrorsTest1_LT|" + eventLogEntry.Date.ToString() + "|" + eventLogEntry.Message;
                        AddTest(new RptTestSingleCol("PTPErrors", Alvovio.Diag.Tables.SdRptTbl.StatusType.Error,
                                   output));
                        found = true;
                        break;
                    }
                }
            }
            catch
            {
                // not found, no action necessary
            }

            if (!found)
            {
                AddTest(new RptTestSingleCol("PTPErrors", Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok,
                         "EPClient_RPI_RPI_PTPErrorsTest2_LT"));
            }

            Sql.TransactionEnd(Db);

            return Alvovio.Diag.Tables.SdCmdTbl.Status.Ok;
        }

        /// <summary>
        /// Matches plain substrings, so the text must be "code " followed directly by the number
        /// and a colon. For example, "code 19:" does not match code 9, because the character before
        /// the 9 is "1" rather than a space.
        /// </summary>
        private bool CheckForErrorCode(string message)
        {
            if (message.Contains("code 9:"))
            {
                return true;
            }
            if (message.Contains("code 11:"))
            {
                return true;
            }
            if (message.Contains("code 14:"))
            {
                return true;
            }

            return false;
        }
    }
}
