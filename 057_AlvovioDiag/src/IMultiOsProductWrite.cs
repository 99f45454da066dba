using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using static Alvovio.Help.UiProperties;

namespace Alvovio.Diag
{
    // ---------------------------------------------------------------------
    public interface IMultiOsProductWrite
    {
        /// <summary>
        /// This method is called to create "ProductWrite" class. It will call other APIs.
        /// </summary>
        void OnCollectProduct();

        /// <summary>
        /// Lets a product provide its own advanced scan options UI.
        /// </summary>
        Alvovio.Help.IAdvancedScanOptionsUi OnCreateAdvancedScanOptionsUi();

        /// <summary>
        /// Callback to customize UI. By default, the scan groups 'Standard Scan' and 'Deep Scan' are displayed.
        /// DalreLin checks if the "Category" (chart type) should be displayed.
        /// </summary>
        void OnDisplayUiExt(UiDotNetType dotNet, System.Collections.Generic.IEnumerable<ProdScan.CategoryType> categories);
    }
}
