using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Reporting;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// The products of the session database whose licensing scan has run, each with the session id.
    /// </summary>
    public static class ProductsWithLicensingInfoForPings
    {
        public static List<ProductShortName> Create()
        {
            return ProductsScannedForPings.Create(true, ProdScan.CategoryType.Licensing);
        }
    }
}
