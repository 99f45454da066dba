using System;
using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The EPMP (EPMP.dll) and Selsarex (Selsarex.dll: NIS, N360) plug-ins: each product's XML read by
    /// ProductFromXml gives its scans, and their scripts load from the assembly into the product's classes.
    /// </summary>
    public class EPMPSelsarexTests
    {
        /// <summary>
        /// Parses the product's XML as ProductWrite.Write does for an installed product, checks each
        /// script file is in the product's assembly, and loads one as the script engine's loader does.
        /// </summary>
        static Script Scans(ProductWrite product, string dll, string[] categories, string scan)
        {
            product.Status = ProductStatus.Installed;
            ProductFromXml.Parse(product);
            Assert.Equal(categories, product.ScanList.Select(s => s.Category.ToString()));
            foreach (var file in product.ScanList.SelectMany(s => s.ScriptFileList))
            {
                Assert.Equal(dll, file.ResourceFile);
                Assert.NotNull(product.Assembly.GetManifestResourceInfo(file.ResourceName));
            }
            return (Script)XamlServices.Load(product.Assembly.GetManifestResourceStream(product.FindScan(scan).ScriptFileList.Single().ResourceName));
        }

        [Fact]
        public void EPMPsXmlGivesItsScansAndTheirScriptsLoadItsCollectorsAndReports()
        {
            var script = Scans(new EPMP(), "EPMP.dll", new[] { "ROOTKIT", "SYSTEM", "Other", "Updates", "ForSupport" }, "Other_LT");
            Assert.IsType<ScBfe>(script.Collectors.Single());
            Assert.IsType<RHC_Bfe>(script.Reporters.Single());
        }

        [Fact]
        public void NISsXmlGivesItsScansAndTheProfileListScriptCollectsTheKeyItsReportReads()
        {
            var script = Scans(new NIS(), "Selsarex.dll", new[] { "Installation", "Uninstallation", "OsConfiguration", "NetworkInternet", "Tools" }, "Uninstallation_LT");
            var key = Assert.IsType<ScRegKeys>(script.Collectors.Single()).Keys.Single();
            Assert.Equal(@"HKLM\Software\Microsoft\Windows NT\CurrentVersion\ProfileList", key.Key);
            Assert.Equal(Alvovio.Diag.Framework.SystemView.Both, key.SystemView);
            // Selsarex's own report of that name (EPMP.dll has another)
            Assert.Equal(typeof(NIS).Assembly.GetType("Alvovio.Diag.Products.RHC_NISProfileList"), script.Reporters.Single().GetType());
        }

        [Fact]
        public void N360sXmlGivesItsScans()
        {
            var script = Scans(new N360(), "Selsarex.dll", new[] { "Troubleshooting", "Uninstallation", "OsConfiguration", "NetworkInternet" }, "OsConfiguration_LT");
            Assert.IsType<RHC_SelsarexSystemDateTime>(script.Reporters.Single());
        }
    }
}
