/*
 * Merges other detection servers' saved reports into the enforce view's detector hardware data. On
 * construction it lists every detection server from the current database. It marks those whose
 * host matches a local non-loopback address, or is loopback, as the current report. The base merge
 * flow then uses FindReportForDb to match a report by IP and builds one DetectorHardware table. It
 * calls ImportData for each report, which adds a row of name and IP and fills the hardware columns
 * from that report's database. After merging, the enforce page is opened again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net3;
using Display = Alvovio.Diag.Framework.PsDoc.Display;

namespace Alvovio.Diag.Products
{
    internal class MergeDetectorReportsModel : MergeReportsModel<MergeDetectorReportsModel.DetectorSdbz>
    {
        /// <summary>
        /// Declaration order sets both the table's column order and the indices 0–9 written in
        /// Update, SetProcessor and SetMemory, so reordering must update those indices.
        /// </summary>
        private enum Column
        {
            ServerName,
            IpAddress,
            ComputerName,
            OS,
            Processor,
            ProcessorSpeedGHz,
            ProcessorCount,
            RamGb,
            RamUsedGb,
            RamFreeGb
        };

        internal class DetectorSdbz : MergeReportsModel.Report
        {
            public string Column1
            {
                get { return Name; }
            }

            public string Column2
            {
                get { return Ip; }
            }

            public string Ip { get; set; }

            public DetectorSdbz(string name, string ip)
                : base(name)
            {
                Ip = ip;
            }
        }

        /// <summary>
        /// ProcessorCount and RamGb become int columns, and the speed and the used and free RAM
        /// figures become double; any column in neither set is a string.
        /// </summary>
        private static readonly Set<Column> IntColumns = new Set<Column>
        {
            Column.ProcessorCount,
            Column.RamGb
        };

        private static readonly Set<Column> DoubleColumns = new Set<Column>
        {
            Column.ProcessorSpeedGHz,
            Column.RamUsedGb,
            Column.RamFreeGb
        };

        /// <summary>
        /// Reports is filled here, so the database is read as soon as the model is built.
        /// </summary>
        public MergeDetectorReportsModel()
        {
            ReadDetectorList();
        }

        public override string MergeReportsPageTitle
        {
            get { return "AddDetectorData_LT"; }
        }

        public override string SelectReportsPageHeader
        {
            get { return "SelectDetectorSdbz_LT"; }
        }

        public override string[] SelectReportsTableColumns
        {
            get { return new[] { "DlpDetectors_LT", "IPPROTO_IP_LT" }; }
        }

        public override string SelectReportsPageTitle
        {
            get { return "SelectDetectors_LT"; }
        }

        public override string SdbzDoesNotMatchPrompt
        {
            get { return "ReportDoesNotMatchAnyDetectionServer_LT"; }
        }

        public override string ReplaceSdbzPrompt
        {
            get { return "DLPPS_PromptReplaceDetector_LT"; }
        }

        /// <summary>
        /// The key must match the one ImportData looks up; the table itself is named DetectionInfo.
        /// </summary>
        public override Dictionary<string, DataTable> CreateDataTables()
        {
            return new Dictionary<string, DataTable> { { "DetectorHardware", CreateDataTable() } };
        }

        protected override void ImportData(Dictionary<string, DataTable> tables, DetectorSdbz report)
        {
            Update(tables["DetectorHardware"], report);
        }

        /// <summary>
        /// Returns to the enforce page whether or not the merge was canceled.
        /// </summary>
        public override void OnMergeComplete(bool was_canceled)
        {
            AppUi3.Current.Navigate(EnforcePsPage.Name, null);
        }

        public override Document ReloadDocument()
        {
            return EnforcePsPage.LoadPsDocument(Display.Detectors);
        }

        public override MergeReportsModel.Report FindReportForDb(Db db)
        {
            List<string> ips = GetIps(db);
            foreach (DetectorSdbz report in ReportsAsList)
            {
                if (ips.Contains(report.Ip)) return report;
            }

            return null;
        }

        private void ReadDetectorList()
        {
            using (var db = Help.Globals.UserSdb.Current.OpenDb())
            {
                List<string> ipaddresses = GetIps(db);
                const string cmd = "Select Monitorname, Host from Sec810_DetectionServerVersion";
                DataTable dataTable = Sql.ExecuteRows(db, cmd, DbException.Throw.Yes);
                foreach (DataRow row in dataTable.Rows)
                {
                    var detector = new DetectorSdbz(row.ItemArray[0].ToString(), row.ItemArray[1].ToString());

                    // A detector whose host is one of this machine's addresses, or loopback, is
                    // bound to the currently open report file instead of a separate file.
                    if (ipaddresses.Contains(detector.Ip) || detector.Ip == "127.0.0.1" || detector.Ip == "::1")
                    {
                        detector.File = Help.Globals.UserSdb.Current.Sdb.FileNameOriginal;
                        detector.IsCurrentSdbz = true;
                        detector.SdbFile = Help.Globals.UserSdb.Current.Sdb as Help.DC.SdbFile;
                    }
                    Reports.Add(detector);
                }
            }
        }

        private List<string> GetIps(Db db)
        {
            var ipaddresses = new List<string>();
            var ipSql = new Sql<NicIpTbl>(db);
            ipSql.AddField(NicIpTbl.Address_LTH);
            ipSql.Where.And(NicIpTbl.TypeI, SqlWhere.Operator.EqualTo, 3);
            // A DbException is swallowed and gives an empty list, so no detector then matches by
            // address.
            try
            {
                DataTable dataTable = ipSql.ExecuteRows();
                foreach (DataRow row in dataTable.Rows)
                {
                    var ipaddress = row.ItemArray[0].ToString();
                    if (ipaddress != "127.0.0.1" && ipaddress != "::1")
                    {
                        ipaddresses.Add(ipaddress);
                    }
                }
            }
            catch (DbException)
            {
            }

            return ipaddresses;
        }

        private DataTable CreateDataTable()
        {
            var dataTable = new DataTable("DetectionInfo");
            AddColumns(dataTable);
            return dataTable;
        }

        private void AddColumns(DataTable dataTable)
        {
            foreach (Column column in Enum.GetValues(typeof(Column)))
            {
                Type type = typeof(string);

                if (IntColumns.Contains(column))
                {
                    type = typeof(int);
                }
                else if (DoubleColumns.Contains(column))
                {
                    type = typeof(double);
                }
                dataTable.Columns.Add(new DataColumn(column.ToString(), type));
            }
        }

        private void Update(DataTable dt, DetectorSdbz detector)
        {
            DataRow detectorDr = dt.NewRow();
            // Name and IP always fill the first two columns; a report without an SdbFile stops
            // below, leaving the hardware columns DBNull.
            detectorDr[0] = detector.Name;
            detectorDr[1] = detector.Ip;
            // The row is added before the hardware cells are set; later assignments still update
            // it in the table.
            dt.Rows.Add(detectorDr);

            if (detector.SdbFile == null)
            {
                return;  // This is the current sdbz - already in perspective
            }

            using (Db db = detector.SdbFile.OpenDb())
            {
                detectorDr[2] = SdVar.Get<string>(db, "ComputerName", SdVarTbl.VarType.Hid, string.Empty);
                detectorDr[3] = GetOsName(db);
                SetProcessor(db, detectorDr);
                SetMemory(db, detectorDr);
            }
        }

        private void SetProcessor(Db db, DataRow row)
        {
            // Model and speed come from the first CPU only, and the core count comes from
            // CpuInfo.CountCores; no CPU data leaves columns 4–6 empty.
            List<CpuModelInfo> cpus = CpuModelInfo.LookupAll(db);
            if (cpus == null || cpus.Count == 0)
            {
                return;
            }

            row[4] = cpus[0].Model;
            // For example, if RoundDiv(2394, 100) gives 24, the cell holds 2.4 GHz, one decimal
            // place.
            row[5] = SdMath.RoundDiv(cpus[0].MHz, 100) / 10.0; // convert MHz to GHz
            row[6] = CpuInfo.CountCores(db);
        }

        private void SetMemory(Db db, DataRow row)
        {
            // No memory record leaves columns 7–9 empty; used RAM is total minus available
            // physical memory.
            var memory = DbVarClass<Memory>.Lookup(db, App.Current.ExecutionDir);
            if (memory == null)
            {
                return;
            }

            row[7] = SdMath.RoundToGiB(memory.TotalPhys);
            row[8] = SdMath.RoundToTenthGiB(memory.TotalPhys - memory.AvailPhys);
            row[9] = SdMath.RoundToTenthGiB(memory.AvailPhys);
        }
    }
}
