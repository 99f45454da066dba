using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>The last page of the support-case upload: where the file went, or why it did not.</summary>
    public partial class SfdcConfirmUploadPage : UserControl
    {
        public SfdcConfirmUploadPage()
        {
            InitializeComponent();
            LayoutRoot.DataContext = ViewModel = new SfdcConfirmUploadPageVM(this);
        }

        internal SfdcConfirmUploadPageVM ViewModel { get; private set; }
    }
}
