/*
 * Widget titled Scans_LT that wraps a single Ui2LoadPluginVM view. When that view model closes,
 * this widget closes itself, and Home2VM listens for that close to swap in the action widget.
 */
using System.Windows.Controls;

using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net3 {
   public class Ui2LoadPlugins : Ui2WidgetVM{
      public Ui2LoadPlugins()
         : base("Scans_LT") {

         Ui2LoadPluginVM loadPluginsViewModel = new Ui2LoadPluginVM();
         loadPluginsViewModel.Closed += new ViewModelEventHandler(load_Closed);
         base.Col.Add(loadPluginsViewModel.View);
             }

      private void load_Closed(object sender, object eventArgs) {
            base.Close(null);
      }
   }
}
