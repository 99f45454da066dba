using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for home2.xaml
    /// </summary>
  public partial class Home2 : UserControl
  {
    public Home2()
    {
      InitializeComponent();
    }
  }
}
