/*
 * Queries the collected event log table in the database given to the constructor for entries that
 * match a sample EventLogEntry. Both methods build the same filter: event ID and event type must
 * be equal, and LogName, Message and Source become LIKE conditions only when non-empty.
 * DoEventsExist answers yes or no, GetEventEntries returns the rows, and each turns any exception
 * into its empty answer.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products.EventIdReportHelp
{
    public class EventIDReportHelper
    {
        /// <summary>
        /// Set once by the constructor and read by both query methods.
        /// </summary>
        internal Db rptDB;

        public EventIDReportHelper(Db BrileRoDB)
        {
            this.rptDB = BrileRoDB;
        }

        public bool DoEventsExist(EventLogEntry EventEntry)
        {
            bool DoEventsExist = false;

            try
            {
                SqlWhere where = new SqlWhere();
                where.And(EventLogTbl.EventID_LTH, SqlWhere.Operator.Equal, EventEntry.EventID);
                where.And(EventLogTbl.EventTypeI, SqlWhere.Operator.Equal, EventEntry.EventType);

                // An empty field skips its condition, so a sample with only ID and type matches
                // every log, message and source.
                if (!String.IsNullOrEmpty(EventEntry.LogName))
                {
                    where.And(EventLogTbl.LogName_LTH, SqlWhere.Operator.Like, EventEntry.LogName);
                }
                if (!String.IsNullOrEmpty(EventEntry.Message))
                {
                    where.And(EventLogTbl.Message_LTH, SqlWhere.Operator.Like, EventEntry.Message);
                }
                if (!String.IsNullOrEmpty(EventEntry.Source))
                {
                    where.And(EventLogTbl.Source_LTH, SqlWhere.Operator.Like, EventEntry.Source);
                }

                // Only the count is used here; the rows themselves are dropped.
                List<EventLogEntry> entries = new List<EventLogEntry>(EventLogEntry.LookupList(rptDB, where));

                if (entries.Count > 0)
                {
                    DoEventsExist = true;
                }
                else
                {
                    entries.Clear();
                }
            }
            catch (Exception) { }

            // Any exception, whether from building the filter or from the lookup, returns false,
            // so callers cannot tell a failed query from an absence of events.
            return DoEventsExist;
        }

        /// <summary>
        /// Get matching Event Entries
        /// </summary>
        /// <param name="EventEntry">EventEntry with the search criteria</param>
        /// <returns>List of matching Event Entries</returns>
        public List<EventLogEntry> GetEventEntries(EventLogEntry EventEntry)
        {
            // The list starts empty so that a failure still returns a list rather than null.
            List<EventLogEntry> entries = new List<EventLogEntry>();

            try
            {
                SqlWhere where = new SqlWhere();
                where.And(EventLogTbl.EventID_LTH, SqlWhere.Operator.Equal, EventEntry.EventID);
                where.And(EventLogTbl.EventTypeI, SqlWhere.Operator.Equal, (int)EventEntry.EventType);

                if (!String.IsNullOrEmpty(EventEntry.LogName))
                {
                    where.And(EventLogTbl.LogName_LTH, SqlWhere.Operator.Like, EventEntry.LogName);
                }
                if (!String.IsNullOrEmpty(EventEntry.Message))
                {
                    where.And(EventLogTbl.Message_LTH, SqlWhere.Operator.Like, EventEntry.Message);
                }
                if (!String.IsNullOrEmpty(EventEntry.Source))
                {
                    where.And(EventLogTbl.Source_LTH, SqlWhere.Operator.Like, EventEntry.Source);
                }

                entries = new List<EventLogEntry>(EventLogEntry.LookupList(rptDB, where));
            }
            catch (Exception) 
            { 
                // A failure at any point leaves the caller with an empty list.
                entries.Clear(); 
            }
               
            return entries;
        }
    }
}
