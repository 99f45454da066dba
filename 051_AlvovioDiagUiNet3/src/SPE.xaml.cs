using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The PowerEraser page (SpePage): the scan list of the session's PowerEraser results.
    /// </summary>
    public partial class SPE : UserControl
    {
        public SPE()
        {
            InitializeComponent();
        }
    }
}
