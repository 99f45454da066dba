using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for BulletMessageBox.xaml
    /// </summary>
    public partial class BulletMessageBox : Window
    {
        public BulletMessageBox()
        {
            InitializeComponent();
        }
    }
}
