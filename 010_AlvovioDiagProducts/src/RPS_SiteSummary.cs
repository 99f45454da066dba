/*
 * Builds the site summary report: a two-column item/value table whose rows are filled by small
 * helper methods, followed by LiveUpdate, database backup and log-retention subreports from stored
 * SQL. Each helper catches its own failures or checks for missing data and returns a fallback
 * string, so one unreadable value does not stop the table from being built. Database type and
 * authentication type both start from a fresh EpSqlFactory.Create call and report the embedded
 * case when no SQL Server connection is present.
 */
using System;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    // Site/Domain Summary
    public class RPS_SiteSummary : EPConsolePsReport
    {
        public override string Title
        {
            get { return LtString.Format("XSiteSummary_LT", "SEP"); }
        }

        /// <summary>
        /// There is no table SQL for the summary, so the table is built by hand from a fixed data
        /// source, then the three subreports are added in output order.
        /// </summary>
        protected override PsReport RunReport()
        {
            PsReport_WithTable report = new PsReport_WithTable();
            // no commentKeyName... Need to build the list manually
            report.Title = Title;
            report.AddParagraphBefore("SEPSiteSummaryText_LT");
            // Each FixedRows entry pairs a label with a value computed at build time; most labels
            // are raw keys, while the version label is formatted with LtString.
            report.Table = new PsDoc.Table()
            {
                AlternateStyle = true,
                DataSource = new PsDoc.FixedDataSource()
                {
                    FixedColumns = new[]{new PsDoc.DataSourceColumn("PsEpConsoleItem_LTHD"),
                        new PsDoc.DataSourceColumn("PsEpConsoleValue_LTHD")},
                    FixedRows = new object[][]
                    {
                        new object[]{LtString.Format("XVersion_LT", "SEPM"), GetSEPMVersion()},
                        new object[]{"DatabaseType_LT", GetDatabaseType()},
                        new object[]{"DatabaseHostname_LT", GetDatabaseHostname()},
                        new object[]{"DatabaseAuthenticationType_LT", GetDatabaseAuthenticationType()},
                        new object[]{"EpConsolePsNumberOfSepClients_LT", CountOf("SEPM_Clients") },
                    }
                }
            };
            report.SubReports.Add(RunLUSettings());
            report.SubReports.Add(RunBackupSettings());

            report.SubReports.Add(RunLogRetention());

            return report;
        }

        /// <summary>
        /// Reads the installed version of the EPConsole plugin; a missing plugin or any other
        /// exception yields Unknown_LT.
        /// </summary>
        private string GetSEPMVersion()
        {
            try
            {
                return App.Current.ProductPlugins["EPConsole"].InstalledVersion.ToString();
            }
            catch
            {
                return "Unknown_LT";
            }
        }

        /// <summary>
        /// Falls back step by step: embedded when there is no SQL Server, a literal name when
        /// credentials are invalid or the query returns nothing. Otherwise it returns the
        /// DatabaseType stored for the current site.
        /// </summary>
        private string GetDatabaseType()
        {
            IEpSql sql = EpSqlFactory.Create();
            if (sql == null || !sql.IsSqlServer)
                return "EpConsolePsEmbedded_LT";

            if (!sql.IsCredentialsValid)
                return "Microsoft Sql Server";

            // Joins SEPM_Database to SEPM_Site and picks the row whose site name equals the
            // EPConsole.Sitename variable; DatabaseType is the column that
            // TableSemDatabase.AddDbTypes writes.
            string dbtype = Sql.ExecuteScalar<string>(base.Db, "select DatabaseType from SEPM_Database db join SEPM_Site site on db.Site = site.Id where site.Name = (Select value from SdVarTbl where name = 'EPConsole.Sitename')");
            if (!String.IsNullOrEmpty(dbtype))
                return dbtype;

            // no rows from query, but sql is true, return raw value, don't use translations
            return "Microsoft Sql Server";
        }

        /// <summary>
        /// Same embedded check as GetDatabaseType, then chooses between trusted and SQL
        /// authentication by the IsTrustedAuth flag.
        /// </summary>
        private string GetDatabaseAuthenticationType()
        {
            IEpSql sql = EpSqlFactory.Create();
            if (sql == null || !sql.IsSqlServer)
                return "EpConsolePsEmbedded_LT";

            if (sql.IsTrustedAuth)
                return "EpConsolePsTrustedAuth_LT";
            else
                return "EpConsolePsSqlAuth_LT";
        }

        /// <summary>
        /// An MsSql credential supplies its Server value, a Sybase credential maps to this
        /// machine's ComputerName, and any other credential type gives an empty string.
        /// </summary>
        private string GetDatabaseHostname()
        {
            try
            {
                if (EpCredential.Credential is EpCredentialMsSql)
                    return ((EpCredentialMsSql)(EpCredential.Credential)).Server;
                if (EpCredential.Credential is EpCredentialSybase)
                    return GetLocalHostname();
                return string.Empty;
            }
            catch
            {
                return "";
            }
        }

        private string GetLocalHostname()
        {
            return SdVar.Get<string>(Db, "ComputerName");
        }

        /// <summary>
        /// Returns the row count of the named table as text, or 0 when counting throws.
        /// </summary>
        private string CountOf(string table)
        {
            try
            {
                Sql countOfClients = new Sql(Db, table);
                return countOfClients.RowCount().ToString();
            }
            catch (Exception)
            {
                return "0";
            }
        }

        private PsReport RunLUSettings()
        {
            const string tableKeyName = "SEPM LiveUpdate";
            const string description = "SEPSiteSummaryLUText_LT";

            return RunSqlReport(
                PsEpConsoleSql.FindReportSql("SemSite.LUSettings").Sql,
                tableKeyName, description);
        }

        private PsReport RunBackupSettings()
        {
            const string tableKeyName = "DbBackup_LT";
            const string description = "SEPMSiteSummaryDbText_LT";
            return RunSqlReport(
                PsEpConsoleSql.FindReportSql("SemSite.BackupSettings").Sql,
                tableKeyName, description);
        }

        private PsReport RunLogRetention()
        {
            PsReport_WithTable report;
            const string tableKeyName = "LogRetentionSettings_LT";
            
            string description = LtString.Format("SEPMSiteSummaryLogText1_LT",
                "Alvovio Endpoint Protection Manager", "SEPM");

            report = RunSqlReport(
                PsEpConsoleSql.FindReportSql("SemSite.LogSettings").Sql,
                tableKeyName, description);

            // These paragraphs and the bullet list are added to the paragraphs before the table in
            // call order, so the list sits between Text2 and Text3.
            report.AddParagraphBefore("SEPMSiteSummaryLogText2_LT");
            
            report.ParagraphsBefore.Add(new PsDoc.BulletList(null,
                new[]
                {
                    new PsDoc.ListItem("GF_AppAndDevControl_LT"),
                    new PsDoc.ListItem("Audit_LT"),
                    new PsDoc.ListItem("Enforcer_LT"),
                    new PsDoc.ListItem("GF_NWThreatProt_LT"),
                    new PsDoc.ListItem("System_LT")
                }));
            report.AddParagraphBefore("SEPMSiteSummaryLogText3_LT");
            report.AddParagraphBefore("SEPMSiteSummaryLogText4_LT");

            return report;
        }
    }
}
