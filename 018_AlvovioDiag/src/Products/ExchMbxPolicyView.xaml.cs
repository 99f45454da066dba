/*
 * Code-behind for the Exchange mailbox policy view. It creates its view model after
 * InitializeComponent and sets that one instance as both DataContext and ViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for ExchMbxPolicyView.xaml
    /// </summary>
    public partial class ExchMbxPolicyView
    {
        internal ExchMbxPolicyViewVM ViewModel { get; private set; }
        #region Init Methods

        public ExchMbxPolicyView()
        {
            InitializeComponent();
            // Building the view model opens the database and loads every policy before this
            // constructor returns.
            DataContext = ViewModel = new ExchMbxPolicyViewVM(this);
        }


        #endregion
    }
}
