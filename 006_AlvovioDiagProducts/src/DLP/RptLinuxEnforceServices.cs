/*
 * Holds the Linux service report and collector, plus a collector that copies an Oracle query
 * result into a local table and publishes it as a grid view. The Linux report and collector use
 * the same EnforceServices list as the Windows ones; that list already switches to the Linux
 * entries on a Linux file system. ScOracleView.Run opens a transaction, gets an Oracle connection,
 * creates the local table if needed, inserts every fetched row and then writes the view.
 * ScAgentSummary only fills in the table name, create statement, view query and view path for that
 * flow.
 */
using Alvovio.Diag.Framework.SReporter;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using System;
using System.Collections.Generic;
using System.Text;
using Alvovio.Diag.Products.Report;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products.DLP
{
    /// <summary>Reports on the status of data loss prevention server services.
    /// </summary>
    public class RptLinuxEnforceServices : RptServices
    {
        const string TitleStr = "Are the Data Loss Enforce server services on Linux running?";
        public RptLinuxEnforceServices()
            : base(new EnforceServices().List)
        {
            SetCategory = ProdScan.CategoryType.ProductDiagnostics;
            Name = "RptLinuxEnforceServices";
            SetShortName = "Enforce";
            LTPrefix = "RptLinuxEnforceServices";
        }

        public override string TitleForReporting
        {
            get { return TitleStr; }
        }
        public override string Title
        {
            get { return (Status == SdRptTbl.StatusType.Ok) ? "RptLinuxEnforceServices_Title_Ok_LT" : "RptLinuxEnforceServices_Title_Error_LT"; }
        }

    }

    /// <summary>
    /// ContentProperty lets the Sql query be given as the element content when this collector is
    /// declared in XAML.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Sql")]
    public class ScOracleView : Collector
    {
        public string Sql { get; set; }
        public string ViewPath { get; set; }
        public string SqlCreate { get; set; }
        public string SqlCreateTableName { get; set; }       
        public string SqlViewSelect { get; set; }

        /// <summary>
        /// When no Oracle connection can be obtained, nothing is copied or written, yet Done is
        /// still returned. Only an exception gives Exception, and the finally block ends the
        /// transaction on both paths.
        /// </summary>
        public override Tables.SdCmdTbl.Status Run()
        {
            Framework.Sql.TransactionBegin(Db);
            try
            {
                Help.Database.DbOracle oracle;
                var result = Utils.TryGetDbOracle(Db, out oracle);
                if (result.Status == Help.Database.Result.StatusType.Ok)
                {
                    RunSqlQuery(oracle);
                    WriteView();
                }
            }
            catch (Exception e)
            {
                e.ReportTo(Help.ReportException.To.SereSilent, Db);
                return Tables.SdCmdTbl.Status.Exception;
            }
            finally
            {
                Framework.Sql.TransactionEnd(Db);
            }
            return Tables.SdCmdTbl.Status.Done;
        }

        private void WriteView()
        {
            Sql sql = new Sql(Db, SqlCreateTableName) { SelectStr = SqlViewSelect };   
            new ScGridView(sql, new ObjectName(this), ViewPath).Write(Db);
        }

        /// <summary>
        /// The table is created only when it is missing, so on later runs the rows are added to
        /// whatever the table already holds.
        /// </summary>
        private void RunSqlQuery(Help.Database.DbOracle oracle)
        {
            if (!Db.IsValidTable(SqlCreateTableName))
            {
                Framework.Sql.ExecuteNonScalar(Db, SqlCreate);
            }
            var dt = oracle.ExecuteRows(Sql);
            CopyToSqlLite(dt);
        }

        /// <summary>
        /// Each field is turned into text with Convert.ToString, its single quotes are doubled and
        /// the result is wrapped in quotes, so O'Neil becomes 'O''Neil'. A null or DBNull field
        /// becomes ''. One INSERT statement is issued per row.
        /// </summary>
        private void CopyToSqlLite(System.Data.DataTable dt)
        {
            var columns = GetColumnNames(dt);
            foreach (System.Data.DataRow r in dt.Rows)
            {
                var values = new System.Text.StringBuilder();
                foreach (var o in r.ItemArray)
                {
                    values.AppendDelimited(string.Format("'{0}'", Convert.ToString(o).Replace("'", "''")), ",");
                }
                Framework.Sql.ExecuteNonScalar(Db, string.Format("INSERT INTO {0}({1}) values({2})", SqlCreateTableName, columns, values));
            }
        }

        /// <summary>
        /// The names come from the Oracle result, so they must match columns of the table created
        /// by SqlCreate.
        /// </summary>
        private string GetColumnNames(System.Data.DataTable dt)
        {
            var columns = new System.Text.StringBuilder();
            foreach (System.Data.DataColumn c in dt.Columns)
            {
                columns.AppendDelimited(c.ColumnName, ",");
            }
            return columns.ToString();
        }
    }

    public class ScAgentSummary : ScOracleView
    {
        /// <summary>
        /// Sets every setting except Sql, so the Oracle query text arrives through that property.
        /// The view then selects the whole DlpAgentSummary table.
        /// </summary>
        public ScAgentSummary()
        {
            ViewPath = @"DataByApplication_LT\Alvovio_LT\EnforceView_LT\AgentInformation_LT\SummaryAgents_LT";
            SqlCreate = @"CREATE TABLE DlpAgentSummary (TYPE VARCHAR(10), TOTAL INTEGER, HEALTHY_AGENTS INTEGER, WARNING_AGENTS INTEGER,CRITICAL_AGENTS INTEGER)";
            SqlViewSelect = "SELECT * from DlpAgentSummary";
            SqlCreateTableName = "DlpAgentSummary";
        }
    }

    public sealed class ScLinuxEnforceServices : ScDlpServices
    {
        protected override List<ScService> Services { get { return new EnforceServices().List; } }
    }
}
