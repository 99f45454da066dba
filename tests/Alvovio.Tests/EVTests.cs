using System;
using System.IO;
using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The archiving plug-in (EV.dll): the EV product's XML, scans and scripts, and the
    /// rules their reports apply to what the collectors stored.
    /// </summary>
    public class EVTests : IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-ev-" + Guid.NewGuid().ToString("N"));
        private DbFile _Sdb;

        public void Dispose()
        {
            if (_Sdb != null)
                TestSession.End(_Sdb, _Dir);
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        /// <summary>ProductFromXml's scans of an installed product, each script loaded as the script loader loads it.</summary>
        private static ProdScan.CategoryType[] ScanCategoriesWithScriptsOfTheProduct(ProductWrite product)
        {
            product.Status = ProductStatus.Installed;
            ProductFromXml.Parse(product);
            foreach (var file in product.ScanList.SelectMany(s => s.ScriptFileList))
            {
                Assert.Equal("EV.dll", file.ResourceFile);
                var script = (Script)XamlServices.Load(product.Assembly.GetManifestResourceStream(file.ResourceName));
                var items = script.Collectors.Cast<object>().Concat(script.DataFormatters).Concat(script.Reporters).ToList();
                Assert.NotEmpty(items);
                Assert.All(items, item => Assert.Contains(item.GetType().Assembly, new[] { product.Assembly, typeof(Alvovio.Diag.Os.ScIIS).Assembly, typeof(Alvovio.Diag.Os.ScRegValues).Assembly })); // the OS and registry collectors its checks read
            }
            return product.ScanList.Select(s => s.Category).ToArray();
        }

        /// <summary>
        /// A standard data collection (basic logs and support data) of the server runs its log and support
        /// scans (the configuration collectors' too) and no check; the site collector runs in it. A common-issues
        /// scan then collects the registry key and values its alerts check reads.
        /// </summary>
        [Fact]
        public void AStandardDataCollectionAndACommonIssuesScanOfTheServerRunTheirScans()
        {
            ScanCategoriesWithScriptsOfTheProduct(new EV());
            _Sdb = TestSession.Start(_Dir);
            var product = new EV();
            var ran = TestSession.RunScans(_Sdb, product, ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport);
            Assert.Equal(new[] { "ConfigurationProblemDetector_LT", "BasicLogs_LT", "ForSupport_LT" }, ran.Where(s => s.Value).Select(s => s.Key));
            using (var db = _Sdb.OpenDb())
                Assert.Contains(Sql.ExecuteRows(db, "select Source_LTH from SdCmdTbl").Rows.Cast<System.Data.DataRow>(), r => r[0].ToString().Contains("ScEVSiteInfo"));
            TestSession.Scan(_Sdb, product, ProdScan.CategoryType.HealthCheck, ProdScan.CategoryType.BestPractice);
            using (var db = _Sdb.OpenDb())
            {
                var cmds = Sql.ExecuteRows(db, "select Source_LTH from SdCmdTbl").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToList();
                Assert.Contains("Alvovio.Diag.Os.ScRegKeys.EV_HealthCheck", cmds);
                Assert.Contains("Alvovio.Diag.Os.ScRegValues.EV_HealthCheck", cmds);
            }
        }

        [Fact]
        public void AServerVersionIsRecognizedByItsMajorVersionAndServicePack()
        {
            Assert.Equal(EVVersionType.EV10_SP4, EVUtils.GetEVVersionType("10.0.4.1354"));
            Assert.Equal(EVVersionType.EV11, EVUtils.GetEVVersionType("11.0.0.1351"));
            Assert.Equal(EVVersionType.EV9, EVUtils.GetEVVersionType("9.0"));
            // a service pack no release had, a version before 8
            Assert.Equal(EVVersionType.Unknown, EVUtils.GetEVVersionType("10.0.7.1"));
            Assert.Equal(EVVersionType.Unknown, EVUtils.GetEVVersionType("7.5.0.1"));
        }

        /// <summary>
        /// Runs one report of EV.dll over a session database holding the rows given, as the engine runs a
        /// scan's script (read by the script loader from a loose script file), and gives its report row.
        /// </summary>
        private SdRpt RunReport(string reporter, Action<Db> rows)
        {
            _Sdb = TestSession.Start(_Dir);
            return RunReport(_Sdb, reporter, rows);
        }

        private SdRpt RunReport(DbFile sdb, string reporter, Action<Db> rows)
        {
            Directory.CreateDirectory(_Dir);
            string script = Path.Combine(_Dir, "EV_Report.xaml");
            File.WriteAllText(script, "<Script xmlns=\"clr-namespace:Alvovio.Diag.Framework;assembly=ScriptEngine\" "
                + "xmlns:p=\"clr-namespace:Alvovio.Diag.Products;assembly=EV\"><Script.Reporters><p:" + reporter + " /></Script.Reporters></Script>");
            using (var db = sdb.OpenDb())
                rows(db);
            TestSession.RunScript(sdb, Path.Combine(_Dir, "EV.dll"), script, ProdScan.CategoryType.Basic);

            using (var db = sdb.OpenDb())
                return TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere()).Single(r => r.ShortName == "EV");
        }

        /// <summary>
        /// The configuration collector of the Exchange servers the archiving server names: a run over the
        /// configured servers ends well, whatever the directory gives of each (here none is reached).
        /// </summary>
        [Fact]
        public void ExchangeCollectorRunOverTheConfiguredServersEndsWell()
        {
            _Sdb = TestSession.Start(_Dir);
            string script = Path.Combine(_Dir, "EV_Collect.xaml");
            File.WriteAllText(script, "<Script xmlns=\"clr-namespace:Alvovio.Diag.Framework;assembly=ScriptEngine\" "
                + "xmlns:p=\"clr-namespace:Alvovio.Diag.Products;assembly=EV\"><Script.Collectors><p:EVExchangeCollector /></Script.Collectors></Script>");
            using (var db = _Sdb.OpenDb())
            {
                // the servers configured, and the user the OS collector stores
                new SdProdVar("EV", "EVExchange", SdProdVarTbl.ValueType.Generic, "mx1.corp.invalid").Write(db);
                new OsVar { Name = "USERNAME", Value = "evadmin", VarType = OsVarTbl.VarType.Dos_Process }.Write(db);
            }
            TestSession.RunScript(_Sdb, Path.Combine(_Dir, "EV.dll"), script, ProdScan.CategoryType.Basic);
            using (var db = _Sdb.OpenDb())
                Assert.Equal((long)SdCmdTbl.Status.RanOk, Convert.ToInt64(Sql.ExecuteRows(db,
                    "select RunStatusI from SdCmdTbl where Source_LTH like '%.EVExchangeCollector%'").Rows[0][0]));
        }

        [Fact]
        public void EventLogReportIsAnErrorForAnErrorOfTheServerInItsEventLog()
        {
            var report = RunReport("RptEventLogForEV", db =>
            {
                // an error of the server in its event log, as the event log collector stores it
                var row = new Sql<EventLogTbl>(db);
                row.AddField(EventLogTbl.LogName_LTH, "Alvovio Enterprise Vault");
                row.AddField(EventLogTbl.Source_LTH, "Enterprise Vault");
                row.AddField(EventLogTbl.EventTypeI, (int)System.Diagnostics.EventLogEntryType.Error);
                row.AddField(EventLogTbl.EventID_LTH, 13360L);
                row.AddField(EventLogTbl.Date_LTH, DateTime.Now);
                row.AddField(EventLogTbl.Message_LTH, "The index volume is marked as failed.\nDetails follow.");
                row.Insert();
            });
            Assert.Equal(SdRptTbl.StatusType.Error, report.Status);
        }

        [Fact]
        public void AlertsReportWarnsOfTheAlertsTheServerCollectorsStored()
        {
            // the report shows its progress in the running tool
            using (new ProductBaseTests.Started())
            {
                var report = RunReport(UserSdb.Current.Sdb, "RHC_EVAlerts", db =>
                {
                    // as the site and server collectors store a note and an alert (a cache location not enabled)
                    new SdKeyValue("EV", "EVAlerts", "EVSiteWebPort", "Site web port", SdKeyValueTbl.Status.Info).Write(db);
                    new SdKeyValue("EV", "EVAlerts", "EVSiteCacheLoc", "Cache Location not enabled", SdKeyValueTbl.Status.ErrorWarn).Write(db);
                });
                Assert.Equal(SdRptTbl.StatusType.Warning, report.Status);
            }
        }

        /// <summary>
        /// The Domino desktop policy collector over a policy whose extended settings, as the table collector
        /// copies them, hold a text setting before an on/off option: both are written for the policy viewer.
        /// </summary>
        [Fact]
        public void DominoDesktopPolicyCollectorWritesATextSettingAndTheSettingsAfterIt()
        {
            _Sdb = TestSession.Start(_Dir);
            string script = Path.Combine(_Dir, "EV_Collect.xaml");
            File.WriteAllText(script, "<Script xmlns=\"clr-namespace:Alvovio.Diag.Framework;assembly=ScriptEngine\" "
                + "xmlns:p=\"clr-namespace:Alvovio.Diag.Products;assembly=EV\"><Script.Collectors><p:ScDominoDesktopPolicy /></Script.Collectors></Script>");
            using (var db = _Sdb.OpenDb())
            {
                new SdProdVar("EV", "EVArchiveType", SdProdVarTbl.ValueType.Generic, ((int)EVArchiveType.LotusArch).ToString()).Write(db);
                Sql.ExecuteNonScalar(db, "CREATE TABLE dbo_PolicyEntry (PolicyEntryId TEXT, SiteEntryId TEXT, potype INT, Name TEXT, Description TEXT, IsDefault INT, LastModified TEXT)");
                Sql.ExecuteNonScalar(db, "CREATE TABLE dbo_SettingType (settingTypeId INT, settingDisplayName TEXT, settingDataType INT)");
                Sql.ExecuteNonScalar(db, "CREATE TABLE dbo_ExtendedSetting (RootId TEXT, settingTypeId INT, settingValueNumeric INT, settingValueText TEXT)");
                Sql.ExecuteNonScalar(db, "INSERT INTO dbo_PolicyEntry VALUES ('P1', 'S1', 13, 'Desktop', 'Notes desktop', 0, '2024-01-01')");
                Sql.ExecuteNonScalar(db, "INSERT INTO dbo_SettingType VALUES (500, 'Archive folder', 1), (400, 'Archive manually', 0)");
                Sql.ExecuteNonScalar(db, "INSERT INTO dbo_ExtendedSetting VALUES ('P1', 500, NULL, 'Notes archive'), ('P1', 400, 1, NULL)");
            }
            TestSession.RunScript(_Sdb, Path.Combine(_Dir, "EV.dll"), script, ProdScan.CategoryType.Basic);
            using (var db = _Sdb.OpenDb())
            {
                Assert.Equal("Notes archive", SdKeyValue.LookupList(db, "EV", "EVGeneral0").Single().Value);
                Assert.Equal("On", SdKeyValue.LookupList(db, "EV", "DomDeskPolicyOptions0").Single().Value);
            }
        }
    }
}
