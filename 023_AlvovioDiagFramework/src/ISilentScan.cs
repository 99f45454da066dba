using System.Collections.Generic;
using Alvovio.Help;
using Alvovio.Help.Database.ProdScan;
using Alvovio.Help.DC;


namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Invokes a silent scan for one or more products.
    /// </summary>
    public interface ISilentScan
    {
        /// <summary>
        /// Scans for the specified products.
        /// </summary>
        /// <param name="productList">A list of products.</param>
        void SilentScan(List<string> productList, List<CategoryType> scan_categories);
    }

}
