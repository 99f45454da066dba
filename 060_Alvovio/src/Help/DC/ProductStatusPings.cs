/*
 * Singleton ping that tracks ProductStatus items and sends them under the module name
 * ProductStatusList.
 */
using Alvovio.Help.Pings;
using Alvovio.Diag.Reporting;

namespace Alvovio.Help.DC
{
    public class ProductStatusPings : JsonListPingSingleton<ProductStatusPings, ProductStatusList, ProductStatus>
    {
    }
}
