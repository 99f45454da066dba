/*
 * Lets the user choose whether to scan user profiles and, if so, whether to scan all of them or
 * only those in a list of added user tokens. Init reads ThreatScanSettings.Current and chooses
 * Specific when tokens are already stored. AddUser collects credentials through a password dialog
 * that yields an SmrUserToken. The All and Specific properties are two views of one private
 * ProfilesToScan value. SaveConfig writes back only while the profile option is still editable,
 * and it keeps the token list only for a specific-profiles scan.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security.Principal;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	///----------------------------------------------------------------------
	/// <summary>
	/// 	Interaction logic for TAS_ScanOtherUserProfiles.xaml
	/// </summary>
	///----------------------------------------------------------------------
	public partial class TAS_ScanOtherUserProfiles : System.Windows.Controls.UserControl
	{
		//----------------------------------------------------------------------
		public TAS_ScanOtherUserProfiles()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
            this.DataContext = this.ViewModel = new TAS_ScanOtherUserProfilesVM(this);
		}

		//----------------------------------------------------------------------
		internal TAS_ScanOtherUserProfilesVM ViewModel {
			get;
			private set;
		}

		#region EventHandlers
		private void Users_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (this.ViewModel != null) this.ViewModel.OnSelectionChanged(e);
		}
		#endregion
	}

	internal partial class TAS_ScanOtherUserProfilesVM : UserControlViewModel<TAS_ScanOtherUserProfiles>
	{
		//----------------------------------------------------------------------
        internal TAS_ScanOtherUserProfilesVM(TAS_ScanOtherUserProfiles control) :
			base(control)
		{
            this.Init();
		}

		//----------------------------------------------------------------------
		private enum Profiles
		{
			All,
			Specific
		}

		/// <summary>
		/// Holds the SID of the account running this process, read once when the view model is
		/// created.
		/// </summary>
		private string _LoggedOnSid = WindowsIdentity.GetCurrent().User.Value;

		//----------------------------------------------------------------------
		private Profiles _ProfilesToScan = Profiles.All;
		private Profiles ProfilesToScan {
			get {
				return _ProfilesToScan;
			}
			set {
				_ProfilesToScan = value;
				OnPropertyChanged("ProfilesToScan");
			}
		}

		//----------------------------------------------------------------------
		private bool _ScanProfiles;
		public bool ScanProfiles {
			get {
				return _ScanProfiles;
			}
			set {
				_ScanProfiles = value;
				OnPropertyChanged("ScanProfiles");
			}
		}

		public bool EnableScanProfiles {
			get;
			set;
		}

		#region Master Checkbox
		//----------------------------------------------------------------------
		[DependsOn("ProfilesToScan")]
		public bool ScanAllProfiles {
			get {
				return (this.ProfilesToScan == Profiles.All);
			}
			// Setting false does nothing; only the option that becomes checked switches the mode,
			// so unchecking the other one never changes ProfilesToScan.
			set {
				if (value)
                    this.ProfilesToScan = Profiles.All;
			}
		}

		[DependsOn("ProfilesToScan")]
		//----------------------------------------------------------------------
		public bool ScanSpecificProfiles {
			get {
				return (this.ProfilesToScan == Profiles.Specific);
			}
			set {
				if (value)
                    this.ProfilesToScan = Profiles.Specific;
			}
		}
		#endregion

		//----------------------------------------------------------------------
		public ObservableCollection<SmrUserToken> UsersList {
			get;
			set;
		}

		#region Commands
		//----------------------------------------------------------------------
		public ICommand AddUserCmd
		{
			get
			{
				return new RelayCommand(AddUser);
			}
		}

		//----------------------------------------------------------------------
		private void AddUser(object o)
		{
			try
			{
                // The dialog opens with an empty user name, and a null token adds nothing.
                SmrUserToken token = PasswordRequestViewModel<SmrUserToken>.ShowDialog("EnterCredentialsForSMRUser_LT", "AddUser_LT", AuthenticateUser, "");
                if (token != null)
					this.UsersList.Add(token);
				
				OnPropertyChanged("UsersList");
			}
			catch (Exception ex)
			{
				ex.ReportToAlvovio();
			}
		}

		//----------------------------------------------------------------------
		public ICommand RemoveUsersCmd
		{
			get
			{
				return new RelayCommand(RemoveUsers);
			}
		}

		//----------------------------------------------------------------------
		private void RemoveUsers(object selected)
		{
			try
			{
				// The selection is copied first because removing from UsersList also changes the
				// bound selection being enumerated.
				List<object> itemsToRemove = new List<object>((IEnumerable<object>)selected);

				SmrUserToken token;
				foreach (object o in itemsToRemove)
				{
					token = o as SmrUserToken;
                    if (token != null) this.UsersList.Remove(token);
				}

                OnPropertyChanged("UsersList");

			}
			catch (Exception ex)
			{
				ex.ReportToAlvovio();
			}
		}

		//----------------------------------------------------------------------
		internal void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			OnPropertyChanged("EnableRemoveUsers");
		}

		//----------------------------------------------------------------------
		public bool EnableRemoveUsers {

			get {
                // Any selected row enables removal; unlike custom files, users have no per-item
                // lock.
                return (this.View.Users.SelectedItems.Count > 0);
			}
		}
		#endregion

		#region Logic
		//------------------------------------------------------------------
		internal bool IsOptionSelected {
            get { return this.ScanProfiles; }
		}
		#endregion

		//----------------------------------------------------------------------
		private void Init()
		{
            ThreatScanSettings settings = ThreatScanSettings.Current;
            if (settings != null)
			{
				ScanProfiles = settings.ScanUserProfiles;
                EnableScanProfiles = !settings.ScanLPCompleted;		// Disables checkbox once the load point scan has completed

                // Setting Master Checkbox for More Options
                if (settings.UserTokens.Count > 0) this.ScanSpecificProfiles = true;
                else this.ScanAllProfiles = true;

                this.UsersList = new ObservableCollection<SmrUserToken>(settings.UserTokens);
            }
		}

		//----------------------------------------------------------------------
		internal void SaveConfig()
		{
            // Once the load-point scan has completed, none of these settings are written.
            if (this.EnableScanProfiles)
			{
                ThreatScanSettings settings = ThreatScanSettings.Current;
                settings.ScanUserProfiles = ScanProfiles;

                // For example, with scanning checked and All chosen, an empty token list is stored
                // and any users still shown in the list are dropped.
                if (this.ScanProfiles && this.ScanSpecificProfiles)
                {
                    settings.UserTokens = new List<SmrUserToken>(this.UsersList);
                }
                else
                    settings.UserTokens = new List<SmrUserToken>();
			}
		}
	}
}
