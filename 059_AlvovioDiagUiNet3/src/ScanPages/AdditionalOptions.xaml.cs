using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>The frame of an additional-options page: its title, its place among the pages and the page itself.</summary>
    public partial class AdditionalOptions : UserControl
    {
        public AdditionalOptions()
        {
            InitializeComponent();
        }
    }
}
