/*
 * Merge model that lets the console's proactive-services report take in data from other servers'
 * collections. The constructor fills Reports with one entry per server row in the current
 * collection. The row whose name matches the local computer is tied to the current file. Each
 * imported collection has its Word premiere documents merged into one PsReports set, loaded lazily
 * from the current collection. ReloadDocument rebuilds the page document from that set, and
 * OnMergeComplete returns to the overview page. Helper methods fill detail and drive DataTables
 * from a collection's database, with the two enums giving the column indexes.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Display = Alvovio.Diag.Framework.PsDoc.Display;

namespace Alvovio.Diag.Products
{
    internal class MergeSEPMReportsModel : MergeReportsModel<MergeSEPMReportsModel.SEPMSdbz>
    {
        /// <summary>
        /// Column positions in a server-details table, from ServerName at 0 and Collected at 1
        /// through SEPMDrive at 11. The casts to int are used as column indexes, so this order must
        /// match the table's columns. Some members carry a FieldEnum tag of DateTime or Size.
        /// </summary>
        private enum DetailsColumns
        {
            ServerName = 0,
            [FieldEnum(FieldType.DateTime)] Collected,
            IPAddresses,
            OS,
            ComputerModel,
            Processor,
            ProcessorCountStr,
            [FieldEnum(FieldType.Size)] RamGb,
            [FieldEnum(FieldType.Size)] RamFreeGb,
            [FieldEnum(FieldType.Size)] VMemGb,
            [FieldEnum(FieldType.Size)] VMemFreeGb,
            SEPMDrive,
        }

        /// <summary>
        /// SerVerName,
        /// Name,
        /// DriveType,
        /// FormatType,
        /// BusType,
        /// Label,
        /// TotalSizeI,
        /// TotalSizeStr,
        /// AvailFreeSpaceI,
        /// AvailFreeSpaceStr
        /// </summary>
        private enum DrivesColumns
        {
            /// <summary>
            /// Per-drive column positions, from ServerName at 0 through AvailableFreeSpace_LTH at
            /// 9. Each numeric Gb column sits just before the string column for the same quantity.
            /// </summary>
            ServerName = 0,
            Name_LTH,
            Type_LTHD,
            Format_LTHD,
            BusType_LTHD,
            Label_LTH,
            [FieldEnum(FieldType.Size)] TotalSizeGb,
            TotalSize_LTH,
            [FieldEnum(FieldType.Size)] AvailableFreeSpaceGb,
            AvailableFreeSpace_LTH
        }

        /// <summary>
        /// Selectable entry for one server: Name comes from the base Report and Site from the site
        /// join. Column1 and Column2 return them in the same order as the two headers in
        /// SelectReportsTableColumns.
        /// </summary>
        internal class SEPMSdbz : Report
        {
            #region Property Column1
            public string Column1
            {
                get { return Name; }
            }
            #endregion

            #region Property Column2
            public string Column2
            {
                get { return Site; }
            }
            #endregion

            public SEPMSdbz(string name, string site)
                : base(name)
            {
                this.Site = site;
            }

            /// <summary>
            /// Gets or sets the site.
            /// </summary>
            /// <value>The site.</value>
            public string Site { get; set; }
        }

        /// <summary>
        /// Merged report set. It stays null until the first import loads it, and ReloadDocument
        /// uses null to tell that nothing has been imported.
        /// </summary>
        private PsReports _PsReports;
        public MergeSEPMReportsModel()
        {
            ReadSEPMList();
        }

        #region Property MergeReportsPageTitle
        public override string MergeReportsPageTitle
        {
            get { return "AddSEPMData_LT"; }
        }
        #endregion

        #region Property SelectReportsPageHeader
        public override string SelectReportsPageHeader
        {
            get { return "SelectSEPMsTitle_LT"; }
        }
        #endregion

        #region Property SelectReportsTableColumns
        public override string[] SelectReportsTableColumns
        {
            get { return new string[] { "Manager_LT", "Site_LT" }; }
        }
        #endregion

        #region Property SelectReportsPageTitle
        public override string SelectReportsPageTitle
        {
            get { return "SelectSEPMs_LT"; }
        }
        #endregion

        #region Property SdbzDoesNotMatchPrompt
        public override string SdbzDoesNotMatchPrompt
        {
            get { return "ReportDoesNotMatchAnySEPM_LT"; }
        }
        #endregion

        #region Property ReplaceSdbzPrompt
        public override string ReplaceSdbzPrompt
        {
            get { return "EPConsolePS_PromptReplaceSEPM_LT"; }
        }
        #endregion

        #region Method: CreateDataTables
        /// <summary>
        /// Returns no tables, since ImportData ignores the tables it is given and merges documents
        /// instead.
        /// </summary>
        public override Dictionary<string, DataTable> CreateDataTables()
        {
            return new Dictionary<string, DataTable>();
        }
        #endregion

        #region Method: ImportData
        protected override void ImportData(Dictionary<string, DataTable> tables, SEPMSdbz report)
        {
            MergePsReport(report);
        }
        #endregion

        private void MergePsReport(SEPMSdbz report)
        {
            // Loaded on the first import only, so every later import merges into the same set.
            if (_PsReports == null)
            {
                _PsReports = new PsReports(Globals.UserSdb.Current.Sdb).Load("EPConsole");
            }
            
            // The current collection is skipped, because the set was loaded from it. The temp file
            // names are compared to recognise it.
            if (report.SdbFile.FileNameInTemp == Globals.UserSdb.Current.Sdb.FileNameInTemp) return;

            PsReports reports = new PsReports(report.SdbFile).Load("EPConsole");
            foreach (var doc in reports)
            {
                // Only documents whose Display passes IsWordDocBCSPremiere are merged, and all
                // others in the imported file are left out.
                if (doc.Display.IsWordDocBCSPremiere() == false) continue;

                _PsReports.Merge(doc);
            }
        }

        #region Method: OnMergeComplete
        /// <summary>
        /// Runs whether or not the merge was canceled: it calls AddConfigReviewViews, then
        /// navigates to the overview page.
        /// </summary>
        override public void OnMergeComplete(bool was_canceled)
        {
            PsEpConsoleCollection.AddConfigReviewViews();
            AppUi3.Current.Navigate(EPConsole.ProtectionOverviewPageName);
        }
        #endregion

        #region Method: ReloadDocument
        /// <summary>
        /// With no import done, this reloads straight from the current collection; otherwise it
        /// builds from the merged set. Both paths use the Png display, and either can return null
        /// when no document can be created.
        /// </summary>
        override public Document ReloadDocument()
        {
            return _PsReports == null
                ? EpConsolePsPage.LoadPsDocument(Display.Png)
                : EpConsolePsPage.LoadPsDocument(_PsReports, Display.Png);
        }
        #endregion

        #region Method: FindReportForDb
        /// <summary>
        /// Compares the database's session ComputerName with report names, ignoring case under
        /// invariant culture rules. The first match is returned, and a null or unmatched name gives
        /// null.
        /// </summary>
        override public Report FindReportForDb(Framework.Db db)
        {
            var name = SdVar.Get<string>(db, "ComputerName", SdVarTbl.VarType.SessionId);
            foreach (var report in ReportsAsList)
            {
                if (report.Name.Equals(name, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return report;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Reads each server name with its site name through a join on the site id, adding one
        /// SEPMSdbz per row in query order. Any exception is swallowed, leaving Reports with
        /// whatever rows were added before it.
        /// </summary>
        private void ReadSEPMList()
        {
            try
            {
                using (var db = Globals.UserSdb.Current.OpenDb())
                {
                    var name = SdVar.Get<string>(db, "ComputerName", SdVarTbl.VarType.SessionId);
                    using (var sql = new Sql(db, "SEPM_Server"))
                    {
                        sql.AddField("SEPM_Server.Name");
                        sql.AddField("SEPM_Site.Name");
                        sql.JoinCustom(" join SEPM_Site on SEPM_Site.id = SEPM_Server.Site ");

                        foreach (DataRow row in sql.ExecuteRows().Rows)
                        {
                            SEPMSdbz r = new SEPMSdbz(row[0].ToString(), row[1].ToString());
                            // The row whose name equals the local ComputerName, ignoring case,
                            // gets the current file name, the current flag and the current
                            // SdbFile. Other rows get none of these here.
                            if (name.Equals(r.Name, System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                r.File = Globals.UserSdb.Current.Sdb.FileNameOriginal;
                                r.IsCurrentSdbz = true;
                                r.SdbFile = Globals.UserSdb.Current.Sdb as SdbFile;
                            }
                            Reports.Add(r);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds the row to the table before filling it; the same row object is then filled, so
        /// later assignments land in the table. With no SdbFile the row holds only the server name.
        /// </summary>
        private void UpdateDetails(DataTable dt, SEPMSdbz sepm)
        {
            var row = dt.NewRow();
            row[(int)DetailsColumns.ServerName] = sepm.Name;
            dt.Rows.Add(row);
            if (sepm.SdbFile == null) return;

            using (var db = sepm.SdbFile.OpenDb())
            {
                row[(int)DetailsColumns.Collected] = GetCollectionTime(db);
                row[(int)DetailsColumns.ComputerModel] = GetComputerModel(db);
                row[(int)DetailsColumns.IPAddresses] = GetAllIPAddressesDelimited(db);
                row[(int)DetailsColumns.OS] = GetOsName(db);
                row[(int)DetailsColumns.SEPMDrive] = GetSEPMDrive(db);

                SetProcessor(db, row);
                SetMemory(db, row);
            }
        }

        /// <summary>
        /// Returns the drive root of the console's install folder, for example C:\ from C:\Program
        /// Files\App. Any exception yields an empty string.
        /// </summary>
        private string GetSEPMDrive(Framework.Db db)
        {
            try
            {
                string sepmPath = FsRegMap.GetPath(db, "EPConsole.Folder.TargetDir");
                return Path.GetPathRoot(sepmPath);
            }
            catch 
            {
                return "";
            }
        }

        /// <summary>
        /// Leaves both processor columns unset when no CPU is found. Otherwise it stores the first
        /// CPU's model and the stored Description.Cpu text, or empty text when that variable is
        /// absent.
        /// </summary>
        private void SetProcessor(Framework.Db db, System.Data.DataRow row)
        {
            var cpus = CpuModelInfo.LookupAll(db);
            if (cpus == null || cpus.Count == 0) return;

            row[(int)DetailsColumns.Processor] = cpus[0].Model;
            row[(int)DetailsColumns.ProcessorCountStr] = DbVar.Get<string>(db, "Description.Cpu", "");
        }

        /// <summary>
        /// Leaves the memory columns unset when no memory row is found; each stored value goes
        /// through RoundToTenthGiB.
        /// </summary>
        private void SetMemory(Framework.Db db, System.Data.DataRow row)
        {
            var tableRow = Memory.Lookup(db, App.Current.ExecutionDir);
            if (tableRow == null) return;

            row[(int)DetailsColumns.RamGb] = SdMath.RoundToTenthGiB(tableRow.TotalPhys);
            row[(int)DetailsColumns.RamFreeGb] = SdMath.RoundToTenthGiB(tableRow.AvailPhys);
            row[(int)DetailsColumns.VMemGb] = SdMath.RoundToTenthGiB(tableRow.TotalVirtual);
            row[(int)DetailsColumns.VMemFreeGb] = SdMath.RoundToTenthGiB(tableRow.AvailVirtual);
        }

        /// <summary>
        /// Adds one row per drive of Fixed or Ram type; other drive types fall through the switch
        /// and add nothing. Each size is stored both as a rounded number and as the drive's own
        /// string form.
        /// </summary>
        private void UpdateDrives(DataTable dt, SEPMSdbz sepm)
        {
            if (sepm.SdbFile == null) return;

            using (var db = sepm.SdbFile.OpenDb())
            {
                foreach (FsDrive fsDrive in FsDrive.LookupList(db))
                {
                    switch (fsDrive.DriveType)
                    {
                        case DriveType.Fixed:
                        case DriveType.Ram:
                            var row = dt.NewRow();
                            row[(int)DrivesColumns.ServerName] = sepm.Name;
                            row[(int)DrivesColumns.Name_LTH] = fsDrive.Name;
                            row[(int)DrivesColumns.Type_LTHD] = fsDrive.DriveTypeStr;
                            row[(int)DrivesColumns.Format_LTHD] = fsDrive.FormatType.BuildLT();
                            row[(int)DrivesColumns.BusType_LTHD] = fsDrive.BusType.BuildLT();
                            row[(int)DrivesColumns.Label_LTH] = fsDrive.Label;
                            row[(int)DrivesColumns.TotalSizeGb] = SdMath.RoundToTenthGiB(fsDrive.TotalSizeI);
                            row[(int)DrivesColumns.TotalSize_LTH] = fsDrive.TotalSizeStr;
                            row[(int)DrivesColumns.AvailableFreeSpaceGb] = SdMath.RoundToTenthGiB(fsDrive.AvailFreeSpaceI);
                            row[(int)DrivesColumns.AvailableFreeSpace_LTH] = fsDrive.AvailFreeSpaceStr;

                            dt.Rows.Add(row);
                            break;
                    }
                }
            }
        }
    }
}
