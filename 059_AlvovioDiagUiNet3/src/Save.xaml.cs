using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for Save.xaml
    /// </summary>

    public partial class Save : UserControl
    {
        /// <summary>
        /// Host control for the save menu page; it only contains a SaveReport.
        /// </summary>
        public Save()
        {
            InitializeComponent();
        }
    }
}
