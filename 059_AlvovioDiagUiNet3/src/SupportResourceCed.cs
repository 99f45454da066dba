/*
 * A support resource whose click opens a context menu of links. It looks up the rows for its Key
 * in the database and adds brand-wide all-products entries unless limited to specific products. It
 * then translates and sorts the per-product names and lists those whose brand is displayed. Each
 * menu item carries an id built by ResourceClicked.CreateError from Key and a link id, and
 * clicking it pings that id and opens it as a CED link. Training links skip all of this and open
 * the training KB link directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.UI;
namespace Alvovio.Diag.Ui.Net3
{
    public class SupportResourceCed : SupportResource
    {
        public SupportResourceCed(object icon, string name, string tooltip, BrileRoLink.Key key, ProductBrand brand = ProductBrand.kAll)
            : base(icon, name, tooltip, key, brand)
        { }

        public override ICommand Clicked
        {
            get
            {
                // Each read of Clicked builds a new RelayCommand that calls LaunchUrlSet.
                return new RelayCommand(
                    o =>
                    {
                        LaunchUrlSet();
                    }
                    );
            }
        }

        private void LaunchUrlSet()
        {
            if (IsTrainingLink)
            {
                var link = new CedLink() { KbClick = "brilero.producttraining", Type = KbClickType.Training };
                link.Click();
                return;
            }

            List<BrileRoLink> urls = new List<BrileRoLink>();
            // A failed lookup leaves the list empty, so the menu then holds only the all-products
            // entries or the placeholder.
            try
            {
                using (var db = Alvovio.Diag.Framework.App.Current.Sdb.OpenDb())
                {
                    urls.AddRange(BrileRoLink.LookupList(db, new SqlWhere().And(BrileRoLinksTbl.Key_LTH, SqlWhere.Operator.kEqual, (int)Key)));
                }
            }
            catch
            {
                urls.Clear();
            }

            string msg_all_ent_products = "AllEnterpriseProducts_LT";
            string msg_all_selsarex_products = "AllSelsarexProducts_LT";
            string selsarex_tag = "Selsarex";

            ContextMenu context_menu = new ContextMenu();
            if (!SpecificProductsOnly)
            {
                // Only include 'all' options if not being filtered for a specific 'Product'
                if (UiProperties.Current.IsUiProductDisplayed(ProductBrand.kAlvovio))
                    context_menu.Items.Add(CreateMenuItem(msg_all_ent_products, CreateCedId("")));
                if (UiProperties.Current.IsUiProductDisplayed(ProductBrand.kSelsarex))
                    context_menu.Items.Add(CreateMenuItem(msg_all_selsarex_products, CreateCedId(selsarex_tag)));
            }

            // Translate the names to distinguish menu items with the same English name.
            try
            {
                using (DbLang lang_db = Alvovio.Diag.Framework.App.Current.Sdb.OpenDbLang())
                {
                    foreach (var url in urls)
                    {
                        url.ForProduct = LtStringEx.Translate(url.ForProduct, "en", lang_db);
                    }
                }
                // If translation fails, the catch still sorts whatever names the list holds, so
                // the menu stays ordered.
                urls.Sort((a, b) => a.ForProduct.CompareTo(b.ForProduct));
            }
            catch
            {
                urls.Sort((a, b) => a.ForProduct.CompareTo(b.ForProduct));
            }


            foreach (BrileRoLink url in urls)
            {
                // Per-product rows are listed only for the SearchKb and ProductLandingPage keys,
                // and only when their brand is displayed; other keys show just the all-products
                // entries.
                if (UiProperties.Current.IsUiProductDisplayed((ProductBrand)url.Brand))
                {
                    if ((Key == BrileRoLink.Key.SearchKb) || (Key == BrileRoLink.Key.ProductLandingPage))
                    {
                        context_menu.Items.Add(CreateMenuItem(url.ForProduct, CreateCedId(url.CedId)));
                    }
                }
            }
            // With exactly one item, its command runs at once, and the menu below is still opened
            // showing that item.
            if (context_menu.Items.Count == 1)
            {
                MenuItem item = context_menu.Items[0] as MenuItem;
                if ((item != null) && (item.Command != null) && (item.Command.CanExecute(null)))
                {
                    item.Command.Execute(null);
                }
            }
            // An empty menu gets a disabled placeholder so that opening it still shows something.
            if (context_menu.Items.Count == 0)
            {
                context_menu.Items.Add(new MenuItem()
                {
                    IsEnabled = false,
                    Header = new LtTextBlock() { Text = "NoItemsToDisplay_LT" }
                });
            }
            context_menu.IsOpen = true;
        }

        private string CreateCedId(string id)
        {
            return ResourceClicked.CreateError(Key, id);
        }

        /// <summary>
        /// LaunchResource receives override_tag when one is given, else ced_id; the callers here
        /// pass only ced_id, so clicks take its string branch.
        /// </summary>
        private MenuItem CreateMenuItem(string product, string ced_id, object override_tag = null)
        {
            return new MenuItem()
            {
                Header = new LtTextBlock() { Text = product },
                Command = new RelayCommand(LaunchResource),
                CommandParameter = override_tag ?? ced_id
            };
        }

        /// <summary>
        /// A BrileRoLink parameter is only pinged, while any other non-null parameter is pinged and
        /// then opened through its string form. A null parameter does nothing.
        /// </summary>
        private void LaunchResource(object parameter)
        {
            try
            {
                var ms = parameter as BrileRoLink;
                if (ms != null)
                {
                    SupportResourcePing.Send(ResourceClicked.CreateError(ms.WhichLink, String.Empty));
                }
                else if (parameter != null)
                {
                    SupportResourcePing.Send(parameter.ToString());

                    var link = new CedLink() { KbClick = parameter.ToString(), Type = KbClickType.Resource };
                    link.Click();
                }
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio("Error launching URL", "SupportResourceCed");
            }
        }
    }
}
