using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for FileViewer.xaml
    /// </summary>
    public partial class FileViewer : UserControl
    {
        /// <summary>
        /// Shows only the empty Grid declared in FileViewer.xaml.
        /// </summary>
        public FileViewer()
        {
            InitializeComponent();
        }
    }
}
