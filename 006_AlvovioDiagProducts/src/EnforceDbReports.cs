/*
 * Builds the report sections for the Enforce database from tables collected into Db. Each class
 * derives from EnforcePsReport, gives a localisation key or formatted string as Title, and builds
 * a PsReport in RunReport, mostly through the inherited RunSqlReport and RunTableReport helpers.
 * Two classes pair a table with findings: the role evaluation adds a finding when any role has
 * elevated permissions, and the version evaluation adds one when a detection server runs an older
 * version than Enforce. The appendix classes mark their table reports with IsAppendix, and the
 * options findings section lists references to appendices B to E, which those reports supply.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Shows the elevated-privilege roles as a table, followed by a finding whose wording depends
    /// on whether any such role exists.
    /// </summary>
    public class RPS_EnforceUserRoleEval : EnforcePsReport
    {
        /// <summary>
        /// Selects distinct roles whose permission row is either "Delete Incidents" or starts with
        /// "User Admin"; VALUE3 limits rows to permission entries.
        /// </summary>
        private const string SqlQuery =
            "select DISTINCT ROLE AS RolesWithElevatedPrivileges_LT from Sec632_ListofRoles" +
            " where (VALUE1='Delete Incidents' or VALUE1 LIKE 'User Admin%') and VALUE3='Permissions'";

        public override string Title => "SubHeaderEnforceUserRoleEval_LT";

        protected override PsReport RunReport()
        {
            var mr = new PsReport_MultiReport();

            // Sub-reports appear in the order added: the role table first, then the findings.
            mr.SubReports.Add(RunSqlReport(SqlQuery));
            mr.SubReports.Add(RunRoleFindings());

            return mr;
        }

        private PsReport RunRoleFindings()
        {
            using (var sql = new Sql(Db, "Sec632_ListofRoles"))
            {
                // The two VALUE1 alternatives are combined into one SqlWhere and added as a unit,
                // matching the parenthesised OR in SqlQuery.
                var delRole = new SqlWhere().Or("VALUE1", SqlWhere.Operator.Equals, "Delete Incidents")
                    .Or("VALUE1", SqlWhere.Operator.Like, "User Admin%");

                sql.AddField("ROLE");
                sql.Where.And("VALUE3", SqlWhere.Operator.Equals, "Permissions");
                sql.Where.And(delRole);

                // One or more matching rows gives the full finding with impact and recommendation;
                // zero rows gives only the "none found" finding.
                return (sql.RowCount() > 0) ? RunPositiveFindings() : RunNullFindings();
            }
        }

        private PsReport RunPositiveFindings()
        {
            return new PsReport_Findings
            {
                Finding = new PsDoc.Paragraph("PSDLP_EnforceUserRoleEvalFinding_LT"),
                PotentialImpacts = new PsDoc.Paragraph("PSDLP_EnforceUserRoleEvalImpact_LT"),
                Recommendation = new PsDoc.Paragraph("PSDLP_EnforceUserRoleEvalRecommendation_LT")
            };
        }

        private PsReport RunNullFindings()
        {
            return new PsReport_Findings
            {
                Finding = new PsDoc.Paragraph("PSDLP_EnforceUserRoleEvalFindingNull_LT")
            };
        }
    }

    public class RPS_EnforceUserRoleInformation : EnforcePsReport
    {
        public override string Title => "SubHeaderEnforceUserRoles_LT";

        protected override PsReport RunReport()
        {
            var pr = new PsReport_TextOnly();

            // The intro paragraph is formatted with the product name and an example login, then
            // followed by the users table and the roles table.
            pr.AddParagraph(LtString.Format("EnforceUserRoles_LT", "Enforce", "Login: System Admin\\User01"));
            pr.SubReports.Add(RunUsersReport());
            pr.SubReports.Add(RunRolesReport());

            return pr;
        }

        private PsReport RunUsersReport()
        {
            string TableTitle = "USERS_LT";

            return RunTableReport("Sec631_Users", TableTitle);
        }

        private PsReport RunRolesReport()
        {
            string TableTitle = "ROLES_LT";

            return RunTableReport("Sec632_RoleDescriptions", TableTitle);
        }
    }

    public class RPS_EnforceVersion : EnforcePsReport
    {
        public override string Title => LtString.Format("HeaderXVersion_LT", "Enforce");

        protected override PsReport RunReport()
        {
            var pr = new PsReport_TextOnly();

            pr.AddParagraph("EnforceVersionText_LT");

            using (var sql = new Sql(Db, "Sec610_DLPVersion"))
            {
                sql.AddField("VERSION");
                sql.AddField("DATEINSTALLED");
                // Only the first row is used, since both branches break. An empty table leaves
                // just the intro paragraph.
                foreach (DataRow row in sql.ExecuteRows().Rows)
                {
                    var VERSION = row[0].ToString();
                    // Values that are missing or cannot be converted become DateTime.MinValue,
                    // which selects the text without a date.
                    var DATEINSTALLED = SdConvert.ChangeType(row[1], DateTime.MinValue);
                    if (DATEINSTALLED == DateTime.MinValue)
                    {
                        pr.AddParagraph(LtString.Format("EnforceVersionTextNoDate_LT", VERSION));
                        break; // Expect only one row from this query
                    }

                    pr.AddParagraph(LtString.Format("EnforceVersionTextWithDate_LT", VERSION, DATEINSTALLED.ToLongDateString()));
                    break; // Expect only one row from this query
                }
            }

            return pr;
        }
    }

    public class RPS_OracleVersionInformation : EnforcePsReport
    {
        public override string Title => "SubHeaderOracleServerVersion_LT";

        protected override PsReport RunReport()
        {
            return RunDbVersionTable("OracleServerVersion_LT");
        }

        /// <summary>
        /// Both arguments are optional and are passed by name, so callers can supply text, title,
        /// or neither.
        /// </summary>
        protected PsReport RunDbVersionTable(string text = null, string title = null)
        {
            return RunTableReport("Sec710_OracleVersion", text: text, title: title);
        }

        /// <summary>
        /// Returns the VERSION column of the instance-info table as a single scalar string.
        /// </summary>
        protected string GetOracleVersion()
        {
            using (var sql = new Sql(Db, "Sec720_DatabaseInstanceInfo"))
            {
                sql.AddField("VERSION");
                return sql.ExecuteScalar<string>();
            }
        }
    }

    public class RPS_OracleDatabaseInformation : EnforcePsReport
    {
        public override string Title => "SubHeaderDatabaseInstanceInfo_LT";

        protected override PsReport RunReport()
        {
            string DescText = "OracleDatabaseInstanceInfo_LT";

            return RunTableReport("Sec720_DatabaseInstanceInfo", text: DescText);
        }
    }

    public class RPS_OracleOptionsFindings : EnforcePsReport
    {
        public override string Title => "SubHeaderOracleInitParamsEtc_LT";

        protected override PsReport RunReport()
        {
            // Four bullet items point to appendices B to E, which the RPS_Appendix_* reports
            // provide.
            return new PsReport_TextOnly
            {
                Paragraphs =
                {
                    new PsDoc.BulletList("OracleInitParamsEtcText_LT",
                        BuildListItem("OracleAppendixRef_DbOptions_LT", "B"),
                        BuildListItem("OracleAppendixRef_InitParams_LT", "C"),
                        BuildListItem("OracleAppendixRef_TableStorage_LT", "D"),
                        BuildListItem("OracleAppendixRef_TableFileSize_LT", "E")
                    )
                }
            };
        }

        /// <summary>
        /// Each item is three spans: the text key, a single space marked for generic translation,
        /// and the formatted appendix reference with its letter.
        /// </summary>
        private PsDoc.ListItem BuildListItem(string text, string appendix_letter)
        {
            var item = new PsDoc.ListItem();
            item.Spans.Add(text);
            item.Spans.Add(new PsDoc.Span(" ", PsDoc.Translate.Generic));
            item.Spans.Add(LtString.Format("{1} {2}", "Appendix_LT", appendix_letter));

            return item;
        }
    }

    public class RPS_Appendix_DatabaseOptions : EnforcePsReport
    {
        public override string Title => "SubHeaderDatabaseOptions_LT";

        protected override PsReport RunReport()
        {
            // Each appendix report is an ordinary table report flagged IsAppendix after it is
            // built.
            var pr = RunTableReport("Sec1011_ecDatabaseOptions");
            pr.IsAppendix = true;
            return pr;
        }
    }

    public class RPS_Appendix_TablespaceStorageConfig : EnforcePsReport
    {
        public override string Title => "SubHeaderTablespaceStorageConfig_LT";

        protected override PsReport RunReport()
        {
            var pr = RunTableReport("Sec1021_TablespaceStorageConfiguration");
            pr.IsAppendix = true;
            return pr;
        }
    }

    public class RPS_Appendix_TablespaceFileSizes : EnforcePsReport
    {
        public override string Title => "SubHeaderTablespaceDataFileSize_LT";

        protected override PsReport RunReport()
        {
            var pr = RunTableReport("Sec1022_TablespaceDatafileSize");
            pr.IsAppendix = true;
            return pr;
        }
    }

    public class RPS_Appendix_OracleInitParams : EnforcePsReport
    {
        public override string Title => "SubHeaderOracleInitParameters_LT";

        protected override PsReport RunReport()
        {
            var pr = RunTableReport("Sec1012_OracleInitParameters");
            pr.IsAppendix = true;
            return pr;
        }
    }

    public class RPS_VersionEval : EnforcePsReport
    {
        public override string Title => "HeaderDLPVersionEvaluation_LT";

        protected override PsReport RunReport()
        {
            // The version table always appears, followed by zero or one findings from RunFindings.
            var pr_multi = new PsReport_MultiReport();
            pr_multi.SubReports.Add(RunTableReport());
            pr_multi.SubReports.AddRange(RunFindings());

            return pr_multi;
        }

        private PsReport RunTableReport()
        {
            // Produces one Enforce row, with the escaped local computer name and an empty HOST,
            // plus one row per detection server. Escaping keeps a quote in the computer name from
            // ending the SQL literal.
            string query = "select 'Enforce' SERVERTYPE, '" + Sql.EscapeValues(GetComputerName()) +
                "' ServerName_LT, '' HOST, VERSION from Sec610_DLPVersion union all" +
                " select 'Detection' SERVERTYPE, MONITORNAME ServerName_LT, HOST, DLPVERSION VERSION from Sec810_DetectionServerVersion";
            return RunSqlReport(query);
        }

        /// <summary>
        /// Lazy iterator: it yields nothing when the Enforce version cannot be read, when there are
        /// no detection servers, or when none is older. For example, Enforce 12.0 with detection
        /// servers 11.0 and 12.0 yields one finding, while all at 12.0 yields none.
        /// </summary>
        private IEnumerable<PsReport> RunFindings()
        {
            // no version in the DB, so no report generated
            SdVersion enforce_version = GetEnforceVersion();
            if (enforce_version == null)
                yield break;

            // no detection server is older than Enforce, so no report generated
            IEnumerable<SdVersion> detection_versions = GetDetectionVersions();
            if (detection_versions.TrueForAny(ver => ver.CompareTo(enforce_version) < 0) == false)
                yield break;

            // If one Detection version is less than one Enforce version, do the report
            yield return new PsReport_Findings
            {
                Finding = new PsDoc.Paragraph(LtString.Format("EnforceVersionEvalFinding_LT", "Enforce")),
                PotentialImpacts = new PsDoc.Paragraph(LtString.Format("EnforceVersionEvalImpact_LT", "Enforce")),
                Recommendation = new PsDoc.Paragraph(LtString.Format("EnforceVersionEvalRecommendation_LT", "Enforce"))
            };
        }

        /// <summary>
        /// Any failure while querying or parsing the version returns null, which suppresses the
        /// findings.
        /// </summary>
        private SdVersion GetEnforceVersion()
        {
            using (var sql = new Sql(Db, "Sec610_DLPVersion"))
            {
                try
                {
                    sql.AddField("VERSION");
                    var VERSION = sql.ExecuteScalar<string>();
                    return new SdVersion(SdVersion.Type.Product, VERSION);
                }
                catch
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Lazy iterator: rows whose version cannot be parsed are skipped, and the Sql is disposed
        /// only when enumeration ends or is abandoned.
        /// </summary>
        private IEnumerable<SdVersion> GetDetectionVersions()
        {
            using (var sql = new Sql(Db, "Sec810_DetectionServerVersion"))
            {
                sql.AddField("DLPVERSION");
                foreach (DataRow row in sql.ExecuteRows().Rows)
                {
                    SdVersion sdver = null;
                    try
                    {
                        var VERSION = row[0].ToString();
                        sdver = new SdVersion(SdVersion.Type.Product, VERSION);
                    }
                    catch
                    {
                    }

                    if (sdver != null)
                        yield return sdver;
                }
            }
        }
    }
}
