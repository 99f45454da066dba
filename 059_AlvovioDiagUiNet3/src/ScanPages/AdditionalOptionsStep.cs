/*
 * Builds the wizard step that holds the extra scan option pages. Each scan product whose plugin
 * supplies an advanced-options UI is grouped by that UI's key, so products sharing a key share a
 * single page. An additional-files page is then appended. Apply later pushes the settings from
 * every visible page that implements IAdditionalOptionsVM.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Help;

using Literal = System.String;

using System.Windows.Controls;
namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    public class AdditionalOptionsStep : ScanStep
    {
        public AdditionalOptionsStep(ScanOverlayVM dialog)
            : base(dialog)
        { 
            SetTitle();

            Dictionary<string, AdditionalProductOptionsVM> dic = new Dictionary<string, AdditionalProductOptionsVM>();
            IEnumerable<CategoryType> categories = ScanDialog.GetScanCategories();

            foreach (ProductItem item in dialog.ScanProducts)
            {
                IAdvancedScanOptionsUi ui = item.Plugin.CreateAdvancedScanOptionsUi();
                if (ui != null)
                {
                    // When the key already has a page, only the product is added to it. The UI
                    // instance just created for this product is not attached to any page.
                    if (dic.ContainsKey(ui.Key))
                    {
                        AdditionalProductOptionsVM mm = dic[ui.Key];
                        mm.AddProduct(item);
                    }
                    else
                    {
                        // The UI receives the categories selected at construction time. Later
                        // changes reach it through the page's dialog property handler.
                        ui.OnCategorySelectionChanged(categories);
                        AdditionalProductOptionsVM vm = new AdditionalProductOptionsVM(this, item, ui);
                        ui.ScanDialog = vm;
                        dic[ui.Key] = vm;
                        AddPage(vm);
                    }
                }
            }

            // The files page is added after the loop, so it always comes after every product page.
            AddPage(new AdditionalFilesVM(this));
        }

        void SetTitle()
        {
            ScanOverlayVM.Mode mode = ScanDialog.ScanMode;
            if (mode == ScanOverlayVM.Mode.CustomFilesOnly)
            {
                Title = "ChooseFiles_LT";
            }
            else
            {
                Title = "AdditionalOptions_LT";
            }
        }

        public void Apply()
        {
            foreach (IWizardPage page in this.Pages)
            {
                // Hidden pages are skipped, so options for unchecked products or unselected
                // categories are not applied.
                if (page.IsVisible)
                {
                    IAdditionalOptionsVM addi = page as IAdditionalOptionsVM;
                    if (addi != null)
                    {
                        addi.Apply();
                    }
                }
            }
        }
    }
}
