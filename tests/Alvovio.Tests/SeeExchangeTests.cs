using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The Exchange and Outlook plug-ins (MsftExchange.dll): their product XML, scans and scripts.
    /// </summary>
    public class SeeExchangeTests
    {
        [Fact]
        public void OutlookXmlIsFoundAndHasNoScans()
        {
            var product = new MsftOutlook { Status = Alvovio.Diag.Database.ProductStatus.Installed };
            ProductFromXml.Parse(product);
            Assert.Empty(product.ScanList);
        }
    }
}
