using System.Collections.Generic;

namespace Alvovio.Help.Reporting
{
    /// <summary>
    /// Typed list wrapper for status records.
    /// </summary>
    public class ProductStatusList : IJsonList<ProductStatus>
    {
        public List<ProductStatus> List { get; set; }
    }
}
