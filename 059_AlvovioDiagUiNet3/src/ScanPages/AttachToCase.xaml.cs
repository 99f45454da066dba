/*
 * Code-behind for the attach-to-case control; it only loads its markup.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    public partial class AttachToCase : UserControl
    {
        public AttachToCase()
        {
            InitializeComponent();
        }
    }
}
