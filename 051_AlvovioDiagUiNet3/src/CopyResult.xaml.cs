using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The list of files a copy could not take (CopyResultVM).
    /// </summary>
    public partial class CopyResult : Window
    {
        public CopyResult()
        {
            InitializeComponent();
        }
    }
}
