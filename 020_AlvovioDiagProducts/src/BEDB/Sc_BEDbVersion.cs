/*
 * Copies every row of the BEDB Version table into BEDB_VersionTbl as text, then writes a grid view
 * over the four copied columns. Run(Db, BEDB_Common) queries first, then copies, then writes the
 * view. A failed query is logged and skips both later steps. A failure while copying or writing
 * the view is logged on its own, so the view is still written after a failed copy. The
 * parameterless Run reports Success without doing any work.
 */
using System;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products.BEDB
{
    public class Sc_BEDbVersion : BEDbCmd
    {
        /// <summary>
        /// The column order here fixes the index constants below.
        /// </summary>
        const string BEDBQuery = @"SELECT VersionName, VersionNumber, VersionDateTime, Notes from Version";

        /// <summary>
        /// Ordinals into the query result; they must keep matching the SELECT column order.
        /// </summary>
        const int FvName = 0;
        const int FvNumber = 1;
        const int FvDateTime = 2;
        const int FvNotes = 3;

        public override SdCmdTbl.Status Run()
        {
            return SdCmdTbl.Status.Success;
        }

        public override void Run(Db db, BEDB_Common BEDatbase)
        {
            try
            {
                DataTable dt = Sql.ExecuteRows(BEDatbase, BEDBQuery);
                GetAndWriteData(db, dt);
                WriteViews(db);
            }
            catch (Exception ex)
            {
                new CmdLogEntry(this, SdCmdLogTbl.EntryType.ScriptFormatError, "Exception Caught: " + ex.ToString()).Write(db);
            }
        }

        private void GetAndWriteData(Db BrileRoDb, DataTable BEDBdt)
        {
            try
            {
                // One insert per source row; with zero rows nothing is inserted, but the view is
                // still written.
                foreach (DataRow row in BEDBdt.Rows)
                {
                    var sql = new Sql<BEDB_VersionTbl>(BrileRoDb);
                    // Every value is stored as text through ToString, so a DBNull becomes an empty
                    // string.
                    sql.AddField(BEDB_VersionTbl.BEDB_Version_vName_LTH, row[FvName].ToString());
                    sql.AddField(BEDB_VersionTbl.BEDB_Version_vNumber_LTH, row[FvNumber].ToString());
                    sql.AddField(BEDB_VersionTbl.BEDB_Version_vDateTime_LTH, row[FvDateTime].ToString());
                    sql.AddField(BEDB_VersionTbl.BEDB_Version_vNotes_LTH, row[FvNotes].ToString());
                    // If a later row throws, the rows already inserted stay, and the rest of the
                    // loop is abandoned.
                    sql.Insert();
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(this, SdCmdLogTbl.EntryType.ScriptFormatError, "Exception Caught: " + ex.ToString()).Write(BrileRoDb);
            }
        }

        private void WriteViews(Db BrileRoDb)
        {
            try
            {
                var sql = new Sql(BrileRoDb, BEDB_VersionTbl.ToString());
                sql.AddFields(BEDB_VersionTbl.BEDB_Version_vName_LTH,
                              BEDB_VersionTbl.BEDB_Version_vNumber_LTH,
                              BEDB_VersionTbl.BEDB_Version_vDateTime_LTH,
                              BEDB_VersionTbl.BEDB_Version_vNotes_LTH);

                new ScGridView(sql, new ObjectName(this), @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDB_LT\VersionTable_LT").Write(BrileRoDb);
            }
            catch (Exception ex)
            {
                new CmdLogEntry(this, SdCmdLogTbl.EntryType.ScriptFormatError, "Exception Caught: " + ex.ToString()).Write(BrileRoDb);
            }
        }
    }
}
