/*
 * Copies every row of the source DataPartition table into the local BEDB_DataPartitionTbl, then
 * publishes that table as one grid view. Run reads the source rows, GetAndWriteData inserts them
 * and WriteViews runs last; the two helpers log their own exceptions.
 */
using System;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

using System.Data;


namespace Alvovio.Diag.Products.BEDB
{
    public class Sc_BEDbDataPartition : BEDbCmd
    {
        const string BEDBQuery = @"SELECT DataPartition.PartitionID, DataPartition.PartitionName, DataPartition.PartitionGUID from DataPartition";
        /// <summary>
        /// Positions in BEDBQuery's select list.
        /// </summary>
        const int FpartID = 0;
        const int FpartNAME = 1;
        const int FpartGUID = 2;

        public override SdCmdTbl.Status Run()
        {
            //This should not happen.
            return SdCmdTbl.Status.Fail;
        }
        public override void Run(Db db, BEDB_Common BEDatbase)
        {
            try
            {
                // The whole source table is read before any insert; if this query throws, Run's
                // catch logs it and neither the inserts nor the view happen.
                DataTable BEDBdt = Sql.ExecuteRows(BEDatbase, BEDBQuery, DbException.Throw.Yes);
                GetAndWriteData(db, BEDBdt);
                WriteViews(db);
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this),
                     SdCmdLogTbl.EntryType.Error,
                     "Exception Caught: " + e.ToString()).Write(db);
            }
        }

        private void GetAndWriteData(Db BrileRoDb, DataTable BEDBdt)
        {
            try
            {

                foreach (DataRow r in BEDBdt.Rows)
                {
                    Sql<BEDB_DataPartitionTbl> sql = new Sql<BEDB_DataPartitionTbl>(BrileRoDb);
                    sql.AddField(BEDB_DataPartitionTbl.BEDB_DataPartition_PartitionID_LTH,
                        (int)r[FpartID]);
                    sql.AddField(BEDB_DataPartitionTbl.BEDB_DataPartition_PartitionName_LTH,
                        r[FpartNAME].ToString());
                    sql.AddField(BEDB_DataPartitionTbl.BEDB_DataPartition_PartitionGUID_LTH,
                        r[FpartGUID].ToString()); 
                    sql.Insert(DbException.Throw.Yes);
                }
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this),
                     SdCmdLogTbl.EntryType.Error,
                     "Exception Caught: " + e.ToString()).Write(BrileRoDb);
            }
        }
        private void WriteViews(Db BrileRoDb)
        {
            try
            {
                Sql sql = new Sql(BrileRoDb, BEDB_DataPartitionTbl.ToString());
                sql.AddFields(BEDB_DataPartitionTbl.BEDB_DataPartition_PartitionID_LTH,
                              BEDB_DataPartitionTbl.BEDB_DataPartition_PartitionName_LTH,
                              BEDB_DataPartitionTbl.BEDB_DataPartition_PartitionGUID_LTH);

                // Written even when some inserts failed, so the view shows whatever rows were
                // stored.
                new ScGridView(sql,
                    new ObjectName(this),
                    @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDB_LT\DataPartition_LT").Write(BrileRoDb);
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this),
                     SdCmdLogTbl.EntryType.Error,
                     "Exception Caught: " + e.ToString()).Write(BrileRoDb);
            }
        }

    }

}
