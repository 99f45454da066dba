using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Help
{
    /// <summary>
    /// Scan entry point that runs with no user interaction.
    /// </summary>
    public interface ISilentScan
    {
        /// <summary>
        /// This is the unified interface for perform a scan, the scan categories are indicates 
        /// in scan_categories parameter
        /// </summary>
        /// <param name="productList">the products need to scan</param>
        /// <param name="scan_categories">the scan categories</param>
        void SilentScan(List<string> productList, List<CategoryType> scan_categories);
    }
}
