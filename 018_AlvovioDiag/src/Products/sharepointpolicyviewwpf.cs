/*
 * Loads the markup, then constructs a SharepointPolicyViewVM for this view and makes it both the
 * ViewModel and the DataContext for bindings.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.Database;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public partial class SharepointPolicyView : UserControl
    {

        internal SharepointPolicyViewVM ViewModel { get; private set;}



        public SharepointPolicyView()
        {
            InitializeComponent();
            this.DataContext = ViewModel = new SharepointPolicyViewVM(this);
        }

    }
}
