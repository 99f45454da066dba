/*
 * Collects five extra Exchange-related tables from the EV SQL database into the diagnostic Db
 * through SqlTableCollector, but only when Exchange archiving is flagged in the EVArchiveType
 * product variable. It reports Failed when no connection is available and NotApplicable in every
 * other case, including after collecting.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class ScExchangeExtendedScan : Collector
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
            // EVArchiveType is a bit flag set, so the ExchangeArch bit alone decides whether the
            // scan applies, whatever other bits are set.
            if ((exArchType & EVArchiveType.ExchangeArch) != EVArchiveType.ExchangeArch)
            {
                return SdCmdTbl.Status.NotApplicable;
            }

            CommonDb sql = EVUtils.GetSqlDb(Db);
            if (sql == null)
                return SdCmdTbl.Status.Failed;
            SqlTableCollector collector = new SqlTableCollector(sql, Db, ForProduct);
            collector.CollectTable("dbo.OUTarget");
            collector.CollectTable("dbo.view_NonDefaultExtendedSettings");
            collector.CollectTable("dbo.JournalTask");
            collector.CollectTable("dbo.PublicFolderTask");
            collector.CollectTable("dbo.ExchangeMailboxStore");

            return SdCmdTbl.Status.NotApplicable;
        }

    }
}
