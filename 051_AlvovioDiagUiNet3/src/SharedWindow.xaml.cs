using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class SharedWindow : UserControl
    {
        /// <summary>
        /// All content is placed by SharedWindowViewModel.Panel into BrileRoView.
        /// </summary>
        public SharedWindow()
        {
            InitializeComponent();
        }
    }
}
