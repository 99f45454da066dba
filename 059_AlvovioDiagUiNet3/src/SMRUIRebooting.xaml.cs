/*
 * Code-behind for the rebooting user control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class SMRUiRebooting
    {
        public SMRUiRebooting()
        {
            this.InitializeComponent();
        }
    }
}
