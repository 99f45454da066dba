using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>The window of DebugActionDlgVM.</summary>
    public partial class DebugActionDlg : Window
    {
        public DebugActionDlg()
        {
            InitializeComponent();
        }
    }
}
