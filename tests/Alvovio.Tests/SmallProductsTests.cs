using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Products;
using Alvovio.Diag.Framework;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The small product plug-ins (MsftPowerShell.dll ...): the product XML each names, read from
    /// its assembly's "&lt;namespace&gt;.Scripts" resources as ProductFromXml reads it.
    /// </summary>
    public class SmallProductsTests
    {
        [Fact]
        public void MsftPowerShellsProductXmlIsInItsAssemblyAndNamesTheProduct()
        {
            var product = new MsftPowerShellProduct();
            ProductFromXml.Parse(product);
            var doc = SdResource.GetXmlDocument(product.Assembly, product.Source.NameSpace + ".Scripts", product.ProductFileXml.Single());
            Assert.NotNull(doc);
            Assert.Equal(product.ShortName, doc.DocumentElement.FirstChild.Attributes["ShortName"].Value);
            Assert.Empty(product.ScanList);
        }
    }
}
