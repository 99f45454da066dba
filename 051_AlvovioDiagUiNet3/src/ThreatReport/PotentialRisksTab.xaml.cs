/*
 * Hosts the potential-risks tab and passes its work to one view model, which the constructor
 * creates and keeps as both the data context and a private property.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using HD = Alvovio.DiagTables;

namespace Alvovio.Diag.Ui.Net3.ThreatReport
{
    /// <summary>
    /// Interaction logic for PotentialRisksTab.xaml
    /// </summary>
    public partial class PotentialRisksTab : UserControl
    {
        public PotentialRisksTab()
        {
            InitializeComponent();

            this.DataContext = ViewModel = new Net3.ThreatReport.PotentialRisksTabVM( this );
        }
        private PotentialRisksTabVM ViewModel { get; set; }


        /// <summary>
        /// Reruns the view model's score filter whenever this handler fires.
        /// </summary>
        void QuickScoreFilter_SelectionChangedByUser( object sender, RoutedEventArgs e )
        {
            this.ViewModel.ApplyScoreFilter();
        }

        /// <summary>
        /// Lets code in the same assembly send a command string to this tab's view model.
        /// </summary>
        internal void ExecuteSubcommand( string command )
        {
            this.ViewModel.ExecuteSubcommand( command );
        }
        
    }
}
