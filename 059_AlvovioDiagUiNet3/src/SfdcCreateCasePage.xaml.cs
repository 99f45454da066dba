/*
 * Loads the markup first, so LayoutRoot exists, then binds it to a new view model built with this
 * control; ViewModel casts it back.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class SfdcCreateCasePage : UserControl
    {
        public SfdcCreateCasePage()
        {
            InitializeComponent();
            LayoutRoot.DataContext = new SfdcCreateCasePageVM(this);
        }

        internal SfdcCreateCasePageVM ViewModel
        {
            get { return LayoutRoot.DataContext as SfdcCreateCasePageVM; }
        }
    }
}
