/*
 * Collects three Domino tables from the EV SQL database and registers the views that present them,
 * but only when EVArchiveType has every LotusArch bit set. After the tables are collected, it adds
 * a mailbox summary document, a server-entry grid and a targets document under the DomArchiving_LT
 * branch. Failures in the two document views are swallowed, so only a missing SQL database makes
 * the run fail.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public class ScDominoScan : Collector
    {
        public override string ProgressOperation
        {
            get { return "ScDominoScan_LT"; }
        }

        public override SdCmdTbl.Status Run()
        {


            EVArchiveType arctype = (EVArchiveType)SdProdVar.Get<int>(Db, "EVArchiveType");
            if ((arctype & EVArchiveType.LotusArch) != EVArchiveType.LotusArch)
                return SdCmdTbl.Status.Successful; //if this server is not a Lotus archiver, don't bother
            CommonDb sqldb = EVUtils.GetSqlDb(Db);
            if (sqldb == null)
                return SdCmdTbl.Status.Failed;
            SqlTableCollector tc = new SqlTableCollector(sqldb, Db, ForProduct);
            tc.CollectTable("dbo.DominoMailboxEntry");
            tc.CollectTable("dbo.EvDominoServer");
            tc.CollectTable("dbo.NotesMailServerEntry");

            // The views are added after collection because the summary view depends on a row
            // count.
            AddMbxSummaryView();
            AddServerEntryView();
            AddTargetsView();

            return SdCmdTbl.Status.Successful;
        }

        /// <summary>
        /// Add the flowdoc summary for this section
        /// </summary>
        private void AddMbxSummaryView()
        {
            //count the entries first
            try
            {
                // The count queries Db, not the SQL server. A zero count or any exception, such as
                // a missing table, omits the summary view without failing the run.
                int cnt = Sql.ExecuteScalar<int>(Db, "SELECT COUNT(*) FROM dbo_DominoMailboxEntry");
                if (cnt > 0)
                    EVUtils.AddFlowDocView(Db, "ExchMbxSummary", "Alvovio.Diag.Products.ViewDocs.DominoMailboxSummary.xaml", "DataByApplication_LT\\Alvovio_LT\\EV_LT\\DomArchiving_LT\\DomMbxSummary_LT");
            }
            catch (Exception) { }

        }

        private void AddServerEntryView()
        {
            Sql q = new Sql();
            q.SelectStr = "select * from dbo_EVDominoServer";

            // Added unconditionally, even when the server table has no rows.
            new ScGridView(q, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\EV_LT\\DomArchiving_LT\\SvrEntry_LT").Write(Db);

        }

        private void AddTargetsView()
        {
            try
            {
                EVUtils.AddFlowDocView(Db, "DominoTargets", "Alvovio.Diag.Products.ViewDocs.DominoTargets.xaml", "DataByApplication_LT\\Alvovio_LT\\EV_LT\\DomArchiving_LT\\DomTargets_LT");
            }
            catch (Exception) { }
        }
    }
}
