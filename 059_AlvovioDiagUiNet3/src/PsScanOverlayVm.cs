using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3.ScanPages;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The scan wizard of a product's proactive service: it scans the products it names, for
    /// their proactive service and health checks; the product gives the steps (AddPages).
    /// </summary>
    public abstract class PsScanOverlayVm : ScanOverlayVM
    {
        protected PsScanOverlayVm(Mode mode, bool isCancelExit) : base(mode, isCancelExit)
        {
            DataCollectionType = ProductDataCollectionType.ProactiveFull;
            foreach (var name in ProactiveServiceAndHealthChecks)
            {
                IProductPlugin plugin;
                if (App.Current.ProductPlugins.TryGetValue(name, out plugin))
                    ScanProducts.Add(new ProductItem(plugin) { IsChecked = true });
            }
            // these are scanned for their health checks, not for the proactive service
            foreach (var name in HealthChecks)
            {
                IProductPlugin plugin;
                if (App.Current.ProductPlugins.TryGetValue(name, out plugin))
                {
                    ScanProducts.Add(new ProductItem(plugin) { IsChecked = true });
                    FilterOutScan(name, Alvovio.Diag.Database.ProdScan.CategoryType.ProactiveServices);
                }
            }
        }

        /// <summary>The short names of the products scanned.</summary>
        protected abstract IEnumerable<string> ProactiveServiceAndHealthChecks { get; }

        /// <summary>The short names of the products scanned for their health checks only.</summary>
        protected virtual IEnumerable<string> HealthChecks
        {
            get { return new string[0]; }
        }
    }
}
