/*
 * Produces a two-column item/value table describing the collection environment: collection date,
 * collecting machine name, its network address, database type, and the row counts of the client
 * and threat-detection tables. The values are computed once, while RunReport builds the fixed
 * rows. Most helpers catch failures and return a fallback value (an empty string, "localhost", or
 * "0"), so one unavailable source does not stop the table from being built. DatabaseType has no
 * such catch around its calls. Both column headers are localization keys marked with
 * Translate.Append.
 */
using System;
using System.Linq;
using System.Net;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PS;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RPS_EnvironmentAnalysis : EPConsolePsReport
    {
        public override string Title
        {
            get
            {
                return "EnvAnalOverview_LT";
            }
        }

        protected override PsReport RunReport()
        {
            PsReport_WithTable report = new PsReport_WithTable { Title = Title };
            report.Table = new PsDoc.Table
            {
                AlternateStyle = true,
                DataSource = new PsDoc.FixedDataSource()
                {
                    FixedColumns = new[]{
                        new PsDoc.DataSourceColumn("PsEpConsoleItem_LTHD", PsDoc.Translate.Append),
                        new PsDoc.DataSourceColumn("PsEpConsoleValue_LTHD", PsDoc.Translate.Append)
                    },
                    FixedRows = new object[][]{
                            new[] { (object)"EpConsolePsCollectionDate_LT", GetFromSdVar("DateCreated.Sd", SdVarTbl.VarType.System) },
                            new[] { (object)"EpConsolePsCollectionServer_LT", GetFromSdVar("ComputerName", SdVarTbl.VarType.Env) },
                            new[] { (object)"EpConsolePsServerAddress_LT", IpAddress() },
                            new[] { (object)"DatabaseType_LT", DatabaseType() },
                            new[] { (object)"EpConsolePsNumberOfSepClients_LT", CountOf("SEPM_Clients") },
                            new[] { (object)"EpConsolePsNumberOfThreatDetections_LT", CountOf("SEPM_VirusTable") }
                    }
                }
            };
            return report;
        }

        /// <summary>
        /// Any exception from the variable lookup yields an empty string, which then appears as a
        /// blank value cell.
        /// </summary>
        private string GetFromSdVar(string varName, SdVarTbl.VarType varType)
        {
            try
            {
                return SdVar.Get<string>(Db, varName, varType);
            }
            catch
            {
                return string.Empty;
            }
        }

        private string IpAddress()
        {
            try
            {
                var hostname = Dns.GetHostName();
                for (int i = 0; i <= Dns.GetHostEntry(hostname).AddressList.Length - 1; i++)
                {
                    if (!Dns.GetHostEntry(hostname).AddressList[i].IsIPv6LinkLocal)
                    {
                        return Dns.GetHostEntry(hostname).AddressList[i].ToString();
                    }
                }
            }
            catch
            {
                // Preserving old behavior and ignoring the Exception
            }
            return "localhost";
        }

        /// <summary>
        /// Has three outcomes. Without a SQL Server connection, it returns the embedded label key.
        /// With SQL Server but invalid credentials, it returns the fixed server name. With valid
        /// credentials, it returns the database type recorded for the site whose name is stored in
        /// the site-name variable, falling back to the fixed server name when the query gives null
        /// or empty.
        /// </summary>
        private string DatabaseType()
        {
            var epSql = EpSqlFactory.Create();
            if (epSql != null && epSql.IsSqlServer)
            {
                if (epSql.IsCredentialsValid)
                {
                    var dbe_type = Sql.ExecuteScalar<string>(Db, "select DatabaseType from SEPM_Database db join SEPM_Site site on db.Site = site.Id where site.Name = (Select value from SdVarTbl where name = 'EPConsole.Sitename')");
                    return !string.IsNullOrEmpty(dbe_type) ? dbe_type : "Microsoft Sql Server";
                }
                return "Microsoft Sql Server";
            }
            return "EpConsolePsEmbedded_LT";
        }

        /// <summary>
        /// Returns the row count as text. Any failure, including a missing table, also gives "0",
        /// the same as an empty table.
        /// </summary>
        private string CountOf(string table)
        {
            try
            {
                var sql = new Sql(Db, table);
                return sql.RowCount().ToString();
            }

            catch (Exception)
            {
                return "0";
            }
        }   
    }
}
