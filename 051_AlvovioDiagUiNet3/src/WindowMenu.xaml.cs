/*
 * Code-behind that initializes the menu control and creates its view model without keeping a
 * reference to it.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for WindowMenu.xaml
    /// </summary>
    public partial class WindowMenu : UserControl
    {
        public WindowMenu()
        {
            this.InitializeComponent();
            new WindowMenuViewModel(this);
        }
    }
}
