/*
 * Builds an event-log report. Run first fills a table mapping event IDs to help-article addresses,
 * then queries stored error entries for one log and source, newest first. It adds one Error row
 * per distinct first message line, each linked to an article through GetEventUrl, which reads that
 * table, so FillKBList must run before the query loop. When no matching entries exist, a single Ok
 * row is added instead. Failures in the query step are logged and swallowed there, so Run still
 * returns Ok.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Products
{
    public class RptEventLogForEV : Reporter
    {

        #region Members
        /// <summary>
        /// Maps an event ID to a help-article address, and several IDs share one address.
        /// FillKBList rebuilds it on every Run.
        /// </summary>
        Dictionary<long, string> KBList;

        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return Alvovio.Diag.Database.ProdScan.CategoryType.Event; }
        }

        public override string Overview
        {
            get
            {
                return "EVENTLOGOVERVIEW_LT";
            }
        }

        public override string Problem
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Always a new empty list; article links are attached to each result in
        /// CheckErrorEventFor14Days instead.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb>();
            }
        }

        public override string ShortName
        {
            get
            {
                return "EV";
            }
        }

        public override string Title
        {
            get
            {
                // Error and Ok have their own titles, and any other status falls back to the base
                // title.
                switch (Status)
                {
                    case Diag.Tables.SdRptTbl.StatusType.Error:
                        return "EVENTLOGERROR_LT";
                    case Diag.Tables.SdRptTbl.StatusType.Ok:
                        return "EVENTLOGOK_LT";
                }
                return base.Title;
            }
        }

        #endregion

        public override Diag.Tables.SdCmdTbl.Status Run()
        {
            // Always overwritten before return: Ok after both steps succeed, FatalError if either
            // throws.
            Diag.Tables.SdCmdTbl.Status status = Diag.Tables.SdCmdTbl.Status.Error;

            try
            {
                FillKBList();
                CheckErrorEventFor14Days();
                status = Diag.Tables.SdCmdTbl.Status.Ok;
            }
            catch (Exception ex)
            {
                status = Diag.Tables.SdCmdTbl.Status.FatalError;
                new CmdLogEntry(new ObjectName(this), Diag.Tables.SdCmdLogTbl.EntryType.Error, ex.Message.ToString()).Write(Db);
            }

            return status;

        }

        /// <summary>
        /// Despite its name, the query filters only on log name, source and event type, with no
        /// date limit.
        /// </summary>
        private void CheckErrorEventFor14Days()
        {
            try
            {
                Sql sql = new Sql(Db, EventLogTbl.ToString());
                // Log name, source and event type must match exactly.
                sql.Where.And(EventLogTbl.LogName_LTH, SqlWhere.Operator.Equals, "Alvovio Enterprise Vault");
                sql.Where.And(EventLogTbl.Source_LTH, SqlWhere.Operator.Equals, "Enterprise Vault");
                sql.Where.And(EventLogTbl.EventTypeI, SqlWhere.Operator.Equals, (int)System.Diagnostics.EventLogEntryType.Error);
                // Newest first, so when several entries share a first line, the row kept is built
                // from the latest one.
                sql.OrderByList.Add("Date_LTH desc");

                ICollection<EventLogEntry> entryList = EventLogEntry.LookupList(sql);
                // Holds the first lines already reported, so repeated errors produce one row. For
                // example, two entries whose messages both start with the same line yield only the
                // newer entry's row.
                List<string> blockList = new List<string>();

                if ((entryList == null) || (entryList.Count <= 0))
                {
                    TestsSingleCol failTests = new TestsSingleCol(false);
                    failTests.AddTest("EVENTLOGNOERROR_LT");
                    TestResultEx result = new TestResultEx("EVErrors", "EV");
                    result.Status = SdRptTbl.StatusType.Ok;
                    result.Result = "EVENTLOGNOERROR_LT";
                    AddTest(result);
                }
                foreach (EventLogEntry entry in entryList)
                {

                    // The dedup key is the message up to the first newline, trimmed. Entries that
                    // differ only in later lines are therefore treated as duplicates.
                    if (!blockList.Contains(entry.Message.Split('\n')[0].Trim()))
                    {
                        blockList.Add(entry.Message.Split('\n')[0].Trim());

                        TestsSingleCol failTests = new TestsSingleCol(false);
                        failTests.AddTest(entry.Message.ToString());
                        string url = GetEventUrl(entry.EventID);
                        // The row ID is built from the event ID, for example EventID3411. Two
                        // distinct first lines with the same ID give two rows sharing that ID.
                        TestResultEx result = new TestResultEx("EventID" + entry.EventID.ToString(), "EV");
                        result.Status = SdRptTbl.StatusType.Error;
                        result.Result = LtString.Format("EVENTLOG_EventID_LT", entry.EventID);
                        // The article entry reuses the formatted result text, this reporter's
                        // Source, and the event ID cast to int.
                        result.Kbs = new List<RptKb>{new 
					        RptKb(result.Result, Source, (int) entry.EventID, 
					        "", url, Diag.Tables.SdProd.ProductShortName.EV.ToString())};
                        result.Tests = failTests;
                        AddTest(result);
                    }
                }

            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), Diag.Tables.SdCmdLogTbl.EntryType.Error, ex.Message.ToString()).Write(Db);
            }
        }

        /// <summary>
        /// Keys must be unique, since Add throws on a duplicate ID, which Run would report as
        /// FatalError. A new dictionary is created each call, so repeated runs do not collide with
        /// earlier entries.
        /// </summary>
        private void FillKBList()
        {
            KBList = new Dictionary<long, string>();
            KBList.Add(13360, "http://kb.example/docs/HOWTO83999");
            KBList.Add(8390, "http://kb.example/docs/HOWTO83884");
            KBList.Add(3411, "http://kb.example/docs/TECH139751");
            KBList.Add(375, "http://kb.example/docs/TECH124323");
            KBList.Add(6287, "http://kb.example/docs/TECH211021");
            KBList.Add(41293, "http://kb.example/docs/TECH211545");
            KBList.Add(6578, "http://kb.example/docs/TECH212418");
            KBList.Add(4254, "http://kb.example/docs/TECH213756");
            KBList.Add(4255, "http://kb.example/docs/TECH213756");
            KBList.Add(4256, "http://kb.example/docs/TECH213756");
            KBList.Add(2270, "http://kb.example/docs/TECH214006");
            KBList.Add(6469, "http://kb.example/docs/HOWTO95113");
            KBList.Add(7060, "http://kb.example/docs/TECH214683");
            KBList.Add(7081, "http://kb.example/docs/TECH214683");
            KBList.Add(7319, "http://kb.example/docs/TECH214683");
            KBList.Add(7320, "http://kb.example/docs/TECH214683");
            KBList.Add(41333, "http://kb.example/docs/TECH214683");
            KBList.Add(41334, "http://kb.example/docs/TECH214683");
            KBList.Add(40966, "http://kb.example/docs/HOWTO95412");
            KBList.Add(2256, "http://kb.example/docs/HOWTO95555");
            KBList.Add(3305, "http://kb.example/docs/HOWTO95556");
            KBList.Add(3419, "http://kb.example/docs/TECH216641");
        }
        /// <summary>
        /// IDs in KBList return their fixed article. Any other ID gets a generated lookup address
        /// holding the trimmed version with ".0" appended, the full version, and the event ID.
        /// </summary>
        private string GetEventUrl(long EventID)
        {
            String url = string.Empty;
            String baseVersion = SdProd.GetVersion(Db, "EV");
            String verWithNoBuild = SdVersion.TrimVersion(baseVersion, 2) + ".0";
            // On a miss TryGetValue leaves url null, but the else branch returns the generated
            // address, so callers never receive null.
            if (KBList.TryGetValue(EventID, out url))
            {
                return url;
            }
            else
            {
                return string.Format("http://errorcodes.example/entt?product=ev&language=english&version={0}&build={1}&error=V-437-{2}", verWithNoBuild, baseVersion, EventID);
            }
        }

    }
}
