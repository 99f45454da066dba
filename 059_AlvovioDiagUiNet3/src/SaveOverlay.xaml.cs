/*
 * Code-behind for the save overlay control; it only loads its markup.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class SaveOverlay : UserControl
    {
        public SaveOverlay()
        {
            InitializeComponent();
        }
    }
}
