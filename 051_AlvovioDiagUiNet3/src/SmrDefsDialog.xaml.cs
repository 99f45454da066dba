/*
 * Shows the state of the threat-scan definitions. The constructor reads the stored definition
 * version from the database, picks a text key for the engine's definition status, and exposes both
 * as read-only properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;

namespace Alvovio.Diag.Ui.Net3
{
    // Smr here is the SMR engine class (its DefStatusType), not the namespace Alvovio.Diag.Smr
    using Smr = Alvovio.Diag.Framework.Win.SMR.Smr;

    /// <summary>
    /// Interaction logic for SmrDefsDialog.xaml
    /// </summary>
    public partial class SmrDefsDialog : Window
    {
        public SmrDefsDialog( Smr.DefStatusType status )
        {
            InitializeComponent();
            this.Title = Help.UiNames.ThisApp;
            this.Owner = Application.Current.MainWindow;
            string defBaseVersion;
            try
            {
                // Any exception while opening the database or reading the value becomes null,
                // which is then handled the same as a missing version.
                using( var db = App.Current.Sdb.OpenDb() )
                    defBaseVersion = DbVar.Get<string>( db, "SpeDefVersion", string.Empty );
            }
            catch { defBaseVersion = null; }
            // For example, a stored version "5" gives a details string built from that version,
            // while null or empty gives the no-definitions key.
            if( String.IsNullOrEmpty( defBaseVersion ) )
                DefDetails = "NoScanDefs_LT";
            else
                DefDetails = LtString.Format( "ThreatScanDefs2_LT", defBaseVersion );
            switch( status )
            {
                case Smr.DefStatusType.Default:
                    DefStatus = "DefaultDefs_LT";
                    break;
                case Smr.DefStatusType.Current:
                // Unknown status shows the same text as Current.
                case Smr.DefStatusType.Unknown:
                    DefStatus = "CurrentDefs_LT";
                    break;
                // Every other status value falls through to the error text.
                default:
                    DefStatus = "DefsDlError_LT";
                    break;
            }
        }
        public string DefDetails { get; private set; }
        public string DefStatus { get; private set; }
    }
}
