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
    /// The small plug-ins (DCSServer.dll, MsftSQLNC.dll, SEE.dll) and the shared UI's saved-report check: each product's XML read by ProductFromXml
    /// gives its scans, and each script loads from the assembly into the product's classes.
    /// </summary>
    public class SmallPartsTests
    {
        /// <summary>Parses the XML of an installed product and loads each scan's script as the engine does.</summary>
        static Script[] Scripts(ProductWrite product, string dll, params string[] categories)
        {
            product.Status = ProductStatus.Installed;
            ProductFromXml.Parse(product);
            Assert.Equal(categories, product.ScanList.Select(s => s.Category.ToString()));
            return product.ScanList.Select(s => s.ScriptFileList.Single()).Select(file =>
            {
                Assert.Equal(dll, file.ResourceFile);
                return (Script)XamlServices.Load(product.Assembly.GetManifestResourceStream(file.ResourceName));
            }).ToArray();
        }

        /// <summary>
        /// A standard data collection runs the DCS server's support data and no check; common issues runs its
        /// health check, whose services report is critical on a machine without the server's services.
        /// </summary>
        [Fact]
        public void DcsServersScansRunInTheirModesAndItsServicesCheckReadsTheCollectedServices()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-dcs-" + Guid.NewGuid().ToString("N"));
            var sdb = TestSession.Start(dir);
            try
            {
                var product = new DCSServer();
                Assert.Equal(new[] { ProdScan.CategoryType.ForSupport }, TestSession.Scan(sdb, product, ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport));
                Assert.Equal(new[] { ProdScan.CategoryType.ForSupport, ProdScan.CategoryType.HealthCheck }, TestSession.Scan(sdb, product, ProdScan.CategoryType.HealthCheck, ProdScan.CategoryType.BestPractice));
                using (var db = sdb.OpenDb())
                    Assert.Equal(SdRptTbl.StatusType.Critical, TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere()).Single(r => r.Title == "RHC_DCSServerServices_Title_LT").Status);
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        [Fact]
        public void ThePluginLoaderMakesTheSqlNativeClientProductAndItsXmlNamesIt()
        {
            var plugin = new Plugin<IProductPlugin>();
            plugin.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MsftSQLNC.dll"), "Init");
            var product = Assert.IsAssignableFrom<ProductWrite>(plugin.PluginList.Single());
            Assert.Equal("MsftSQLNC", product.ShortName);
            Scripts(product, "MsftSQLNC.dll");
            var doc = SdResource.GetXmlDocument(product.Assembly, product.Source.NameSpace + ".Scripts", product.ProductFileXml.Single());
            Assert.Equal(product.ShortName, doc.DocumentElement.FirstChild.Attributes["ShortName"].Value);
        }

        [Fact]
        public void SeeServersXmlGivesItsManagementServerScanWithItsServicesAndInfo()
        {
            var plugin = new Plugin<IProductPlugin>();
            plugin.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SEE.dll"), "Init");
            Assert.Equal(new[] { "SeeClient", "SeeConsole", "SeeServer" }, plugin.PluginList.Select(p => p.ShortName).OrderBy(n => n));
            var product = (ProductWrite)plugin.PluginList.Single(p => p.ShortName == "SeeServer");
            var scripts = Scripts(product, "SEE.dll", "ForSupport", "HealthCheck");
            Assert.Equal(new[] { "ScServerServices", "SeeServerInfo" }, scripts[0].Collectors.Select(c => c.GetType().Name));
            Assert.Equal("ScServerServices", scripts[1].Collectors.Single().GetType().Name);
            Assert.Equal("RptServerServices", scripts[1].Reporters.Single().GetType().Name);
        }

        /// <summary>
        /// Opening a saved report: a .sdbz is read as the archive its first bytes say (zip here) and one
        /// holding a session database without a Version file is an old report; a .sdbz that is no
        /// archive is not a report.
        /// </summary>
        [Fact]
        public void ASavedReportIsReadAsTheArchiveItsHeaderNames()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-report-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string db = Path.Combine(dir, "Report.sddb"), zipped = Path.Combine(dir, "zipped.sdbz"), text = Path.Combine(dir, "text.sdbz");
                File.WriteAllText(db, "session");
                new ZipArchive(zipped).AddFile(db, "Report.sddb");
                File.WriteAllText(text, "not an archive");
                string version;

                Assert.Equal(Alvovio.Diag.Ui.OpenReportFile.ReportFileVersion.Version1, Alvovio.Diag.Ui.OpenReportFile.DetectReportVersion(zipped, out version));
                Assert.Null(Alvovio.Diag.Ui.OpenReportFile.GetArchiveInterfaceFor(text));
                Assert.Equal(Alvovio.Diag.Ui.OpenReportFile.ReportFileVersion.Invalid, Alvovio.Diag.Ui.OpenReportFile.DetectReportVersion(text, out version));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A server's registry version gives its release and service pack; the DCS SQL report
        /// supports 2012 and later only, by the versions' order.
        /// </summary>
        [Fact]
        public void SqlServerVersionsGiveTheReleaseAndServicePackInOrder()
        {
            string name;
            Assert.Equal(MsftSQL.Versions.SQL_2012_SP2, SqlServerVersion.Find("11.0.5100.0", out name));
            Assert.Equal("Microsoft SQL Server 2012 SP2", name);
            Assert.Equal(MsftSQL.Versions.SQL_2008_R2_SP3, SqlServerVersion.Find("10.50.6000.34", out name));
            Assert.True(MsftSQL.Versions.SQL_2008_R2_SP3 < MsftSQL.Versions.SqlServer2012);
            Assert.Equal(MsftSQL.Versions.SQL_2016, SqlServerVersion.Find("13.0.1601.5", out name));
            Assert.Equal(MsftSQL.Versions.SQL_Unknown, SqlServerVersion.Find("15.0.2000.5", out name));
        }
    }
}
