/*
 * After InitializeComponent, constructs a DominoMbxPolicyViewVM for this control and stores it as
 * both the ViewModel and the DataContext for bindings.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Help.Database;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public partial class DominoMbxPolicyView : UserControl
    {
        internal DominoMbxPolicyViewVM ViewModel { get; private set;}

        public DominoMbxPolicyView()
        {
            InitializeComponent();
            this.DataContext = ViewModel = new DominoMbxPolicyViewVM(this);
        }
    }
}
