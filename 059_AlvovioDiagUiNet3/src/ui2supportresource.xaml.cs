/*
 * Code-behind for a support resource item. On a mouse click it marks the event handled, so it goes
 * no further up the element tree, and calls the view model's Clicked.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3 {
   /// <summary>
   /// Interaction logic for Ui2SupportResource.xaml
   /// </summary>
   public partial class Ui2SupportResource : UserControl {
      private Ui2SupportResourceVM ViewModel { get { return this.DataContext as Ui2SupportResourceVM; } }

      public Ui2SupportResource() {
         InitializeComponent();
      }

      public void Clicked(object sender, MouseButtonEventArgs e) {
         e.Handled = true;
         ViewModel.Clicked();
      }
   }
}
