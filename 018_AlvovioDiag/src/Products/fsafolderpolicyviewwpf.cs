/*
 * Loads the markup, then builds an FSAFolderPolicyViewVM for this control and sets it as both the
 * ViewModel property and the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.Database;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public partial class FSAFolderPolicyView : UserControl
    {
        internal FSAFolderPolicyViewVM ViewModel { get; private set;}

        public FSAFolderPolicyView()
        {
            InitializeComponent();
            this.DataContext = ViewModel = new FSAFolderPolicyViewVM(this);
        }
    }
}
