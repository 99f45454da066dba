using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The proxy part of the load-point and PowerEraser settings panels (SMRUiProxyViewModel).
    /// </summary>
    public partial class SMRUiProxy : UserControl
    {
        public SMRUiProxy()
        {
            InitializeComponent();
        }
    }
}
