using System.Windows;
using System.Collections.Generic;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using static Alvovio.Help.UiProperties;

namespace Alvovio.Help
{
    /// <summary>
    /// A product described to the support tool, covering install state, version, debug options,
    /// brand and scan categories.
    /// </summary>
    public interface IProductPlugin : IPlugin
    {
        /// <summary>
        /// The only property here with a setter, so the host can assign the short name after the
        /// plug-in is created.
        /// </summary>
        string ShortName { get; set; }
        string DisplayName { get; }
        string FamilyName { get; }
        string ShortDisplayName { get; }
        bool IsInstalled { get; }
        /// <summary>
        /// Whether the product is installed, asked before the plug-in is started or loaded.
        /// </summary>
        bool QuickIsInstalled();
        /// <summary>
        /// A product can be installed and still not be shown, so IsInstalled and IsDisplayed are
        /// kept separate.
        /// </summary>
        bool IsDisplayed { get; }
        SdVersion InstalledVersion { get; }
        bool HasDebugLogging { get; }
        bool HasAdvancedDebugOptions { get; }
        DebugModel CurrentDebugSettings { get; }
        ProductBrand Brand { get; }
        /// <summary>
        /// Collection level used when the user has not picked one.
        /// </summary>
        ProductDataCollectionType DataCollectionDefault { get; }
        IEnumerable<CategoryType> CategoriesWithAdvancedScanOptions { get; }
        /// <summary>
        /// Returns an optional extension of type T; callers must handle the case where the product
        /// has none.
        /// </summary>
        T GetExtension<T>();

        /// <summary>
        /// This method is used to perform product specific scan UI customizations.  For example, changing the
        /// display name for a product.  The method is called when the scan options for the product/categories are displayed.
        /// Any UI specific customizations made within this method will only last until the next time the scan options UI
        /// is displayed.
        /// </summary>
        /// <param name="dotNet">
        /// Which version of the .NET Framework the UI is being displayed with.
        /// </param>
        /// <param name="categories">The categories that will be displayed in the UI</param>
        void DisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> categories);

        /// <summary>
        /// The Create methods build a fresh options UI for the product on each call.
        /// </summary>
        IAdvancedScanOptionsUi CreateAdvancedScanOptionsUi ();

        IAdvancedDebugOptionsUi CreateAdvancedDebugOptionsUi ();

        /// <summary>
        /// Called with the same UI version and categories as DisplayUiExt, once the scan is done.
        /// </summary>
        void ScanDone(UiDotNetType dotNet, IEnumerable<CategoryType> categories);

        /// <summary>
        /// This method is called when a saved report containing this product is loaded and
        /// displayed in the summary screen.  This method gives the file group for the product
        /// a chance to perform a post processing step on the loaded report.  The pre-processing
        /// step on the data should have already occurred in Report.Load or Report.LoadWithoutDataModel.
        /// This method is also called when a report is collected but not loaded into the summary
        /// screen.  The plug-in must be able to handle both cases.
        /// </summary>
        void OnSavedReportOpened();

        /// <summary>
        /// Receives the set of categories that were scanned.
        /// </summary>
        void OnScanCompleted(Set<CategoryType> categories);
    }
}
