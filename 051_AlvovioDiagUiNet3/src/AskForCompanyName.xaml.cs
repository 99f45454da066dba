using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Asks for the customer's company name before the proactive-service document is saved
    /// (AskForCompanyNameVM).
    /// </summary>
    public partial class AskForCompanyName : Window
    {
        public AskForCompanyName()
        {
            InitializeComponent();
        }
    }
}
