using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// View of the page of the merge wizard where the customer name is entered (AddCustomerNameVM).
    /// </summary>
    public partial class AddCustomerName : UserControl
    {
        public AddCustomerName()
        {
            InitializeComponent();
        }
    }
}
