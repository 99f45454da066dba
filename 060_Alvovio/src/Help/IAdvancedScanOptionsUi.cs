using System.Collections.Generic;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Help
{
    /// <summary>
    /// A product's advanced scan options panel, made by IProductPlugin.CreateAdvancedScanOptionsUi.
    /// The scan wizard shows one page per Key (products with the same key share it), titled with
    /// TitleLTID, tells it the chosen categories and has it Apply what the user chose.
    /// </summary>
    public interface IAdvancedScanOptionsUi
    {
        string Key { get; }
        string TitleLTID { get; }
        bool IsVisible { get; }
        object Control { get; }
        IScanPageUi ScanDialog { get; set; }
        void Apply();
        void OnCategorySelectionChanged(IEnumerable<CategoryType> categories);
    }
}
