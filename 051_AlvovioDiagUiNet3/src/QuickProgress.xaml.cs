using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The small modal progress window of QuickProgressVM.
    /// </summary>
    public partial class QuickProgress : Window
    {
        public QuickProgress()
        {
            InitializeComponent();
        }
    }
}
