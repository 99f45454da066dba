/*
 * Builds the site OS summary report: a parent report holding a collection-dates table and a
 * server-details table, with memory and disk-space graph reports nested under the server details.
 * The memory and drive sections first collect values from the local diagnostic data into
 * DataTables and insert them into Db. Only then do they run the stored SQL that feeds their tables
 * and bar graphs, so the inserts must come before the report calls. Enum members act as column
 * indexes for those tables. Each lookup helper returns an empty string, null or an untouched
 * column when its source data is absent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    // Server OS Summary
    public class RPS_SiteOSSummary : EPConsolePsReport
    {
        public override string Title
        {
            get { return LtString.Format("XSiteOSSummary_LT", "SEP"); }
        }

        /// <summary>
        /// Assembles the report tree; the memory and disk reports hang off the server-details table
        /// rather than the top-level report, so they render as its children.
        /// </summary>
        protected override PsReport RunReport()
        {
            var report = new PsReport_MultiReport();

            var collectionDatestable = RunCollectionDates();
            var serverDetailstable = RunServerDetails();

            report.SubReports.Add(collectionDatestable);
            report.SubReports.Add(serverDetailstable);

            // RunMemory and RunDiskSpace each write rows into Db before querying, so they are
            // called here, after the two SQL-only tables are built.
            serverDetailstable.SubReports.Add(RunMemory());
            serverDetailstable.SubReports.Add(RunDiskSpace());

            return report;
        }

        /// <summary>
        /// Runs the stored collection-dates SQL with no table key and a formatted description.
        /// </summary>
        private PsReport RunCollectionDates()
        {
            PsReport_WithTable table;
            string descriptionLt = LtString.Format("SEPSiteOSSummaryText_LT", "SEP");
           
            table = RunSqlReport(
                PsEpConsoleSql.FindReportSql("SemSite_ServerDetails.CollectionDates").Sql,
                null,
                descriptionLt);

            return table;
        }

        /// <summary>
        /// Unlike RunCollectionDates, this passes the raw key constant rather than a string
        /// formatted through LtString.
        /// </summary>
        private PsReport RunServerDetails()
        {
            PsReport_WithTable table;
            const string commentLt = "SEPSiteOSSummaryText2_LT";

            table = RunSqlReport(
                PsEpConsoleSql.FindReportSql("SemSite_ServerDetails.ServerTable").Sql,
                null,
                commentLt);

            return table;
        }

        private PsReport RunMemory()
        {
            // Builds an empty table named SEPM_ServerDetails from the DetailsColumns enum, fills
            // its single row and inserts it into Db. This happens before the bar-graph report
            // below, which is given the same table name.
            DataTable dataTable = CreateTable.FromEnum<DetailsColumns>("SEPM_ServerDetails");
            UpdateDetails(dataTable);
            dataTable.Insert(Db);

            PsReport_WithGraph report;
            const string title = "Memory_LT";
            string description =
                LtString.Format("SEPSiteMemorySummaryText1_LT", "Alvovio Endpoint Protection");
            const string tableKeyName = "SystemMemory_LT";
            string graphSql = PsEpConsoleSql.FindReportSql("SemSite_ServerDetails.MemoryChart").Sql;

            // Passes the table SQL, graph SQL, title, table key, description, a null argument and
            // the SEPM_ServerDetails table name; the returned report is then restyled below.
            report = RunBarGraphSqlReport(
                PsEpConsoleSql.FindReportSql("SemSite_ServerDetails.MemoryTable").Sql, graphSql,
                title,  tableKeyName,
                description, null,
                "SEPM_ServerDetails");

            // Adjust position and style of graph for this report
            report.GraphPosition = PsReport_WithGraph.Position.BELOW;
            // The graph may not be a BarGraph, so the cast is checked and orientation is changed
            // only when it is one.
            var barGraph = report.Graph as PsDoc.BarGraph;
            if (barGraph != null)
            {
                barGraph.GraphOrientation = PsDoc.BarGraph.Orientation.VERTICAL;
            }
            // Paragraph with note
            report.ParagraphsBefore.Add(new PsDoc.Paragraph
            {
                Spans =
                {
                    // Note:
                    new PsDoc.Span(LtString.Format("{1}: ", "Note_LT")){Style = new PsDoc.FontStyle(){Bold = true}},
                    new PsDoc.Span(LtString.Format("SEPSiteMemorySummaryText2_LT", "Alvovio Endpoint Protection Manager"))
                },
                KeepWithNext =  true,
            });
            // Second note paragraph; KeepWithNext on both paragraphs keeps them together with the
            // content that follows.
            report.ParagraphsBefore.Add(
                new PsDoc.Paragraph
                {
                    Spans =
                    {
                      new PsDoc.Span(LtString.Format("SEPSiteMemorySummaryText3_LT",
                          "Endpoint Protection")),
                      new PsDoc.Span("\r\n"), // force hard return and keep on same paragraph
                      new PsDoc.Url(){Uri = "http://docs.vendor.example/docs/TECH163829"}
                    },
                    KeepWithNext = true
                });
            
            return report;
        }

        /// <summary>
        /// Same collect, insert, then query sequence as RunMemory, using the SEPM_ServerDrives
        /// table built from DrivesColumns.
        /// </summary>
        private PsReport RunDiskSpace()
        {
            DataTable dt = CreateTable.FromEnum<DrivesColumns>("SEPM_ServerDrives");
            UpdateDrives(dt);
            dt.Insert(Db);

            PsReport_WithGraph report;
            const string title = "DiskSpace_LT";
            string description =
                LtString.Format("SEPSiteDiskSpaceSummaryText_LT", "Alvovio Endpoint Protection Manager");
            string tableKeyName = LtString.Format("SiteSEPMDriveInformation_LT", "SEPM");
            string graphSql = PsEpConsoleSql.FindReportSql("SemSite_ServerDrives.Chart").Sql;

            report = RunBarGraphSqlReport(
                PsEpConsoleSql.FindReportSql("SemSite_ServerDrives.Table").Sql, graphSql,
                title, tableKeyName,
                description, null,
                "SEPM_ServerDrives");

            // Unlike the memory report, the graph position is left at its default; only the bar
            // orientation is made vertical.
            var barGraph = report.Graph as PsDoc.BarGraph;
            if (barGraph != null)
            {
                barGraph.GraphOrientation = PsDoc.BarGraph.Orientation.VERTICAL;
            }
            report.AddParagraphBetween("SEPSiteDiskSpaceSummaryText2_LT");
            return report;
        }

        /// <summary>
        /// Member order defines column order: UpdateDrives indexes row cells with (int) casts of
        /// these members, so reordering or inserting a member shifts which value lands in which
        /// column.
        /// </summary>
        private enum DrivesColumns
        {
            ServerName,
            Name_LTH,
            Type_LTHD,
            Format_LTHD,
            BusType_LTHD,
            Label_LTH,
            /// <summary>
            /// GiB-typed numeric columns are paired with a preformatted string column for the same
            /// size, so each drive carries both a rounded number and display text.
            /// </summary>
            [FieldEnum(FieldType.IntegerGiB)  ]     TotalSizeGb,
            TotalSize_LTH,
            [FieldEnum(FieldType.IntegerGiB)  ]     AvailableFreeSpaceGb,
            AvailableFreeSpace_LTH,
        }

        /// <summary>
        /// Column layout for the single server-details row; as with DrivesColumns, the member order
        /// doubles as the cell index used in UpdateDetails, SetProcessor and SetMemory.
        /// </summary>
        private enum DetailsColumns
        {
            ServerName,
            [FieldEnum(FieldType.DateAndTime)]
            Collected,
            IPAddresses,
            OS,
            ComputerModel,
            Processor,
            ProcessorCountStr,
            [FieldEnum(FieldType.IntegerGiB)]
            RamGb,
            [FieldEnum(FieldType.IntegerGiB)]
            RamFreeGb,
            [FieldEnum(FieldType.IntegerGiB)]
            VMemGb,
            [FieldEnum(FieldType.IntegerGiB)]
            VMemFreeGb,
            SEPMDrive
        }

        #region Getting Diskdrives

        /// <summary>
        /// Adds one row per drive whose type is Fixed or Ram; every other drive type falls through
        /// the switch and is skipped.
        /// </summary>
        private void UpdateDrives(DataTable dt)
        {
            foreach (FsDrive drive in FsDrive.LookupList(Db))
            {
                switch (drive.DriveType)
                {
                    case DriveType.Fixed:
                    case DriveType.Ram:
                        DataRow row = dt.NewRow();
                        // The server name is read again for each drive row, so every row carries
                        // the same ComputerName value.
                        row[(int)DrivesColumns.ServerName] = SdVar.Get<string>(Db, "ComputerName");

                        row[(int)DrivesColumns.Name_LTH] = drive.Name;
                        row[(int)DrivesColumns.Type_LTHD] = drive.DriveTypeStr;
                        row[(int)DrivesColumns.Format_LTHD] = drive.FormatType.BuildLT();
                        row[(int)DrivesColumns.BusType_LTHD] = drive.BusType.BuildLT();
                        row[(int)DrivesColumns.Label_LTH] = drive.Label;
                        // Sizes are stored rounded to a tenth of a GiB via SdMath.RoundToTenthGiB,
                        // while the neighbouring string columns keep the drive's own formatted
                        // text.
                        row[(int)DrivesColumns.TotalSizeGb] = SdMath.RoundToTenthGiB(drive.TotalSizeI);
                        row[(int)DrivesColumns.TotalSize_LTH] = drive.TotalSizeStr;
                        row[(int)DrivesColumns.AvailableFreeSpaceGb] = SdMath.RoundToTenthGiB(drive.AvailFreeSpaceI);
                        row[(int)DrivesColumns.AvailableFreeSpace_LTH] = drive.AvailFreeSpaceStr;
                        dt.Rows.Add(row);
                        break;
                }
            }
        }
        #endregion
        #region Getting Details

        /// <summary>
        /// Produces exactly one row. It is added to the table before the remaining cells are set,
        /// which works because the code keeps writing to the same DataRow object after Rows.Add.
        /// </summary>
        private void UpdateDetails(DataTable dt)
        {
            DataRow row = dt.NewRow();
            row[(int)DetailsColumns.ServerName] = SdVar.Get<string>(Db, "ComputerName");
            dt.Rows.Add(row);

            // Collected stays null when no creation date was recorded.
            row[(int)DetailsColumns.Collected] = GetCollectionTime(Db);
            row[(int)DetailsColumns.ComputerModel] = GetComputerModel(Db);
            row[(int)DetailsColumns.IPAddresses] = GetAllIPAddressesDelimited(Db);
            row[(int)DetailsColumns.OS] = GetOsName(Db);
            row[(int)DetailsColumns.SEPMDrive] = GetSEPMDrive(Db);
            // SetProcessor and SetMemory return early on missing data, leaving their columns unset
            // in that case.
            SetProcessor(Db, row);
            SetMemory(Db, row);
        }

        /// <summary>
        /// Returns the OS name of the system record looked up for the execution directory, or an
        /// empty string when none is found.
        /// </summary>
        protected string GetOsName(Db db)
        {
            SdSystem os = SdSystem.Lookup(db, App.Current.ExecutionDir);
            return (os != null) ? os.Name : string.Empty;
        }

        private string GetSEPMDrive(Db db)
        {
            // I will not use the FsDrives table here because that doesnt tell us where the root is
            // Rather than write new SQL, I'll use what is already in FsRegMap 
            try
            {
                // Path.GetPathRoot turns a folder such as D:\Apps\Console into D:\, which is the
                // value stored in the SEPMDrive column.
                string path = FsRegMap.GetPath(db, "EPConsole.Folder.TargetDir");
                
                // I wont get the rooth from the registry key itself because it can be blank.
                return Path.GetPathRoot(path);
            }
            catch
            {
                // can't reliably know the drive letter
                return "";
            }
        }
        protected string GetComputerModel(Db db)
        {
            SdSystem os = SdSystem.Lookup(db, App.Current.ExecutionDir);
            return (os != null) ? os.Model : string.Empty;
        }

        /// <summary>
        /// DateTime.MinValue serves as the default for a missing variable and is mapped to null, so
        /// the DateAndTime column gets no value instead of year 1.
        /// </summary>
        protected DateTime? GetCollectionTime(Db db)
        {
            DateTime collection = DbVar.Get(db, "DateCreated.Sd", DateTime.MinValue);
            return (collection == DateTime.MinValue) ? null : (DateTime?)collection;
        }

        protected string GetAllIPAddressesDelimited(Db db)
        {
            StringBuilder bldr;
            try
            {
                bldr = new StringBuilder();
                // Only addresses stored with the IpExemplar type are read.
                foreach (NicIp ip in NicIp.LookupList(db,
                    new SqlWhere().And(NicIpTbl.TypeI, SqlWhere.Operator.EQUALS, (int)NicAddrType.IpExemplar)))
                {
                    if (ip.Address != "127.0.0.1" && ip.Address != "::1" && !ip.Address.StartsWith("fe80:"))
                    {
                        bldr.AppendDelimited(ip.Address, ", ");
                    }
                }
            }
            catch
            {
                // Any failure during lookup or building discards whatever was collected and yields
                // an empty string.
                return "";
            }
            return bldr.ToString();
        }

        private void SetProcessor(Db db, DataRow row)
        {
            // Only the first CPU model entry is used; a null or empty list leaves both processor
            // columns unset.
            List<CpuModelInfo> cpuModels = CpuModelInfo.LookupAll(db);
            if (cpuModels == null || cpuModels.Count == 0)
                return;

            row[(int) DetailsColumns.Processor] = cpuModels[0].Model;
            // The processor count text comes from the Description.Cpu variable, defaulting to an
            // empty string.
            row[(int) DetailsColumns.ProcessorCountStr] = DbVar.Get(db, "Description.Cpu", "");
        }

        private void SetMemory(Db db, DataRow row)
        {
            Memory mem = Memory.Lookup(db, App.Current.ExecutionDir);
            // A missing memory record leaves all four memory columns unset.
            if (mem == null)
                return;

            // Physical and virtual totals and free amounts are each rounded to a tenth of a GiB.
            row[(int)DetailsColumns.RamGb] = SdMath.RoundToTenthGiB(mem.TotalPhys);
            row[(int)DetailsColumns.RamFreeGb] = SdMath.RoundToTenthGiB(mem.AvailPhys);
            row[(int)DetailsColumns.VMemGb] = SdMath.RoundToTenthGiB(mem.TotalVirtual);
            row[(int)DetailsColumns.VMemFreeGb] = SdMath.RoundToTenthGiB(mem.AvailVirtual);
        }
        #endregion
    }
}
