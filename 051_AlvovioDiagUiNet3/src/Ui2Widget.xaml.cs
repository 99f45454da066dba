/*
 * Code-behind for a generic widget whose view model is set as DataContext from outside. Update
 * asks that view model to refresh each of its child widgets.
 */
using Alvovio.Diag.Ui;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
   public partial class Ui2Widget : UserControl
   {
      internal Ui2WidgetVM ViewModel
      {
         get
         {
            return DataContext as Ui2WidgetVM;
         }
      }

      public Ui2Widget()
      {
         InitializeComponent();
      }

      public void Update(object sender, object eventArgs)
      {
         ViewModel.UpdateFromView();
      }
   }
}
