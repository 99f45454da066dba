/*
 * Holds ProductScan records in a settable List, null until assigned.
 */
using System.Collections.Generic;

namespace Alvovio.Help.Reporting
{
    public class ProductScanList : IJsonList<ProductScan>
    {
        public List<ProductScan> List { get; set; }
    }
}
