using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The media server's silent scan extension (RunSilent asks the product for it): the collection
    /// choices its scan categories pre-check are saved as enabled scripts, as BeOption.Save saves
    /// the ones checked on the scan page.
    /// </summary>
    public class BE_MSExtendedScanOptions : ISilentScan
    {
        public void SilentScan(List<string> productList, List<CategoryType> scan_categories)
        {
            using (var db = App.Current.Sdb.OpenDb())
            {
                BeOption.Save(db, BeOption.CreateBeOptionList(scan_categories));
            }
        }
    }

    /// <summary>
    /// The remote agent's silent scan extension: BeOption.Save enables the scripts for both products.
    /// </summary>
    public class BE_RAExtendedScanOptions : BE_MSExtendedScanOptions
    {
    }
}
