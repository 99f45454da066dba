/*
 * Builds the list of per-product debug option pages for the advanced debug options window. Each
 * pair supplies a scan extension and the debug model it returned. A null model marks debug as off
 * for that product, and the page then shows the product plugin's current debug settings instead.
 * Both constructors share Init, and only one of them passes the owning window to the base class.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class AdvDebugOptsViewModel : WindowViewModel<AdvDebugOpts>
    {
        public LtString Title { get; set; }
        public LtString OkStr { get; set; }
        public LtString CancelStr { get; set; }

        [Localize]
        public ObservableCollection<AdvDebugPage> Pages { get; set; }

        public AdvDebugOptsViewModel(List<KeyValuePair<ScanUiExt, DebugModel>> pages)
        {
            Init(pages);
        }

        /// <summary>
        /// Hands the owning AdvDebugOpts window to the base view model, which the
        /// parameterless-window constructor does not.
        /// </summary>
        public AdvDebugOptsViewModel(List<KeyValuePair<ScanUiExt, DebugModel>> pages, AdvDebugOpts control)
            : base(control)
        {
            Init(pages);
        }

        void Init(List<KeyValuePair<ScanUiExt, DebugModel>> pages)
        {
            Title = (LtString) UiNames.ThisApp;
            OkStr = (LtString)"Ok_LT";
            CancelStr = (LtString)"Cancel_LT";
            Pages = new ObservableCollection<AdvDebugPage>(CreatePages(pages));
        }

        List<AdvDebugPage> CreatePages(List<KeyValuePair<ScanUiExt, DebugModel>> pages)
        {
            List<AdvDebugPage> advPages = new List<AdvDebugPage>();
            foreach (var page in pages)
            {
                bool enabled = true;
                DebugModel model = page.Value;

                // If debugModel returned is null, it means Debug is not enabled for this scan module
                if (model == null)
                {
                    enabled = false;
                    IProductPlugin plugin;
                    if (App.Current.ProductPlugins.TryGetValue(page.Key.ShortName, out plugin))
                        model = plugin.CurrentDebugSettings;
                }

                AdvDebugPage advPage = new AdvDebugPage()
                {
                    ProductShortName = page.Key.ShortName,
                    ProductDisplayName = (LtString)page.Key.ProductWrite.Name,
                    ProductDebugSettingsVM = page.Key.CreateUiViewModel(model),
                    IsProductDebugEnabled = enabled
                };
                advPages.Add(advPage);
            }
            return advPages;
        }
    }
}
