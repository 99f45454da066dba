/*
 * Reads the BEDB SQL instance's version string, edition and data file path, stores them as one row
 * together with a collected file-info id and an express flag, then writes a grid view over part of
 * that row. Run(Db, BEDB_Common) first stores its two arguments in fields, because GetAndWriteData
 * and WriteViews read only those fields. Each stage catches and logs its own exceptions as script
 * format errors, so a failed query still lets the view be written. The parameterless Run reports
 * Success without doing any work.
 */
using System;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products.BEDB
{
    public class Sc_BEDbInstanceVersion : BEDbCmd
    {
        const string BEDBInstanceVersionQuery = @"SELECT @@version";
        const string BEDBInstanceEditionQuery = @"SELECT SERVERPROPERTY ('edition')";
        /// <summary>
        /// In LIKE, % matches any run of characters and _ matches exactly one, so this picks any
        /// filename ending in dat.mdf with at least one character before it.
        /// </summary>
        const string BEDBInstancePathQuery = @"SELECT filename FROM sysfiles WHERE filename LIKE '%_dat.mdf'";

        /// <summary>
        /// Null until Run(Db, BEDB_Common) assigns them; both private methods depend on that having
        /// happened.
        /// </summary>
        private BEDB_Common ThisBEDB;
        private Db ThisDB;
        ~Sc_BEDbInstanceVersion()
        {
            ThisBEDB = null;
            ThisDB = null;
        }

        public string ProductOrDatabaseName { get; set; }

        /// <summary>
        /// Does no work; the collection happens in the two-argument overload.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            return SdCmdTbl.Status.Success;
        }

        /// <summary>
        /// ProductOrDatabaseName must be set before this call, since it is passed straight through
        /// and stored as the row's product or database name.
        /// </summary>
        public override void Run(Db db, BEDB_Common BEDatbase)
        {
            try
            {
                ThisBEDB = BEDatbase;
                ThisDB = db;

                GetAndWriteData(ProductOrDatabaseName);

                WriteViews();
            }
            catch (Exception ex)
            {
                new CmdLogEntry(this, SdCmdLogTbl.EntryType.ScriptFormatError, "Exception Caught: " + ex.ToString()).Write(db);
            }
        }


        private void GetAndWriteData(string ForProductOrDatabase)
        {
            try
            {
                // The three queries run one after another on the BEDB connection; if any of them
                // throws, nothing is inserted and the exception is logged below.
                DataTable VersionQuery = Sql.ExecuteRows(ThisBEDB, BEDBInstanceVersionQuery);
                DataTable EditionQuery = Sql.ExecuteRows(ThisBEDB, BEDBInstanceEditionQuery);
                DataTable PathQuery = Sql.ExecuteRows(ThisBEDB, BEDBInstancePathQuery);
                string Version = string.Empty;
                string Edition = string.Empty;
                string LocalFilePath = string.Empty;

                // When a query returns several rows, the last row's first column wins; with no
                // rows, the value stays an empty string.
                foreach (DataRow dr in VersionQuery.Rows) { Version = dr[0].ToString(); }
                foreach (DataRow dr in EditionQuery.Rows) { Edition = dr[0].ToString(); }
                foreach (DataRow dr in PathQuery.Rows) { LocalFilePath = dr[0].ToString(); }

                // A case-insensitive substring test, so an edition of "Express Edition (64-bit)"
                // gives true, while an empty edition gives false.
                var IsExpress = Edition.ToLower().Contains("express".ToLower());

                {
                    // The id returned for the data file path is stored in the row so the row can
                    // be joined to the collected file's details.
                    var filesysuid = FileInfoCollector.CollectFileInfo(ThisDB, LocalFilePath, SystemView.NoWow64Redirect);

                    var sql_instVersionEdition = new Sql<SqlInstVersionEditionTbl>(ThisDB);

                    sql_instVersionEdition.AddField(SqlInstVersionEditionTbl.ProductDatabaseName_LTH, ForProductOrDatabase);
                    sql_instVersionEdition.AddField(SqlInstVersionEditionTbl.SQLVersion_LTH, Version);
                    sql_instVersionEdition.AddField(SqlInstVersionEditionTbl.SQLEdition_LTH, Edition);
                    sql_instVersionEdition.AddField(SqlInstVersionEditionTbl.SQLDatFile_LTH, LocalFilePath);
                    sql_instVersionEdition.AddField(SqlInstVersionEditionTbl.SQLFileUID_LTH, filesysuid);
                    sql_instVersionEdition.AddField(SqlInstVersionEditionTbl.IsExpress_LTH, IsExpress);

                    // Inserts exactly one row for each call, even when every queried value came
                    // back empty.
                    sql_instVersionEdition.Insert();
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(this, SdCmdLogTbl.EntryType.ScriptFormatError, "Exception Caught: " + ex.ToString()).Write(ThisDB);
            }
        }

        private void WriteViews()
        {
            try
            {
                // Creating a view from platform SqlInstVersionEditionTbl,
                // ignoring SQLDatFile_LTH & SQLFileUID_LTH so user won't see them using View/Filter option
                var sql = new Sql(ThisDB, SqlInstVersionEditionTbl.ToString());
                sql.AddFields(SqlInstVersionEditionTbl.ProductDatabaseName_LTH,
                              SqlInstVersionEditionTbl.SQLVersion_LTH,
                              SqlInstVersionEditionTbl.SQLEdition_LTH,
                              SqlInstVersionEditionTbl.IsExpress_LTH);

                // The view uses this command's object name as its source and appears under the
                // given localized path.
                new ScGridView(sql, new ObjectName(this), @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDB_LT\SQLVersionEdition_LT").Write(ThisDB);
            }
            catch (Exception ex)
            {
                new CmdLogEntry(this, SdCmdLogTbl.EntryType.ScriptFormatError, "Exception Caught: " + ex.ToString()).Write(ThisDB);
            }
        }
    }
}
