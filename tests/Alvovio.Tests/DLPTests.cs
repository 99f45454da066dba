using System;
using System.IO;
using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The DLP plug-in (DLP.dll): its product XML, scans and scripts, and on Linux the Detection server
    /// found by its install folders and scanned into the session database.
    /// </summary>
    public class DLPTests
    {
        [Fact]
        public void TheProductXmlGivesTheScansAndTheirScriptsLoadTheProductsCollector()
        {
            var product = new Detection();
            ProductFromXml.Parse(product);
            Assert.Equal(new[] { "Product", "Daemons", "OsConfiguration" }, product.ScanList.Select(s => s.Category.ToString()));
            foreach (var file in product.ScanList.SelectMany(s => s.ScriptFileList))
            {
                Assert.Equal("DLP.dll", file.ResourceFile);
                Assert.NotNull(product.Assembly.GetManifestResourceInfo(file.ResourceName));
            }
            // as the script engine's loader reads a script file from its assembly
            var script = (Script)XamlServices.Load(product.Assembly.GetManifestResourceStream(product.FindScan("Product_LT").ScriptFileList.Single().ResourceName));
            var collector = Assert.IsType<ScUpgradeId>(script.Collectors.Single());
            Assert.Equal(ScUpgradeId.SvrType.Monitor, collector.ServerType);
        }

        [Fact]
        public void FindsTheLinuxDetectionServerByItsFoldersAndRunsItsScansIntoTheSession()
        {
            const string root = "/opt/AlvovioDLP";
            const string logs = "/var/log/AlvovioDLP";
            bool made = !Directory.Exists(root), madeLogs = !Directory.Exists(logs);
            Directory.CreateDirectory(logs);
            string update = Path.Combine(root, "Protect/updates/update-id-7");
            Directory.CreateDirectory(update);
            File.WriteAllText(Path.Combine(root, "Protect/monitor.ver"), "14.5.0.24034\n");
            File.WriteAllText(Path.Combine(update, "Monitor.ver"), "14.5.0.24034\n");
            try
            {
                // the tool started as the diagnostic UI starts it: plugins.config's Unix plug-ins detect and write their products
                using (new ProductBaseTests.Started())
                {
                    IProductPlugin detection = PelnoFenucts.Current.Plugins["Detection"];
                    Assert.True(detection.IsInstalled);
                    Assert.Equal("14.5.0.24034", detection.InstalledVersion.ToString());

                    using (var db = UserSdb.Current.OpenDb())
                        foreach (var scan in ((ProductWrite)detection).ScanList)
                            SdProdScan.EnableProductScans(db, scan.Category, new[] { "Detection" });
                    ScriptEngine.Current.Start(false);

                    using (var db = UserSdb.Current.OpenDb())
                    {
                        // ScUpgradeId found the newest update folder under the install folder detection mapped
                        Assert.Equal(update, SdProdVar.Get<string>(db, "Detection.UpdatePath", "Detection"));
                        var scan = new Sql<SdProdScanTbl>(db);
                        scan.AddField(SdProdScanTbl.StatusI);
                        scan.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.Equal, (int)((ProductWrite)detection).FindScan("Product_LT").Category);
                        Assert.Equal((int)SdProdScanTbl.StatusType.HasRun, scan.ExecuteScalar<int>());
                    }
                }
            }
            finally
            {
                // the BrileRo made once per process stays the App, as a later start-up in this process expects
                typeof(App).GetProperty(nameof(App.Current)).SetValue(null, BrileRo.Current);
                if (made)
                    Directory.Delete(root, true);
                if (madeLogs)
                    Directory.Delete(logs, true);
            }
        }

        [Fact]
        public void ADetectionServerVersionGivesTheBuildIdOfItsMajorMinor()
        {
            var detection = new Detection { Version = "12.0.1.01064" };
            detection.ReadProduct();
            Assert.Equal(56535, detection.RId);
            Assert.Equal(62532, detection.RVersion);
        }
    }
}
