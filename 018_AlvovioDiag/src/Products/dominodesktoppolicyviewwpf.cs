/*
 * Loads the view's markup, then creates a DominoDesktopPolicyViewVM for this control and uses it
 * as both the ViewModel and the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Help.Database;

namespace Alvovio.Diag.Products
{
    public partial class DominoDesktopPolicyView : UserControl
    {
        internal DominoDesktopPolicyViewVM ViewModel { get; private set; }

        public DominoDesktopPolicyView()
        {
            InitializeComponent();
            this.DataContext = ViewModel = new DominoDesktopPolicyViewVM(this);
        }
    }
}
