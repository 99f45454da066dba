/*
 * Code-behind for the plugin-loading view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3 {
   public partial class Ui2LoadPlugin : UserControl {
      public Ui2LoadPlugin() {
         this.InitializeComponent();
      }
   }
}
