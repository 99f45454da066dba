/*
 * Code-behind for the initializing view: a click on either brand image passes that brand to the
 * view model held in DataContext.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3
{
  public partial class Initializing : UserControl
  {
    public Initializing()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Read again on each click, so it follows whatever DataContext holds at that moment.
    /// </summary>
    InitializingVM ViewModel { get { return DataContext as InitializingVM; } }

    void SelsarexProducts_Click(object sender, MouseButtonEventArgs e)
    {
      ViewModel.OnBrandClicked(Help.ProductBrand.Selsarex);
    }

    void AlvovioProducts_Click(object sender, MouseButtonEventArgs e)
    {
      ViewModel.OnBrandClicked(Help.ProductBrand.Alvovio);
    }
  }
}
