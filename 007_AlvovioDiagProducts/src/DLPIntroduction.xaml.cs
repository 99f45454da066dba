/*
 * Code-behind for the DLP introduction control; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for DLPIntroduction.xaml
    /// </summary>
    public partial class DLPIntroduction : UserControl
    {
        public DLPIntroduction()
        {
            InitializeComponent();
        }
    }
}
