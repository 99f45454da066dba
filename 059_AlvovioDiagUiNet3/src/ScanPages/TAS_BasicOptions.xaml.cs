/*
 * Backs the basic threat-scan options page. Its view model copies ThreatScanSettings.Current into
 * bindable flags when it is constructed, and SaveConfig writes them back. The system-files option
 * is locked when its stored state is Required. The load-point and rootkit options are locked once
 * the load-point scan has completed. SaveConfig writes only the options whose Enable flag is true,
 * so a locked setting keeps its stored value.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	///----------------------------------------------------------------------
	/// <summary>
	/// 	Interaction logic for TAS_BasicOptions.xaml
	/// </summary>
	///----------------------------------------------------------------------
	public partial class TAS_BasicOptions: System.Windows.Controls.UserControl
	{

		///----------------------------------------------------------------------
		public TAS_BasicOptions()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
			this.DataContext = this.ViewModel = new TAS_BasicOptionsVM(this);
		}

		//----------------------------------------------------------------------
		internal TAS_BasicOptionsVM ViewModel {
			get;
			private set;
		}
	}

	internal class TAS_BasicOptionsVM: UserControlViewModel<TAS_BasicOptions>
	{
		private bool _ScanForRootkits;

		internal TAS_BasicOptionsVM(TAS_BasicOptions control) :
			base(control)
		{
            ThreatScanSettings settings = ThreatScanSettings.Current;
            // With no current settings every flag keeps its default of false, so all options start
            // unchecked and disabled.
            if (settings != null)
            {
                // Any state other than Off, Required included, shows as checked.
                this.ScanSystemFiles = (settings.ScanSystemFiles != ThreatScanSettings.State.Off);
                this.ScanForRootkits = settings.ScanForRootkits;

                this.EnableScanLoadPoints = !settings.ScanLPCompleted;
                this.EnableScanSystemFiles = (settings.ScanSystemFiles != ThreatScanSettings.State.Required);
                this.EnableScanForRootkits = !settings.ScanLPCompleted;
            }
		}

		//----------------------------------------------------------------------
		public bool EnableScanLoadPoints {
			get;
			set;
		}

		//----------------------------------------------------------------------
		public bool ScanSystemFiles {
			get;
			set;
		}

		//----------------------------------------------------------------------
		public bool EnableScanSystemFiles {
			get;
			set;
		}

		//----------------------------------------------------------------------
		public bool EnableScanForRootkits {
			get;
			set;
		}

		//----------------------------------------------------------------------
		public bool ScanForRootkits {
			get {
				return _ScanForRootkits;
			}
			set {
				this._ScanForRootkits = value;
				OnPropertyChanged("ScanForRootkits");
			}
		}
#region User Configuration Values


		//----------------------------------------------------------------------
		internal void SaveConfig()
		{
			// Assumes ThreatScanSettings.Current is set by the time the page is saved.
			ThreatScanSettings settings = ThreatScanSettings.Current;
			
			// The checkbox maps back only to On or Off; a Required state is never rewritten here
			// because EnableScanSystemFiles is false for it.
			if (EnableScanSystemFiles)
				settings.ScanSystemFiles = ScanSystemFiles ? ThreatScanSettings.State.On : ThreatScanSettings.State.Off;
            if (EnableScanForRootkits)
                settings.ScanForRootkits = ScanForRootkits;
		}
#endregion
	}
}
