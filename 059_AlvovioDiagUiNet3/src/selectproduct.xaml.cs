using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for SelectProduct.xaml
    /// </summary>
    public partial class SelectProduct : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Grid events are passed to the SelectProductViewModel. DataContext must be of that type
        /// or the casts below throw.
        /// </summary>
        public SelectProduct()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 
        /// Handle event when a combo box is created
        /// 
        /// </summary>
        private void DgvDisplay_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            ((SelectProductViewModel)this.DataContext).EditingControlShowing(sender, e);
        }

        /// <summary>
        /// 
        /// Handle event when a tooltip is needed in the grid
        /// 
        /// </summary>
        private void DgvDisplay_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            ((SelectProductViewModel)this.DataContext).CellToolTipTextNeeded(e);
        }

        /// <summary>
        /// Sends cell clicks to the view model along with the grid that sent them.
        /// </summary>
        private void DgvDisplay_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            ((SelectProductViewModel)this.DataContext).CellContentClick(sender,e);
        }
    }
}
