using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for Welcome.xaml
    /// </summary>
    public partial class Welcome : UserControl
    {
        /// <summary>
        /// View bound to WelcomeViewModel.
        /// </summary>
        public Welcome ()
        {
            InitializeComponent ();
        }
    }
}
