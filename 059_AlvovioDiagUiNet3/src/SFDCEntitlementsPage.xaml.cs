/*
 * Hosts the entitlements page control, creating its view model with a reference back to this page
 * and exposing it through the layout root's data context.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows.Controls;
    using Alvovio.Diag.Framework.Sfdc;
    using Alvovio.Diag.Framework;
    using System.Windows;
    using Alvovio.Diag.Tables;


    public partial class SfdcEntitlementsPage : UserControl
    {
        /// <summary>
        /// Yields null if the data context holds anything other than this view model.
        /// </summary>
        internal SfdcEntitlementsPageVM ViewModel { get { return LayoutRoot.DataContext as SfdcEntitlementsPageVM; } }
        public SfdcEntitlementsPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since LayoutRoot is only assigned once the markup
            // loads.
            LayoutRoot.DataContext = new SfdcEntitlementsPageVM(this);
        }
    }
}
