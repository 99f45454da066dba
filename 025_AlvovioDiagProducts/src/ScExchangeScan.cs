/*
 * Copies the core Exchange archiving tables from the EV SQL database into the diagnostic Db, then
 * adds views over them: a mailbox summary, a server entry grid, the HTML targets table and an
 * archive retrieval task document. Table collection must happen first because the view helpers
 * query the copied dbo_ tables in Db. The scan runs only when the ExchangeArch bit is set in
 * EVArchiveType, and it reports NotApplicable even after a full run.
 */
using System;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class ScExchangeScan : Collector
    {
        public override string ProgressOperation
        {
            get
            {
                return "ScExchangeScan_LT";
            }
        }
        public override SdCmdTbl.Status Run()
        {

            EVArchiveType exArchType = (EVArchiveType)SdProdVar.Get<Int32>(Db, "EVArchiveType");
            // Every other archive type skips the scan before any connection is attempted.
            if ((exArchType & EVArchiveType.ExchangeArch) != EVArchiveType.ExchangeArch)
            {
                return SdCmdTbl.Status.NotApplicable;
            }

            CommonDb sql = EVUtils.GetSqlDb(Db);
            if (sql == null)
                return SdCmdTbl.Status.Failed;

            SqlTableCollector collector = new SqlTableCollector(sql, Db, ForProduct);
            collector.CollectTable("dbo.ArchivingRetrievalTask");
            collector.CollectTable("dbo.RetrievalTask");
            collector.CollectTable("dbo.ExchangePolicySettings");
            collector.CollectTable("dbo.ExchangeServerEntry");
            collector.CollectTable("dbo.ExchangeMailboxEntry");
            collector.CollectTable("dbo.Organization");
            collector.CollectTable("dbo.PublicFolderTarget");
            collector.CollectTable("dbo.JournalingTarget");
            collector.CollectTable("dbo.ClientVCDiagnostics");
            collector.CollectTable("dbo.ExchangeConnectionPoints");
            collector.CollectTable("dbo.ExchangePolicyTargetGroup");


            // The three view helpers run in this order; only AddServerEntryView lacks its own try,
            // so an exception there leaves Run before the targets and retrieval task views are
            // added.
            AddMbxSummaryView();

            AddServerEntryView();

            AddTargetsView();

            EVUtils.AddFlowDocView(Db, "ArchiveRetrievalTask",
                "Alvovio.Diag.Products.ViewDocs.ArchiveRetrievalTask.xaml",
                @"DataByApplication_LT\Alvovio_LT\EV_LT\EVConfig_LT\ArchiveRetrievalTask_LT");

            return SdCmdTbl.Status.NotApplicable;
        }

        /// <summary>
        /// Adds the mailbox summary view only when the copied mailbox table has at least one row; a
        /// zero count or any exception, such as a missing table, silently adds nothing.
        /// </summary>
        private void AddMbxSummaryView()
        {
            try
            {
                int rowCount = Sql.ExecuteScalar<int>(Db, "SELECT COUNT(*) FROM dbo_ExchangeMailboxEntry");
                if (rowCount > 0)
                {
                    EVUtils.AddFlowDocView(Db, "ExchMbxSummary",
                            "Alvovio.Diag.Products.ViewDocs.ExchMailboxSummary.xaml",
                            @"DataByApplication_LT\Alvovio_LT\EV_LT\ExchArchiving_LT\ExchMbxSummary_LT");
                }
            }
            catch (Exception)
            {
                //do nothing 
            }
        }
        /// <summary>
        /// Registers a grid view that selects every column of the copied server entry table under
        /// the server entry view path.
        /// </summary>
        private void AddServerEntryView()
        {
            string tblName = "dbo_ExchangeServerEntry";
            Sql sqlStmt = new Sql();
            sqlStmt.SelectStr = "select * from " + tblName;

            new ScGridView(sqlStmt,
                new ObjectName(this),
                @"DataByApplication_LT\Alvovio_LT\EV_LT\ExchArchiving_LT\SvrEntry_LT").Write(Db);
        }

        /// <summary>
        /// Builds the HTML targets table through EVExchangeTargets; any exception that escapes
        /// CreateDoc is logged at Info level so the scan continues.
        /// </summary>
        private void AddTargetsView()
        {
            try
            {
                EVExchangeTargets targets = new EVExchangeTargets();
                targets.CreateDoc(Db);
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "TargetView" + e.Message + e.StackTrace).Write(Db);
            }
        }
    }
}
