/*
 * Builds the threat-analysis configuration step of the scan wizard: one page whose view model
 * pulls four child option view models from its view and listens for their property changes. When
 * the app comes back from a reboot requested for a rootkit scan, the page reloads saved scan
 * settings and locks its view. It then waits for the reputation-database test to finish and either
 * advances by itself or shows retry, proxy and scan commands. Leaving the page goes through
 * Validate, which may prompt the user, and then SaveConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	/// <summary>
	/// Interaction logic for ThreatAnalysisConfiguration.xaml
	/// </summary>
	public partial class ThreatAnalysisConfiguration
	{
		public ThreatAnalysisConfiguration()
		{
			this.InitializeComponent();
		}
	}

	public class ThreatAnalysisConfigurationStep : ScanStep
	{
		public ThreatAnalysisConfigurationStep(ScanOverlayVM dialog)
			: base(dialog)
		{
			Title = "Configuration_LT";
			AddPage(new ThreatAnalysisConfigurationVM() { Step = this });
		}
	}

	/// <summary>
	/// Holds the page state; IsRebootedForRootkitScan switches it between normal editing and the
	/// post-reboot path where the user cannot edit or press Next.
	/// </summary>
	[Localize]
	public class ThreatAnalysisConfigurationVM : ScanStepPageVM<ThreatAnalysisConfiguration>
	{
		bool IsRebootedForRootkitScan;
		TAS_RepDbTestVM _RepDbTest;
		TAS_BasicOptionsVM _BasicOpts;
		TAS_ScanAdditionalFilesVM _OtherFiles;
		TAS_ScanOtherUserProfilesVM _OtherUsers;
		ButtonItem[] _Buttons = null;

		public ThreatAnalysisConfigurationVM()
		{
			_RepDbTest = View.RepDbTest.ViewModel;
			_BasicOpts = View.BasicOpts.ViewModel;
			_OtherFiles = View.AddtlFiles.ViewModel;
			_OtherUsers = View.AddtlUsers.ViewModel;

            _RepDbTest.PropertyChanged += _RepDbTest_PropertyChanged;
			_BasicOpts.PropertyChanged += _BasicOpts_PropertyChanged;
			_OtherUsers.PropertyChanged += _OtherUsers_PropertyChanged;

			// The reboot flag is cleared at once, so only the first page built after the reboot
			// takes this path; if the settings cannot be read, the page falls back to normal
			// editing.
			if (AppUi.Current.RebootState == AppUi.RebootType.Scan)
			{
				Ui.AppUi.Current.ClearReboot();
				IsRebootedForRootkitScan = true;
				try
				{
					using (var db = App.Current.Sdb.OpenDb())
					{
						ThreatScanSettings.Read(db);
					}
				}
				catch { IsRebootedForRootkitScan = false; }
			}
			 
			// InitButtons must run after the reboot check because it adds no History button in
			// reboot mode.
			InitButtons();  
			InitValues();
			 
		}
		
		private void _BasicOpts_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ScanForRootkits")
			{
				WarnMutuallyExclusive(true);
			}
        }

		private void _OtherUsers_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ScanSpecificProfiles"
				|| e.PropertyName == "ScanProfiles")
			{
				WarnMutuallyExclusive(false);
			}
		}

		/// <summary>
		/// Resolves a rootkit scan combined with a specific-profile scan; is_rootkit_scan says
		/// which option the user just changed, and that option is the one kept on Yes.
		/// </summary>
		private void WarnMutuallyExclusive(bool is_rootkit_scan)
		{
			if (_BasicOpts.ScanForRootkits &&
				_OtherUsers.ScanProfiles &&
				_OtherUsers.ScanSpecificProfiles)
			{
				var message_ltid = is_rootkit_scan ?
					"RootKitScanOpt_LT" :
					"UserProfScanOpt_LT";

				// The Yes/No box is shown from the second callback given to SdBackgroundWorker.Do,
				// with an empty first callback.
				SdBackgroundWorker.Do(() => { }, () =>
				{
					string msgResult = LtMessageBox.Show(message_ltid, "Alvovio Diagnostic Tool", new string[] { "Yes_LT", "No_LT" });
					if (is_rootkit_scan)
					{
						if (msgResult == "Yes_LT")
						{
							_OtherUsers.ScanAllProfiles = true;
						}
						else
						{
							// If this setter raises ScanForRootkits again, the re-entered check
							// fails because ScanForRootkits is now false, so no second prompt
							// appears.
							_BasicOpts.ScanForRootkits = false;
						}
					}
					else
					{
						if (msgResult == "Yes_LT")
						{
							_BasicOpts.ScanForRootkits = false;
						}
						else
						{
							_OtherUsers.ScanAllProfiles = true;
						}
					}
				});
			}
		}

		public override bool IsVisible { get { return true; } }

		public override IEnumerable<ButtonItem> AddButtons { get { return _Buttons; } }

		private void InitButtons()
		{
            if (!IsRebootedForRootkitScan)
			{
				try
				{
					// The History button appears only when the history folder holds a ".dat" file,
					// matched without regard to case; any error, such as a missing folder, leaves
					// no extra buttons.
					string[] logFiles = Directory.GetFiles(GlobalSmr.GetSpeHistoryFolder());
					if (logFiles.TrueForAny((string file)=> {
						return file.EndsWith(".dat", StringComparison.OrdinalIgnoreCase);
					}))
					{
						_Buttons = new ButtonItem[]
						{
							new SecondaryButtonItem(){Label="History_LT", Command=new RelayCommand(o=>ShowHistory())},
						};
					}
				}
				catch(Exception)
				{
					this._Buttons = null;
				}
			}
		}

		private void ShowHistory()
		{
			var dialog = new ThreatPreviousSessionsVM();
            dialog.ShowDialog();
		}

		public override bool IsNextEnabled
		{
			get
			{
				// In reboot mode Next stays disabled, and the page moves on only through MoveNext
				// in the test handler or through ScanCmd.
				return !_RepDbTest.IsTestingRepDb && !IsRebootedForRootkitScan;
			}
		}

		void _RepDbTest_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsTestingRepDb")
			{
				OnPropertyChanged("IsNextEnabled");

				if (IsRebootedForRootkitScan)
				{
					if(_RepDbTest.TestStatus == TAS_RepDbTestVM.Status.Ok)
					{
						// The UseRootkitResults guard means a repeated Ok notification advances
						// the wizard only once; Retry and Proxy reset it so a later Ok can advance
						// again.
						if (!ThreatScanSettings.Current.UseRootkitResults)
						{
							ThreatScanSettings.Current.UseRootkitResults = true;
							ScanDialog.MoveNext();
						}
					}
					else if (_RepDbTest.TestStatus == TAS_RepDbTestVM.Status.Failed)
					{
						IsRepDbFailedAfterReboot = true;  // Offline CH test failed
						// Re-enables the locked view so the user can reach the retry, proxy and
						// scan commands; rootkit results are still used.
						View.IsEnabled = true;
						ThreatScanSettings.Current.UseRootkitResults = true;
					}
				}
			}
		}

		public bool ShowAdvanced { get; set; }

		void InitValues()
		{
			ShowAdvanced = _OtherFiles.IsOptionSelected
					|| _OtherUsers.IsOptionSelected;

			// In reboot mode the view stays disabled until the database test reports a failure.
			if ( IsRebootedForRootkitScan )
			{
				View.IsEnabled = false;
			}
			else if (!ShowAdvanced && !_BasicOpts.EnableScanSystemFiles)
			{
				// On first run, if only installed programs and custom files
				// are available, go ahead and select them, reveal advanced options
				ShowAdvanced = true;
				if (_OtherFiles.EnableScanInstalledPrograms)
				{
					_OtherFiles.ScanInstalledPrograms = true;
				}
				if (_OtherFiles.EnableScanCustomFiles)
				{
					_OtherFiles.ScanCustomFiles = true;
				}
			}
		}

		public override bool ConfirmNavigateFrom()
		{
			string message;
			// Validate can return false with a null message when the user declines a prompt, so no
			// second box is shown then.
			if (Validate(out message))
			{
				SaveConfig();
				return true;
			}
			else
			{
				if (!String.IsNullOrEmpty(message))
				{
					LtMessageBox.Show(message, (string)null);
				}
				return false;
			}
		}

		bool Validate(out string message_ltid)
		{
			message_ltid = null;

            // Profile checks come first, so an empty user list blocks navigation before any
            // database prompt.
            if (_OtherUsers.ScanProfiles && _OtherUsers.ScanSpecificProfiles && _OtherUsers.UsersList.Count == 0)
			{
				message_ltid = "NoUserProfilesSpecified_LT";
				return false;
			}
			else if (_RepDbTest.IsRepDbFailed && IsRebootedForRootkitScan)
			{
				ThreatScanSettings.Current.DisableRepDbCheck = true;
				return true;
			}
			else if (_RepDbTest.IsRepDbFailed)  // Offline CH test failed
			{
				var res = LtMessageBox.Show("TAS_PromptForOfflineScan_LT", System.Windows.Forms.MessageBoxButtons.YesNo);
				if (res == System.Windows.Forms.DialogResult.No)
					return false;

				ThreatScanSettings.Current.DisableRepDbCheck = true;
			}
			else
			{
				ThreatScanSettings.Current.DisableRepDbCheck = false;
			}
            // Example: the test passes, rootkits are selected, there was no reboot and
            // ScanLPCompleted is false; DisableRepDbCheck becomes false, the reboot prompt
            // appears, and No leaves the user on the page.
            if (_BasicOpts.ScanForRootkits && !IsRebootedForRootkitScan && !ThreatScanSettings.Current.ScanLPCompleted)
			{
				// Confirms scan to start by requiring a reboot if rootkit scan is selected
				var message = LtString.Format("TAS_PromptForRootkitReboot_LT", "Alvovio Diagnostic Tool");
				var msgResult = LtMessageBox.Show(message, System.Windows.Forms.MessageBoxButtons.YesNo);
                
				return msgResult == System.Windows.Forms.DialogResult.Yes;
			}

			return true;
		}

		void SaveConfig()
		{
			// Only the three option view models are saved; the database test keeps no
			// configuration here.
			_BasicOpts.SaveConfig();
			_OtherFiles.SaveConfig();
			_OtherUsers.SaveConfig();
		}

		bool _IsRepDbFailedAfterReboot;
		public bool IsRepDbFailedAfterReboot
		{
			get { return _IsRepDbFailedAfterReboot; }
			set
			{
				_IsRepDbFailedAfterReboot = value;
				OnPropertyChanged("IsRepDbFailedAfterReboot");
			}
		}

		public string RebootRepWarningStr
		{
			get { return LtString.Format("RebootRepDbWarning_LT", "Alvovio Diagnostic Tool"); }
		}
		public ICommand ProxyCmd
		{
			get
			{
				// Each read returns a new command; only a dialog result of true restarts the test,
				// and null or false leave the state as it is.
				return new RelayCommand(o =>
				{
					var dialog = new ThreatAnalysisProxySettings();
					var result = dialog.ShowDialog();
					if(result!=null && (bool)result)
					{
						View.IsEnabled = false;
						IsRepDbFailedAfterReboot = false;
						ThreatScanSettings.Current.UseRootkitResults = false;
						_RepDbTest.BeginRepDbTest();
					} 
				});
			}
		}

		public ICommand RetryCmd
		{
			get
			{
				return new RelayCommand(o =>
				{
					// Disables the view and clears the failure flag so the page returns to its
					// waiting state while the test runs again.
					View.IsEnabled = false;
					IsRepDbFailedAfterReboot = false;
					ThreatScanSettings.Current.UseRootkitResults = false;
					_RepDbTest.BeginRepDbTest();
				});
			}
		}

		public ICommand ScanCmd
		{
			get
			{
				// Lets the user move on after a failed test after reboot, since Next stays
				// disabled in that mode.
				return new RelayCommand((o) => {
					ScanDialog.MoveNext();
				});
			}
		}
	}
}
