/*
 * Code-behind for the plugin-loading view; it builds its own view model, passing itself in, and
 * stores it as DataContext.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
  public partial class LoadPlugins : UserControl
  {
    public LoadPlugins()
    {
      InitializeComponent();
      DataContext = new LoadPluginsViewModel(this);
    }

    internal LoadPluginsViewModel ViewModel
    {
      get { return DataContext as LoadPluginsViewModel; }
    }
  }
}
