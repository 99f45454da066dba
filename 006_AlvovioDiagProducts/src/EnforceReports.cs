using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    // Detection Server hardware compared with the recommended values
    public class RPS_DetectionOSHardware : EnforcePsReport
    {
        protected const double _RequiredCpuSpeedGhz = 3.0;
        protected const int _RequiredCpuCores = 4;
        protected const int _RequiredRAMGB = 16;

        public override string Title
        {
            get { return LtString.Format("HeaderXServers_LT", "Detection"); }
        }

        protected PsReport_WithGraph RunBaseReport()
        {
            string description = LtString.Format("DetectionOSHardwareInfoText_LT", "Enforce", "Alvovio DLP");
            string header = LtString.Format("HeaderXServerHardware_LT", "Detection");
            // The recommended row is appended to the graph data so it appears as a bar next to
            // each server. The constants are concatenated into the SQL as numbers, so each must
            // format as a valid SQL literal.
            PsReport_WithGraph report = RunBarGraphSqlReport("SELECT ServerName, OS, Processor, ProcessorSpeedGHz, ProcessorCount, RamGb AS 'RAM (GB)' FROM DetectionInfo ORDER BY ServerName",
                "SELECT * FROM (SELECT ServerName AS ServerName_LTHD, ProcessorSpeedGHz, ProcessorCount, RamGb AS 'RAM (GB)' FROM DetectionInfo ORDER BY ServerName) UNION ALL SELECT 'Recommended_LT' ServerName_LTHD, " + _RequiredCpuSpeedGhz + " ProcessorSpeedGHz, " + _RequiredCpuCores + " ProcessorCount, " + _RequiredRAMGB + " 'RAM (GB)'",
                null, header, description, null, null);
            // The graph is placed above the table.
            report.GraphPosition = PsReport_WithGraph.Position.BeforeTable;
            return report;
        }
        protected override PsReport RunReport()
        {
            return RunBaseReport();
        }
    }
} 
namespace Alvovio.Diag.Products
{
    // Detection Server policy groups
    public class RPS_DetectionPolicyGroups : EnforcePsReport
    {
        public override string Title
        {
            get { return "HeaderPolicyGroups_LT"; }
        }
        
        protected override PsReport RunReport()
        {
            PsReport_TextOnly report = new PsReport_TextOnly();
            report.SubReports.Add(RunAllServersReport());
            report.SubReports.Add(RunSpecificServersReport());
            report.SubReports.Add(RunSpecificScanTargetsReport());
            return report;
        }
 
        private PsReport RunAllServersReport()
        {
            string subtitle = "SubHeaderPolicyGroupsAll_LT";
            string desc = "PolicyGroupsAllText_LT";
            string sqltable = "Sec831_PoliciesAssignedAllServers";
            Dictionary<string, string> column_rename = new Dictionary<string, string>();
            column_rename.Add("POLICYGROUPNAME", "SubHeaderPolicyGroupsAll_LT");
            return RunTableReport(sqltable, subtitle, desc, null, column_rename);
        }
 
        private PsReport RunSpecificServersReport()
        {
            string subtitle = "SubHeaderPolicyGroupsSpecific_LT";
            string sqltable = "Sec832_PoliciesAssignedtoSpecificServers";
            Dictionary<string, string> column_rename = new Dictionary<string, string>();
            column_rename.Add("MONITORNAME", "DetectionServerName_LT");
            column_rename.Add("POLICYGROUPNAME", "HeaderPolicyGroups_LT");
            return RunTableReport(sqltable, subtitle, null, null, column_rename);
        }
 
        private PsReport RunSpecificScanTargetsReport()
        {
            string subtitle = "SubHeaderPolicyGroupsTargets_LT";
            PsReport_WithTable report = RunSqlReport("SELECT SCANTARGETNAME, POLICYGROUPNAME as HeaderPolicyGroups_LT FROM Sec833_PoliciesAssignedtoSpecificScanTargets",
                subtitle, null, null, null);
            // This paragraph follows the scan-target table, which is the last of the three
            // sub-reports.
            report.AddParagraphAfter("DLPPolicyGroupsAppendixReference_LT", PsDoc.Translate.Default);
            return report;
        }
    }
} 
namespace Alvovio.Diag.Products
{
    // Detection Server type
    public class RPS_DetectionServerType : EnforcePsReport
    {
        public override string Title
        {
            get { return "SubHeaderDetectionServerType_LT"; }
        }

        protected override PsReport RunReport()
        {
            string desc = "DetectionServerTypeText_LT";
            // The CHANNELS heading is a translation format with a value placeholder. The LEFT JOIN
            // keeps servers that have no version row, and their product name is then null.
            return RunSqlReport("Select a.MONITORNAME as DetectionServerName_LT, b.INSTALLED_MODULES as ProductName_LT, a.CHANNELS as '| BoxMonitor.Channels {1}|Value_LT' from Sec820_BoxMonitorChannels a LEFT JOIN Sec810_DetectionServerVersion b ON b.MONITORNAME = a.MONITORNAME",
                null, desc, null, null);
        }
    }
} 
namespace Alvovio.Diag.Products
{
    public class RPS_DetectionTop10 : EnforcePsReport
    {
        public override string Title
        {
            get { return ""; }
        }

        protected override PsReport RunReport()
        {
            PsReport_Collection report = new PsReport_Collection();
            report.SubReports.Add(RunErrors());
            report.SubReports.Add(RunWarnings());
            report.SubReports.Add(RunIncidentsByServer());
            report.SubReports.Add(RunViolatedPolicies());
            report.SubReports.Add(RunAgentsOffline());
            return report;
        }

        private PsReport RunErrors()
        {
            PsReport_MultiReport report = new PsReport_MultiReport();
            report.Title = "HeaderTop10DetectionSystemErrors_LT";
            string sqltable = "Sec1120_SystemErrorsDetection30days_old";
            UpdateEventRanks(sqltable);
            // The 90 in the subtitle corresponds to the 3 passed below as the month limit. Both
            // must be changed together.
            string subtitle = LtString.Format("SubHeaderTop10DetectionErrorsLastNDays_LT", 90);
            report.SubReports.Add(RunPieChartSqlReport(GetTop10TableSql(sqltable, 3), GetTop10GraphSql(sqltable, 3), null, subtitle, null, subtitle, null));
            return report;
        }

        private PsReport RunWarnings()
        {
            PsReport_MultiReport report = new PsReport_MultiReport();
            report.Title = "HeaderTop10DetectionSystemWarnings_LT";
            string sqltable = "Sec1130_SystemWarningsDetection30days_old";
            UpdateEventRanks(sqltable);
            string subtitle = LtString.Format("SubHeaderTop10DetectionWarningsLastNDays_LT", 90);
            report.SubReports.Add(RunPieChartSqlReport(GetTop10TableSql(sqltable, 3), GetTop10GraphSql(sqltable, 3), null, subtitle, null, subtitle, null));
            return report;
        }

        /// <summary>
        /// The top 10 data tables as includes a "RANK" column. This method is used to
        /// update that field.
        /// </summary>
        /// <param name="sqltable">The data table to read and update</param>
        private void UpdateEventRanks(string sqltable)
        {
            // Ranks must be cleared before re-ranking. Any row outside the current top 10 of every
            // monitor keeps the marker 'a', and the top 10 queries exclude it with RANK != 'a'.
            // Without this step, rows ranked on an earlier run would still be reported.
            ClearEventRanks(sqltable);
            foreach(string monitor in GetMonitorNames(sqltable))
            {
                int rank = 0;
                // Ranks start again at 0 for each monitor, so every monitor gets its own top 10
                // (ranks 0 to 9). The rank follows the descending COUNT order of GetTop10Events.
                foreach (object[] row in GetTop10Events(sqltable, monitor))
                {
                    UpdateEventRank(sqltable, row, rank);
                    rank++;
                }
            }
        }

        /// <summary>
        /// Initialize the rank from the Top10 data table to zero to indicate
        /// it is not part of the top10 anymore.
        /// </summary>
        /// <param name="sqltable">The data table name to clear</param>
        private void ClearEventRanks(string sqltable)
        {
            // An update with no Where clause sets RANK to 'a' on every row of the table.
            using (Sql sql = new Sql(Db, sqltable)) 
            {
                sql.AddField("RANK", "a");
                sql.Update();
            }
        }


        /// <summary>
        /// Read all of the different monitor names in the Top10 data table.
        /// This is used because top10 is done iterating (to a max of 10) on
        /// each monitor name
        /// </summary>
        /// <param name="sqltable">The data table to read</param>
        private IEnumerable<string> GetMonitorNames(string sqltable)
        {
            using (Sql sql = new Sql(Db, sqltable))
            {
                sql.AddField("MONITORNAME");
                foreach (DataRow row in sql.ExecuteRows().Rows)
                {
                    yield return row[0].ToString();
                }
            }
        }

        /// Key fields of the top 10 data tables.
        /// Order here should exactly match the columns selected
        /// in GetTop10Events
        private static string[] table_fields = new string[]
        {
            "MONITORNAME", "EVENTCODE", "PARAM1", "PARAM2", "AGE"
        };

        /// <summary>
        /// Read records from the specified top 10 data tables, up to a max of 10 entries. This is 
        /// use to update the RANK of all MonitorName entries so the top10 section can properly
        /// be ranked for each monitor.
        /// </summary>
        /// <param name="sqltable">The data table to read</param>
        /// <param name="monitor">Specific monitor record to enumerate over</param>
        private IEnumerable<object[]> GetTop10Events(string sqltable, string monitor)
        {
            using (Sql sql = new Sql(Db, sqltable))
            {
                // The row values are grouped by the same five columns as table_fields and in the
                // same order. UpdateEventRank matches these values by position, so changing the
                // select list breaks the rank update. The monitor name is escaped because it is
                // embedded in the SQL text.
                sql.SelectStr = "SELECT MONITORNAME, EVENTCODE, PARAM1, PARAM2, AGE, SUM(EVENTCOUNT) COUNT FROM " + sqltable + " WHERE MONITORNAME = '" + SqlInst.EscapeValues(monitor) + "' GROUP BY MONITORNAME, EVENTCODE, PARAM1, PARAM2, AGE ORDER BY COUNT DESC";
                // Only the 10 highest-count groups per monitor are read. A monitor with fewer
                // groups simply ranks fewer rows.
                foreach (DataRow row in sql.ExecuteRows(10).Rows)
                {
                    yield return row.ItemArray;
                }
            }
        }

        /// <summary>
        /// Set the rank value of the specified record to the specified rank
        /// </summary>
        /// <param name="sqltable">The data table to update</param>
        /// <param name="row">The row data that was retrieved as the top records (contains key ordering)</param>
        /// <param name="rank">This will range from 0 to 9 so we can rank top records 1-10</param>
        private void UpdateEventRank(string sqltable, object[] row, int rank)
        {
            // Rows that do not carry all five key columns are skipped, so a partial key can never
            // widen the update to unrelated rows.
            if (row.Length >= 5)
            {
                using (Sql sql = new Sql(Db, sqltable))
                {
                    sql.AddField("RANK", rank.ToString());

                    // The loop stops at the shorter of the row and the key list. The trailing
                    // COUNT column of the row is therefore never used as a filter.
                    for(int i = 0; i < row.Length && i < table_fields.Length; i++)
                    {
                        // Every stored row that shares the grouped key receives the same rank,
                        // because the event counts were summed across those rows.
                        sql.Where.And(table_fields[i], SqlWhere.Operator.EqualTo, row[i]);
                    }
                    sql.Update();
                }
            }
        }

        /// <summary>
        /// Retrieve a table of all events by monitorName grouped by EventCode, but not aged greater than specified months
        /// </summary>
        /// <param name="table">Table to read data from</param>
        /// <param name="months">Maximum age of the data to read</param>
        /// <param name="by_monitorname">Should the data be sorted by MonitorName or EventName</param>
        private string GetTop10TableSql(string table, int months, bool by_monitorname = false)
        {
            // Months are capped at 9. AGE is compared with a strict less-than, so passing 3 keeps
            // ages 0 to 2. The by_monitorname argument has no effect on the result.
            months = Math.Min(months, 9);
            // Builds a translatable event name of the form '|
            // DLPPsEventCode_<code>_LT|param1|param2'. Because the name includes PARAM1 and
            // PARAM2, one event code can appear as several rows per server.
            return "Select MONITORNAME AS ServerName_LT, SUM(EVENTCOUNT) EVENTCOUNT, EVENTCODE, '| DLPPsEventCode_' || EVENTCODE" +
                " || '_LT|' || PARAM1 || '|' || PARAM2 as EVENTNAME_LTHD from " + table + " where AGE < " + months + " and RANK != 'a'" +
                " group by MONITORNAME, EVENTCODE, EVENTNAME_LTHD order by MONITORNAME, EVENTCOUNT desc";
        }

        /// <summary>
        /// Get a SQL statement to retrieve the 10 most frequent event codes over all monitors
        /// </summary>
        /// <param name="table">Table to read data from</param>
        /// <param name="months">Maximum age of the data to read</param>
        /// <param name="by_monitorname">Should the data be sorted by MonitorName or EventName</param>
        private string GetTop10GraphSql(string table, int months, bool by_monitorname = false)
        {
            months = Math.Min(months, 9);
            // Groups across all monitors by event code only, so the chart shows the 10 most
            // frequent codes overall. Only rows ranked in some monitor's top 10 are counted.
            return "Select EVENTCODE, SUM(EVENTCOUNT) EVENTCOUNT from " + table + " where AGE < " + months + " and RANK != 'a'" +
                " group by EVENTCODE order by EVENTCOUNT desc LIMIT 10";
        }

        /// <summary>
        /// Retrieve a table of all events by monitorName grouped by EventCode, but not aged greater than specified days
        /// </summary>
        /// <param name="title">Title format taking the number of days</param>
        /// <param name="table">Table to read data from</param>
        /// <param name="days">Maximum age of the data to read</param>
        private PsReport RunTop10TableReport(string title, string table, int days)
        {
            string description = LtString.Format(title, days);
            // Days are converted to months by integer division. For example, 90 days gives 3, and
            // 29 days gives 0, which matches no rows because AGE < 0.
            return RunSqlReport(GetTop10TableSql(table, days / 30), null, null, description, null);
        }

        private PsReport RunIncidentsByServer()
        {
            string description = "HeaderTotalIncidents_LT";
            return RunPieChartSqlReport("select MONITORNAME AS ServerName_LT, NUM_INCIDENTS from Sec1140_TotalIncidentsbyDetectionServer", null, description, null, null, null, null);
        }

        private PsReport RunViolatedPolicies()
        {
            string description = "HeaderTop10DetectionPoliciesViolated_LT";
            return RunSqlReport("select MONITORNAME AS ServerName_LT, POLICYNAME, NUM_INCIDENTS FROM Sec1150_Top10PoliciesViolatedbyDetectionServer30days",
                description, null, null, null);
        }

        private PsReport RunAgentsOffline()
        {
            string description = "SubHeaderAgentsOffline_LT";
            return RunSqlReport("select MONITORNAME AS ServerName_LT, AGENTNAME, LASTCONNECTIONTIME from Sec1160_AgentsOfflineGreaterThan30Days", description, null, null, null);
        }

    }
} 
namespace Alvovio.Diag.Products
{
    public class RPS_DetectionVersionInformation : EnforcePsReport
    {
        public override string Title
        {
            get { return "SubHeaderDetectionServer_LT"; }
        }

        protected override PsReport RunReport()
        {
            string description = "DetectionServerText_LT";
            return RunSqlReport("Select MONITORNAME as 'DetectionServerName_LT', HOST as HostName_LT, DLPVERSION as Version_LT from Sec810_DetectionServerVersion",
                null, description, null, null);
        }
    }
} 
namespace Alvovio.Diag.Products
{
    // Appendix listing the detection servers to collect additional data from
    public class RPS_EnforceCollectAdditionalData : EnforcePsReport
    {
        public override string Title
        {
            get { return "DetectionServersAdditionalDataCaps_LT"; }
        }

        protected override PsReport RunReport()
        {
            string desc = "CollectFromDetectionServers_LT";
            // The 'Local Endpoint' entry is excluded from the list of servers to collect from.
            PsReport_WithTable report = RunSqlReport("select MONITORNAME, HOST, DLPVERSION from Sec810_DetectionServerVersion where MonitorName != 'Local Endpoint'", null, desc, null, null);
            report.Display = PsDoc.Display.Appendix;
            return report;
        }
    }
} 
namespace Alvovio.Diag.Products
{
    // Custom Attribute Lookup Settings
    public class RPS_EnforceCustomAttributeLookupSettings : EnforcePsReport
    {
        public override string Title
        {
            get { return "CustomAttributeLookupSettings_LT"; }
        }

        protected override PsReport RunReport()
        {
            PsReport_TextOnly report = new PsReport_TextOnly();
            report.AddParagraph(LtString.Format("CustomAttributeLookupSettingsText1_LT", "Enforce"), PsDoc.Translate.Default);

            BulletList bulletList = new BulletList("CustomAttributeLookupSettingsText2_LT",
                new ListItem("CustomAttributeLookupSettingsBullet1_LT", PsDoc.Translate.Default),
                new ListItem("CustomAttributeLookupSettingsBullet2_LT", PsDoc.Translate.Default),
                new ListItem("CustomAttributeLookupSettingsBullet3_LT", PsDoc.Translate.Default),
                new ListItem("CustomAttributeLookupSettingsBullet4_LT", PsDoc.Translate.Default),
                new ListItem("CustomAttributeLookupSettingsBullet5_LT", PsDoc.Translate.Default));
            report.Paragraphs.Add(bulletList);

            report.AddParagraph(LtString.Format("CustomAttributeLookupSettingsText3_LT", "Enforce", "$sender-email$", "$file-owner$", "$endpoint-user-name$"), PsDoc.Translate.Default);

            Paragraph para = new Paragraph("CustomAttributeLookupSettingsText4_LT", PsDoc.Translate.Default);
            para.Spans.Add(new Span(" ", PsDoc.Translate.Default0));
            // Renders as "Appendix A" and is joined to the preceding text with a space and a
            // trailing period. The Default0 spans are not translated.
            para.Spans.Add(new Span(LtString.Format("{1} {2}", "Appendix_LT", "A"), PsDoc.Translate.Default));
            para.Spans.Add(new Span(".", PsDoc.Translate.Default0));
            report.Paragraphs.Add(para);

            return report;
        }
    }
} 
namespace Alvovio.Diag.Products
{
    // Custom Attribute Lookup Settings appendix
    public class RPS_Appendix_AttributeLookupSettings : EnforcePsReport
    {
        public override string Title
        {
            get { return "SubHeaderAttributeLookupSettings_LT"; }
        }

        protected override PsReport RunReport()
        {
            PsReport_WithTable report = RunTableReport("Sec640_ActiveAttributeLookups", null, null, null, null);
            // Marks this table for the appendix rather than the main body.
            report.IsAppendix = true;
            return report;
        }
    }
} 
namespace Alvovio.Diag.Products
{
    // Hardware listed here refers to Enforce Server hardware
    public class RPS_EnforceOSHardware : EnforcePsReport
    {
        protected const double _RequiredCpuSpeedGhz = 3.0;
        protected const int _RequiredCpuCores = 4;
        protected const int _RequiredRAMGB = 16;

        public override string Title
        {
            get { return LtString.Format("HeaderXServer_LT", "Enforce"); }
        }

        protected PsReport_WithGraph RunBaseReport(bool include_recommended_values = false)
        {
            PsReport_WithGraph report = new PsReport_WithGraph();

            // Get current system info
            string computerName = GetComputerName();
            string osType = GetOsName();
            double speed = 0.0;
            int count = 0;
            string cpu = GetCPUInfo(out speed, out count);
            int ram = GetTotalRam();

            // Add Enforce hardware information to table
            object[][] table_source = null;
            // The column order must match the DataSourceColumn list below: name, OS, processor,
            // speed, cores, RAM.
            object[] current = new object[] { computerName, osType, cpu, speed, count, ram };
            if(include_recommended_values)
            {
                // Empty OS and processor cells keep the recommended row aligned with the six table
                // columns.
                object[] recommended = new object[] { "Recommended_LT", "", "", _RequiredCpuSpeedGhz, _RequiredCpuCores, _RequiredRAMGB };
                table_source = new object[][] { recommended, current };
            }
            else
            {
                table_source = new object[][] { current };
            }
            report.Table = new PsDoc.Table()
            {
                AlternateStyle = true,
                DataSource = new FixedDataSource(new DataSourceColumn[]
                {
                    new DataSourceColumn("ServerName_LT", PsDoc.Translate.Default){ TranslateCellsInColumn = PsDoc.Translate.Default},
                    new DataSourceColumn("OS_LT"),
                    new DataSourceColumn("Processor_LT"),
                    new DataSourceColumn("ProcessorSpeedGHz_LT"),
                    new DataSourceColumn("ProcessorCount_LT"),
                    new DataSourceColumn("RAM (GB)")
                },
                 table_source)
            };
            report.Graph = new PsDoc.BarGraph()
            {
                DataSource = new FixedDataSource(new DataSourceColumn[]
                {
                    new DataSourceColumn{ TranslateCellsInColumn = PsDoc.Translate.Default},
                    new DataSourceColumn("ProcessorSpeedGHz_LT"),
                    new DataSourceColumn("ProcessorCount_LT"),
                    new DataSourceColumn("RAM (GB)")
                },
                    new object[][] {
                    new object[] { "Current_LT", speed, count, ram },
                    new object[] { "Recommended_LT", _RequiredCpuSpeedGhz, _RequiredCpuCores, _RequiredRAMGB }
                }
                )
            };

            return report;
        }

        protected override PsReport RunReport()
        {
            PsReport_WithGraph report = RunBaseReport();
            report.Graph.Title = LtString.Format("HeaderXServerHardware_LT", "Enforce");
            // Explain versioning information and how this relates to patching
            report.AddParagraphBefore(LtString.Format("EnforceVersionText1_LT", "Alvovio Data Loss Prevention Enforce", "Enforce"), PsDoc.Translate.Default);
            report.AddParagraphBefore(LtString.Format("EnforceVersionText2_LT", "Enforce"), PsDoc.Translate.Default);
            report.ParagraphsBefore.Add(new BulletList()
            {
                AddItems = new List<ListItem>()
                {
                    new ListItem("EnforceVersionBullet1_LT", PsDoc.Translate.Default),
                    new ListItem("EnforceVersionBullet2_LT", PsDoc.Translate.Default),
                    new ListItem("EnforceVersionBullet3_LT", PsDoc.Translate.Default),
                    new ListItem("EnforceVersionBullet4_LT", PsDoc.Translate.Default),
                    new ListItem("EnforceVersionBullet5_LT", PsDoc.Translate.Default),
                }
            });

            return report;
        }

        /// <summary>
        /// Load the SdSystem table and look up the full OS name.
        /// </summary>
        protected string GetOsName()
        {
            // When no system record is found, the OS is shown as an empty string.
            SdSystem sdsys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            if (sdsys != null)
                return sdsys.ProductName;
            else
                return "";
        }

        /// <summary>
        /// Load the Processor information from the database
        /// </summary>
        protected string GetCPUInfo(out double speed, out int count)
        {
            // The reported count is the number of cores, not physical sockets.
            count = CpuInfo.CountCores(Db);
            // Only the first CPU model is reported
            foreach (CpuModelInfo mi in CpuModelInfo.LookupAll(Db))
            {
                // Rounds MHz to the nearest 100 MHz before converting to GHz, using integer
                // division when MHz is an integer type. For example, 2893 MHz gives (2943 / 100) =
                // 29, then 29 / 10.0 = 2.9 GHz. The division by 10.0 keeps one decimal place.
                speed = ((mi.MHz + 50) / 100) / 10.0;
                return mi.Model;
            }
            // With no CPU model recorded, the speed is 0 and the model is an empty string.
            speed = 0;
            return "";
        }

        /// <summary>
        /// Load the Memory Status information from the database
        /// </summary>
        protected int GetTotalRam()
        {
            // The product 1024 * 1024 * 1024 fits in an int, so it does not overflow before it is
            // widened to ulong.
            ulong GB = 1024 * 1024 * 1024;
            int ram = 0;
            // Round to the nearest GB so that memory just below a full GB is not reported one GB short.
            Memory mem = DbVarClass<Memory>.Lookup(Db, App.Current.ExecutionDir);
            // Adding half a GB before the integer division rounds to the nearest whole GB. For
            // example, 16.4 GB of physical memory gives 16, and 15.6 GB gives 16. When no Memory
            // row is found, the RAM is reported as 0.
            if (mem != null)
                ram = (int)((mem.TotalPhys + (GB / 2)) / GB);
            return ram;
        }
    }
} 
namespace Alvovio.Diag.Products
{
    public class RPS_EnforcePolicies : EnforcePsReport
    {
        public override string Title
        {
            get { return "SubHeaderEnforcePolicies_LT"; }
        }

        protected override PsReport RunReport()
        {
            PsReport_MultiReport report = new PsReport_MultiReport();
            report.SubReports.Add(RunActivePolicyList());
            report.SubReports.Add(RunInactivePolicyList());
            return report;
        }

        private PsReport RunActivePolicyList()
        {
            string subtitle = "EnforcePolicies_LT";
            string desc = "EnforceActivePolicyList_LT";
            // The ALLMONITORSFLAG is mapped to translation keys, so the cells read Yes or No once
            // rendered.
            return RunSqlReport("SELECT POLICYGROUPNAME, POLICYNAME, CASE WHEN ALLMONITORSFLAG = 1 THEN 'Yes_LT' ELSE 'No_LT' END AS ALLMONITORSFLAG_LTHD" +
                " FROM Sec660_PolicyList WHERE ACTIVESTATUS = 'yes'", null, subtitle, desc, null);
        }

        private PsReport_WithTable RunInactivePolicyList()
        {
            string desc = "EnforceInActivePolicyList_LT";
            return RunSqlReport("SELECT POLICYGROUPNAME, POLICYNAME, CASE WHEN ALLMONITORSFLAG = 1 THEN 'Yes_LT' ELSE 'No_LT' END AS ALLMONITORSFLAG_LTHD" +
                " FROM Sec660_PolicyList WHERE ACTIVESTATUS = 'no'", null, null, desc, null);
        }
    }
} 
namespace Alvovio.Diag.Products
{
    public class RPS_EnforcePolicyGroups : EnforcePsReport
    {
        public override string Title
        {
            get { return "SubHeaderEnforcePolicyGroup_LT"; }
        }

        protected override PsReport RunReport()
        {
            string desc = "EnforcePolicyGroups_LT";
            return RunSqlReport("Select POLICYGROUPNAME, DESCRIPTION from Sec650_PolicyGroups",
                null, desc, null, null);
        }
    }
}
