/*
 * Code-behind for the reproduce page view; it only loads the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    public partial class Reproduce : UserControl
    {
        public Reproduce()
        {
            InitializeComponent();
        }
    }
}
