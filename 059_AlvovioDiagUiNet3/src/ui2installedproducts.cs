/*
 * Widget listing every installed product as a row, each with the brand that decides its
 * visibility. The header identifier comes from the product display mode and is recalculated
 * whenever a shared UI property changes.
 */
using System.Windows.Controls;

using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using System.ComponentModel;
using Alvovio.Diag;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3 {
   public class Ui2InstalledProducts : Ui2WidgetVM {
      public Ui2InstalledProducts()
         : base(GetHeaderLTID()) {
         foreach (Product product in ((AppUi)BrileRoUi3.Current).InstalledProductList) {
            // Each row shows the product's name with its version, and its own view model decides
            // whether the row is visible.
            base.Col.Add(new Ui2InstalledProductVM(product.DisplayNameWithVersion, GetBrand(product)).View);
         }
         // Raised after all rows are added, so the view picks up the filled collection.
         this.OnPropertyChanged("Col");
         (UiProperties.Current as NotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(Current_PropertyChanged);
      }

      void Current_PropertyChanged(object sender, PropertyChangedEventArgs e) {
         // Any property change resets the title, and UpdateIsoText is then called so the text
         // follows the new title.
         Title = GetHeaderLTID();
         this.UpdateIsoText();
      }

      /// <summary>
      /// A product with no registered plugin gets Both.
      /// </summary>
      static private ProductBrand GetBrand(Product product) {
         IProductPlugin productPlugin;
         if (App.Current.ProductPlugins.TryGetValue(product.ShortName, out productPlugin)) {
            return productPlugin.Brand;
         }
         return ProductBrand.Both;
      }

      /// <summary>
      /// Consumer mode gives DetectedConsumerProducts_LT and Endpoint gives
      /// DetectedEnterpriseProducts_LT. Every other mode value falls back to DetectedProducts_LT.
      /// </summary>
      static private string GetHeaderLTID() {
         switch (UiProperties.Current.UiProductDisplayMode) {
            case ProductBrand.Consumer:
               return "DetectedConsumerProducts_LT";
            case ProductBrand.Endpoint:
               return "DetectedEnterpriseProducts_LT";
            default:
               return "DetectedProducts_LT";
         }
      }
   }
}
