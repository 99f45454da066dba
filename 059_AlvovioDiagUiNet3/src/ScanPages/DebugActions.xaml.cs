using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>The page of the reproduce step that runs the debug actions and shows how each went.</summary>
    public partial class DebugActions : UserControl
    {
        public DebugActions()
        {
            InitializeComponent();
        }
    }
}
