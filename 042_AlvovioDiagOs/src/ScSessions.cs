/*
 * Enumerates the network sessions on the computer, writes one NetworkSession row per session, then
 * records a grid view of the session table sorted by client computer. Run does all of this inside
 * one transaction: it calls WriteSession for each entry, then WriteView, and ends the transaction
 * only after both.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using WinApi = Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Collect from the network sessions typically on servers.
    /// </summary>
    public class ScSessions : Collector
    {
        #region Public methods

        /// <summary>
        /// Run the collector
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);

            WinApi.Network.SESSION_INFO_502[] sessions = WinApi.Network.EnumSessions();
            // A null result writes no rows, but the view is still written so the UI path exists.
            if (sessions != null)
            {
                foreach (WinApi.Network.SESSION_INFO_502 session in sessions)
                    WriteSession(session);
            }

            WriteView();
            Sql.TransactionEnd(Db);

            return SdCmdTbl.Status.OK;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Write one network session to the database.
        /// </summary>
        private void WriteSession(WinApi.Network.SESSION_INFO_502 session)
        {
            // Each session becomes one row with its fields copied as they are; nothing is filtered
            // or converted here.
            new NetworkSession
            {
                Computer            = session.sesi502_cname,
                User                = session.sesi502_username,
                NumActiveSecs       = session.sesi502_time,
                NumIdlSecs          = session.sesi502_idle_time,
                ClientType          = session.sesi502_cltype_name,
                TransportType       = session.sesi502_transport,
            }.Write(Db);
        }

        /// <summary>
        /// Create a view for the UI of what we wrote.
        /// </summary>
        private void WriteView()
        {
            // No Where clause is added, so the view shows every row in the session table.
            Sql sql = new Sql(Db, NetworkSessionTbl.ToString());
            sql.AddFields(
                    NetworkSessionTbl.Computer_LTH,
                    NetworkSessionTbl.User_LTH,
                    NetworkSessionTbl.Transport_LTH,
                    NetworkSessionTbl.Opens_LTH,
                    NetworkSessionTbl.ActiveSecs_LTH,
                    NetworkSessionTbl.IdleSecs_LTH
                );
            sql.AddOrderBy(NetworkSessionTbl.Computer_LTH, Sql.OrderBy.Ascending);

            new ScGridView(sql, new ObjectName(this), "Network_LT\\Sessions_LT").Write(Db);
        }
        #endregion
    }
}
