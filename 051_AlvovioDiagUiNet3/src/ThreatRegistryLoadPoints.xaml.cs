/*
 * Code-behind that, after InitializeComponent, creates its view model with itself and uses that
 * one object as both DataContext and ViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for ThreatRegistryLoadPoints.xaml
    /// </summary>
    public partial class ThreatRegistryLoadPoints : UserControl
    {
        public ThreatRegistryLoadPoints()
        {
            InitializeComponent();
            DataContext = ViewModel = new ThreatRegistryLoadPointsVM(this);
        }

        internal ThreatRegistryLoadPointsVM ViewModel { get; private set; }
    }
}
