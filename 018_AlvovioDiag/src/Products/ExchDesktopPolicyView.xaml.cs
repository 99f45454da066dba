/*
 * Code-behind for the Exchange desktop policy view. It creates its view model once the XAML is
 * loaded and uses that one instance as both the binding source and ViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for ExchDesktopPolicyView.xaml
    /// </summary>
    public partial class ExchDesktopPolicyView
    {
        internal ExchDesktopPolicyViewVM ViewModel { get; private set; }
        #region Init Methods

        public ExchDesktopPolicyView()
        {
            InitializeComponent();
            // The view model's constructor reads the database at once, so this constructor blocks
            // until every policy has been built.
            DataContext = ViewModel = new ExchDesktopPolicyViewVM(this);
        }


        #endregion
    }
}
