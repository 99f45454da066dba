/*
 * Collects three Notes journaling tables from the EV SQL database through SqlTableCollector, but
 * only on servers whose EVArchiveType includes the LotusArch flag.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Products
{
    public class ScDominoExtendedScan : Collector
    {
        public override string ProgressOperation
        {
            get { return "ScDominoScan_LT"; }
        }

        

        public override SdCmdTbl.Status Run()
        {


            EVArchiveType arctype = (EVArchiveType)SdProdVar.Get<int>(Db, "EVArchiveType");
            // Every LotusArch bit must be set. Other servers return Successful without collecting,
            // while a missing SQL database returns Failed.
            if ((arctype & EVArchiveType.LotusArch) != EVArchiveType.LotusArch)
                return SdCmdTbl.Status.Successful; //if this server is not a Lotus archiver, don't bother
            CommonDb sqldb = EVUtils.GetSqlDb(Db);
            if (sqldb == null)
                return SdCmdTbl.Status.Failed;
            SqlTableCollector tc = new SqlTableCollector(sqldb, Db, ForProduct);
            tc.CollectTable("dbo.NotesJournalingTask");
            tc.CollectTable("dbo.NotesJournalMailboxEntry");
            tc.CollectTable("dbo.NotesDomainEntry");

            
            return SdCmdTbl.Status.Successful;
        }
    }
}
