using System;
using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The backup family's plug-ins (SSR.dll, NBU.dll, BackupExec.dll): each product's XML read by ProductFromXml gives
    /// its scans, and each script file loads from the product's assembly into the product's classes.
    /// </summary>
    public class BackupFamilyTests
    {
        /// <summary>Whether the product's XML gives scans of these categories, in this order, each script loading.</summary>
        static bool ScansAre(ProductWrite product, params string[] categories)
        {
            return ScansAndScripts(product).SequenceEqual(categories.Select(c => (ProdScan.CategoryType)Enum.Parse(typeof(ProdScan.CategoryType), c)));
        }

        static ProdScan.CategoryType[] ScansAndScripts(ProductWrite product)
        {
            ProductFromXml.Parse(product);
            foreach (var file in product.ScanList.SelectMany(s => s.ScriptFileList))
            {
                Assert.Equal(product.Assembly.GetName().Name + ".dll", file.ResourceFile);
                var script = (Script)XamlServices.Load(product.Assembly.GetManifestResourceStream(file.ResourceName));
                var items = script.Collectors.Cast<object>().Concat(script.Reporters).ToList();
                Assert.NotEmpty(items);
                Assert.All(items, item => Assert.Same(product.Assembly, item.GetType().Assembly));
            }
            return product.ScanList.Select(s => s.Category).ToArray();
        }

        [Fact]
        public void SsrXmlGivesItsInstallationRequirementsScan()
        {
            Assert.True(ScansAre(new SSRProduct(), "InstallationRequirements"));
        }

        [Fact]
        public void BackupExecMediaServerAndRemoteAgentXmlsGiveTheirScans()
        {
            Assert.True(ScansAre(new BE_MEDIA_SERVER(), "InstallReq", "BackupandRestore", "RogueHunter", "Installation", "EventLog", "Error", "Backup", "SecurityAndTools", "Config", "Install", "ProductFunctionality"));
            Assert.True(ScansAre(new BE_REMOTE_AGENT(), "InstallReq"));
        }

        [Fact]
        public void NbuMasterAndMediaServerXmlsGiveTheirScans()
        {
            Assert.True(ScansAre(new MasterServer(), "Install", "Product", "RHC"));
            Assert.True(ScansAre(new MediaServer(), "Installation", "RHC"));
        }
    }
}
