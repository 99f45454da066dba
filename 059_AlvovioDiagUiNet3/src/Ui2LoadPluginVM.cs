/*
 * Wraps a LoadPlugins control in an observable collection for the view to show, with its own
 * plugins-loading display turned off. When the wrapped control's view model closes, this view
 * model closes too, so the close passes outward to whatever listens on this view model's Closed
 * event.
 */
using System.Windows.Controls;
using System.Collections.ObjectModel;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3 {
   [Localize]
   public class Ui2LoadPluginVM : UserControlViewModel<Ui2LoadPlugin> {
      public ObservableCollection<UserControl> Col { get; set; }
      public LtString TextWillBeAvail { get; set; }

      private LoadPlugins _LoadPlugins;

      public Ui2LoadPluginVM() {
         Col = new ObservableCollection<UserControl>();

         _LoadPlugins = new LoadPlugins();
         _LoadPlugins.ViewModel.IsPluginsLoadingDisplayed = false;
         _LoadPlugins.ViewModel.Closed += new ViewModelEventHandler(_LoadPluginsViewModel_Closed);
         Col.Add(_LoadPlugins);
         // Holds a localization identifier, which is assigned to the LtString property by implicit
         // conversion.
         TextWillBeAvail = "ScansWillBeAvailable_LT";
       }

      private void _LoadPluginsViewModel_Closed(object sender, object eventArgs) {
         Close(null);
      }
   }
}
