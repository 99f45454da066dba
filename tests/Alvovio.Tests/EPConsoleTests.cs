using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Help;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The server product plug-in EPConsole.dll: its product XML and scan scripts.
    /// </summary>
    public class EPConsoleTests
    {
        [Fact]
        public void ProductXmlGivesItsScansAndEachScriptLoadsTheProductsReports()
        {
            var product = new EPConsole { Status = ProductStatus.Installed };
            ProductFromXml.Parse(product);

            Assert.Equal(new[] { ProdScan.CategoryType.Config, ProdScan.CategoryType.Health, ProdScan.CategoryType.OsConfiguration, ProdScan.CategoryType.UsageProblem },
                product.ScanList.Select(s => s.Category).OrderBy(c => (int)c).ToArray());
            var files = product.ScanList.SelectMany(s => s.ScriptFileList).ToList();
            Assert.Equal(4, files.Count);
            foreach (var file in files)
            {
                Assert.Equal("EPConsole.dll", file.ResourceFile);
                var script = (Script)XamlServices.Load(product.Assembly.GetManifestResourceStream(file.ResourceName));
                Assert.NotEmpty(script.Reporters);
                Assert.All(script.Reporters, r => Assert.Same(product.Assembly, r.GetType().Assembly));
            }
        }
    }
}
