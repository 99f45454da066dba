/*
 * Code-behind for the LpaBestPractice view, which creates its own view model and passes itself to
 * it.
 */
using System.Windows.Controls;


namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for LpaBestPractice.xaml
    /// </summary>
    public partial class LpaBestPractice : UserControl
    {
        public LpaBestPractice()
        {
            InitializeComponent();
            DataContext = new LpaBestPracticeVM(this);
        }   
    }
}
