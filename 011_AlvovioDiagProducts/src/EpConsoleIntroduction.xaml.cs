using System.Windows.Controls;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The top section of the console scan's database credentials step (as DLP's DLPIntroduction).
    /// </summary>
    public partial class EpConsoleIntroduction : UserControl
    {
        public EpConsoleIntroduction()
        {
            InitializeComponent();
        }
    }
}
