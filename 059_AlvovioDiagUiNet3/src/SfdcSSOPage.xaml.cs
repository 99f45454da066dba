using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>The single sign-on page of the support-case upload.</summary>
    public partial class SfdcSSOPage : UserControl
    {
        public SfdcSSOPage()
        {
            InitializeComponent();
            LayoutRoot.DataContext = ViewModel = new SfdcSSOPageVM(this);
        }

        internal SfdcSSOPageVM ViewModel { get; private set; }
    }
}
