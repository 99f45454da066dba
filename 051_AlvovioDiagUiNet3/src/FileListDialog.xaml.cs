using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for FileListDialog.xaml
    /// </summary>
    public partial class FileListDialog : Window
    {
        public FileListDialog()
        {
            InitializeComponent();
        }
    }
}
