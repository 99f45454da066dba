using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The backup family's plug-ins (SSR.dll, NBU.dll): each product's XML read by ProductFromXml gives
    /// its scans, and each script file loads from the product's assembly into the product's classes.
    /// </summary>
    public class BackupFamilyTests
    {
        static string[] ScansAndScripts(ProductWrite product)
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
            return product.ScanList.Select(s => s.Category.ToString()).ToArray();
        }

        [Fact]
        public void SsrXmlGivesItsInstallationRequirementsScan()
        {
            Assert.Equal(new[] { "InstallationRequirements" }, ScansAndScripts(new SSRProduct()));
        }

        [Fact]
        public void NbuMasterAndMediaServerXmlsGiveTheirScans()
        {
            Assert.Equal(new[] { "Install", "Product", "RHC" }, ScansAndScripts(new MasterServer()));
            Assert.Equal(new[] { "Installation", "RHC" }, ScansAndScripts(new MediaServer()));
        }
    }
}
