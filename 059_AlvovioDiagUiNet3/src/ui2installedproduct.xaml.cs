/*
 * Code-behind for the installed-product row; it only loads the XAML.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3 {
   public partial class Ui2InstalledProduct : UserControl {
      public Ui2InstalledProduct() {
         this.InitializeComponent();
      }
   }
}
