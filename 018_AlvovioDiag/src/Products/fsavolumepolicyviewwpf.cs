/*
 * Once InitializeComponent has run, creates an FSAVolumePolicyViewVM for this control and assigns
 * it to both ViewModel and DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    public partial class FSAVolumePolicyView : UserControl
    {
        internal FSAVolumePolicyViewVM ViewModel { get; private set; }
    
        public FSAVolumePolicyView()
        {
            InitializeComponent();
            this.DataContext = ViewModel = new FSAVolumePolicyViewVM(this);
        }
    }
}
