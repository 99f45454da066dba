/*
 * View model for one installed-product row. It holds a display name and a brand, and works out
 * visibility by masking the brand against the current product display mode. It raises IsVisible
 * again whenever any shared UI property changes.
 */
using System.ComponentModel;
using System.Windows.Controls;

using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3 {
   public class Ui2InstalledProductVM : UserControlViewModel<Ui2InstalledProduct> {

      public string Name { get; set; }

      public ProductBrand Brand { get; private set; }

      public bool IsVisible {
         get {
            // The brand is treated as a flag set: the row is visible whenever its flags overlap
            // the display mode at all.
            return (UiProperties.Current.UiProductDisplayMode & this.Brand) != ProductBrand.None;
         }

      }

      public Ui2InstalledProductVM(string name, ProductBrand brand) {
         this.Name = name;
         this.Brand = brand;

         (UiProperties.Current as NotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(Current_PropertyChanged);
      }

      void Current_PropertyChanged(object sender, PropertyChangedEventArgs e) {
         // Fires for every property change on UiProperties.Current, not just the display mode.
         OnPropertyChanged("IsVisible");
      }
   }


}
