/*
 * Assembles an appendix bundle that is appended to the end of another report. RunReport gathers
 * five sub-reports in a fixed order: log retention, log table detail, detected threat information,
 * lockable settings, and groups to clients. Each one is flagged IsAppendix, and all but the last
 * are given the FlowDocument display. Log retention and groups to clients come from stored SQL
 * queries found through PsEpConsoleSql. The lockable-settings tables are built from the column
 * names of two database tables. The other two sub-reports hold only fixed text keys. The small
 * helpers at the bottom build the styled headers and lists that the sub-reports share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Db = Alvovio.Diag.Framework.Db;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Framework.PS;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// This class is not for displaying in the product calls. It is to be appending
    /// at the end of a report (a command document).
    /// </summary>
    public class RPS_Appendices : EPConsolePsReport
    {
        public override string Title { get { return ""; } }

        protected override PsReport RunReport()
        {
            // The order of the Add calls below sets the order in which the appendices appear
            // inside the collection.
            var report = new PsReport_Collection { IsAppendix = true };
            report.SubReports.Add(RunLogRetention());
            report.SubReports.Add(RunLogTableDetail());
            report.SubReports.Add(RunDetectedThreatInfo());
            report.SubReports.Add(RunLockableSettings());
            report.SubReports.Add(RunClientsToGroups());
            return report;
        }

        private PsReport RunLogRetention()
        {
            // This multi-report only groups the three SQL-backed sub-reports, and all explanatory
            // text is attached to those sub-reports.
            var report = new PsReport_MultiReport
            {
                Id = "AppxLogRetention",
                Title = "LogRetentionDataSheet_LT",
                Display = Alvovio.Diag.Framework.PsDoc.Display.FlowDocument,
                IsAppendix = true
            };
            // All three query reports are created and added before any text is attached, because
            // the paragraphs below are hung before or after a specific table. This places the text
            // between the tables rather than at the top of the appendix.
            var stats = RunSqlReport(PsEpConsoleSql.FindReportSql("LogRetentionStatus").Sql);
            var changes = RunSqlReport(PsEpConsoleSql.FindReportSql("LogRetentionChanges").Sql);
            var freqchanges = RunSqlReport(PsEpConsoleSql.FindReportSql("LogRetentionChanges2").Sql);
            report.SubReports.Add(stats);
            report.SubReports.Add(changes);
            report.SubReports.Add(freqchanges);
            
            // Log Report
            stats.ParagraphsBefore.Add(MakeHeader("LogTableConfigurationProcess_LT"));
            stats.AddParagraphBefore("EpConsoleLogRetention1a_LT");
            stats.AddParagraphBefore("EpConsoleLogRetention1b_LT");
            // Adds the four step keys in argument order as items of one list, directly after the
            // two intro paragraphs of the stats table.
            stats.ParagraphsBefore.Add(MakeNumberedList("EpConsoleLogRetentionStep1_LT", "EpConsoleLogRetentionStep2_LT",
                "EpConsoleLogRetentionStep3_LT", "EpConsoleLogRetentionStep4_LT"));
            stats.ParagraphsBefore.Add(MakeHeader("CollectedLogRetentionStatus_LT"));
            stats.AddParagraphBefore("EpConsoleLogRetention2a_LT");
            changes.ParagraphsBefore.Add(MakeHeader("RecommendedLogRetentionChanges_LT"));
            changes.AddParagraphBefore("EpConsoleLogRetention3a_LT");
            // The frequency-changes table is the only one with text both before and after it, so
            // its closing paragraph ends the whole log retention appendix.
            freqchanges.AddParagraphBefore("EpConsoleLogRetention3b_LT");
            freqchanges.AddParagraphAfter("EpConsoleLogRetention3c_LT");
            return report;
        }

        private PsReport RunLogTableDetail()
        {
            // Fixed text with no query: each log type gets a small header, and most get a bullet
            // list of the events it covers. The SCSA, traffic and packet sections are header only.
            var report = new PsReport_TextOnly
            {
                Id = "AppxLogTableDetail",
                Title = LtString.Format("XLogTableDetail_LT", "SEPM"),
                Display = Alvovio.Diag.Framework.PsDoc.Display.FlowDocument,
                IsAppendix = true
            };
            // server activity
            report.Paragraphs.Add(MakeSmallHeader("SystemServerActivityLogSettings_LT", " - ",
                LtString.Format("EpConsoleServerActivityLogDescription_LT", "SEPM")));
            // Follows the header added just above, because Paragraphs is filled strictly in call
            // order.
            report.Paragraphs.Add(MakeBulletList("RegistrationSucceeded_LT", "RegistrationFailed_LT",
                "ClientReconnected_LT", "ClientDisconnected_LT"));
            // audit
            report.Paragraphs.Add(MakeSmallHeader("AuditLogSettings_LT", " - ",
                LtString.Format("EpConsoleAuditLogDescription_LT", "SEPM")));
            report.Paragraphs.Add(MakeBulletList("EventTime_LT", "PolicyModified_LT", "DomainOrSite_LT", "Username_LT"));
            // admin
            report.Paragraphs.Add(MakeSmallHeader("EpConsoleClientControlLogDescriptionPart1_LT", " ", "EpConsoleClientControlLogDescriptionPart2_LT"));
            // Only two items are listed under the client control log header, unlike the three or
            // four listed for other logs.
            report.Paragraphs.Add(MakeBulletList("TamperProtection_LT","ApplicationControl_LT"));
            // sys adim
            report.Paragraphs.Add(MakeSmallHeader("EpConsoleSystemAdminLogDescriptionPart1_LT", " ", "EpConsoleSystemAdminLogDescriptionPart2_LT"));
            // The first two list entries are formatted through LtString with an argument, and the
            // third is passed as a plain key, as in the other lists.
            report.Paragraphs.Add(MakeBulletList(LtString.Format("XLogins_LT", "SEPM"), 
                LtString.Format("XUserAccounts_LT", "SEPM"), "SiteDomainConfigChanges_LT"));
            // SCSA
            report.Paragraphs.Add(MakeSmallHeader("EpConsoleSCSALogDescriptionPart1_LT", " ", "EpConsoleSCSALogDescriptionPart2_LT"));
            // client activity
            report.Paragraphs.Add(MakeSmallHeader("ClientActivityLogSettings_LT", " - ", "EpConsoleClientActivityLogDescription_LT"));
            // Lists the client activity event kinds.
            report.Paragraphs.Add(MakeBulletList("InstallationEvents_LT", "ConfigurationEvents_LT", "ServiceEvents_LT"));
            // client security
            report.Paragraphs.Add(MakeSmallHeader("ClientSecurityLogSettings_LT", " - ", "EpConsoleClientSecurityLogDescription_LT"));
            // Lists the client security log sources.
            report.Paragraphs.Add(MakeBulletList("Firewall_LT", "IPS_LT", "EpConsoleADC_LT"));
            // traffic
            report.Paragraphs.Add(MakeSmallHeader("ClientTrafficLogSettings_LT", " ", "EpConsoleClientTrafficLogDescription_LT"));
            // packet
            report.Paragraphs.Add(MakeSmallHeader("ClientPacketLogSettings_LT", " ", "EpConsoleClientPacketLogDescription_LT"));
            return report;
        }

        private PsReport RunDetectedThreatInfo()
        {
            var report = new PsReport_TextOnly
            {
                Id = "AppxDetectedThreatInfo",
                Title = "DetectedThreatInformation_LT",
                Display = Alvovio.Diag.Framework.PsDoc.Display.FlowDocument,
                IsAppendix = true
            };
            // An italic span made through LtString.Format is the first paragraph of the appendix,
            // ahead of the threat heading.
            report.Paragraphs.Add(new Span(LtString.Format("<{1}>", "DetectedThreatInformationPlaceholder_LT"))
            {
                Style = new FontStyle { Italic = true }
            });
            // The heading and the description that follows are both formatted with the same
            // detection name argument.
            report.Paragraphs.Add(MakeHeader(LtString.Format("XDetections_LT", "WS.Reputation.1")));
            report.AddParagraph(LtString.Format("WSReputation1Description_LT", "WS.Reputation.1"));
            // More information on Alvovio Insight
            report.Paragraphs.Add(new Paragraph()
            {
                Spans = {
                    LtString.Format("MoreInfoOnAlvovioInsight_LT", "Alvovio Insight"), "\r\n",
                    new Url{Uri = "http://www.vendor.example/reputation-based-security"}
                }
            });
            return report;
        }

        private PsReport RunLockableSettings()
        {
            var report = new PsReport_MultiReport
            {
                Id = "AppxLockableSettings",
                Title = "ListOfLockableAVPolicySettings_LT",
                Display = Alvovio.Diag.Framework.PsDoc.Display.FlowDocument,
                IsAppendix = true
            };
            // Each call builds one table from a database table's column names, and the first
            // argument becomes that table's bold title.
            report.SubReports.Add(GenerateLockSettingTable(LtString.Format("XLockableSettings_LT", "Auto-Protect"), 
                "SEPM_AvPolicyLocks"));
            report.SubReports.Add(GenerateLockSettingTable(LtString.Format("XLockableSettings_LT", "SONAR"),
                "SEPM_BASHPolicyLocks"));
            return report;
        }

        /// <summary>
        /// Builds an item/description table from a table's column list rather than its data. Every
        /// column except ID and Name becomes a row pairing the column name with a key made from the
        /// table name and column. For example, a column Foo in SEPM_AvPolicyLocks gives the row
        /// {"Foo", "SEPM_AvPolicyLocks_Foo_LT"}. If only ID and Name exist, the table has no rows.
        /// </summary>
        private PsReport GenerateLockSettingTable(string title, string tablename)
        {
            var rows = new List<object[]>();
            var names = Sql.GetColumnNames(Db, tablename);
            foreach (var col in names)
            {
                // Skip the ID field and the Name field
                if (col == "ID" || col == "Name") continue;
                // The key is derived by pattern, so every lockable column needs a matching entry
                // in this table_column_LT form.
                var desc = tablename + "_" + col + "_LT";
                rows.Add(new object[] {col, desc});
            }
            var report = new PsReport_WithTable
            {
                Table = new Table
                {
                    AlternateStyle = true,
                    Title = title,
                    DataSource = new FixedDataSource(
                        new[] { new DataSourceColumn("Item_LT"),
                        new DataSourceColumn("Description_LTHD") },
                        rows.ToArray())
                }
            };
            // Title was set from a string in the initializer, so its style can only be set
            // afterwards; this gives it bold 13-point text.
            report.Table.Title.Style = new FontStyle { Bold = true, Size = 13.0 };
            return report;
        }

        private PsReport RunClientsToGroups()
        {
            var title = "GroupsToNumberOfClients_LT";
            // RunSqlReport creates the report itself, so Id, Display and IsAppendix are set on the
            // returned object after the call instead of in an initializer.
            var report = RunSqlReport(PsEpConsoleSql.FindReportSql("GroupsToNumberOfClients").Sql, title);
            report.Id = "AppxClientsToGroups";
            report.Display = Alvovio.Diag.Framework.PsDoc.Display.FlowDocument;
            report.IsAppendix = true;
            return report;
        }

        #region private helpers

        /// <summary>
        /// A one-span paragraph in bold 14-point text, used for section headings in the appendices.
        /// </summary>
        private Paragraph MakeHeader(string text)
        {
            return new Paragraph
            {
                Spans = {
                    new Span(text) { Style = new FontStyle { Bold = true, Size = 14.0 } }
                }
            };
        }

        /// <summary>
        /// The first string becomes a bold span, and every further string is appended unstyled in
        /// order. For example, ("A", " - ", "B") gives bold A followed by plain " - " and "B".
        /// </summary>
        private Paragraph MakeSmallHeader(string text1, params string[] text2)
        {
            var p = new Paragraph
            {
                Spans = {
                    new Span(text1) { Style = new FontStyle { Bold = true } }
                }
            };
            foreach (var t in text2) p.Spans.Add(new Span(t));
            return p;
        }

        /// <summary>
        /// One ListItem per string in argument order; NoSpaceBefore keeps the list tight to the
        /// header before it.
        /// </summary>
        private TextElement MakeBulletList(params string[] items)
        {
            var list = new BulletList { NoSpaceBefore = true };
            foreach (var i in items) list.Items.Add(new ListItem(i));
            return list;
        }

        /// <summary>
        /// Fills a list the same way as MakeBulletList, with one ListItem per argument in order.
        /// </summary>
        private TextElement MakeNumberedList(params string[] items)
        {
            var list = new BulletList { NoSpaceBefore = true };
            foreach (var i in items) list.Items.Add(new ListItem(i));
            return list;
        }
        #endregion
    }
}
