/*
 * Runs the RepDb status test when the page loads, after first making sure proxy credentials are
 * available. OnLoaded calls CheckIfProxyAuthRequired, which may show a password dialog and cancel
 * the test. Otherwise BeginRepDbTest sets TestStatus to InProgress, subscribes to
 * ThreatAnalysisRepDbStatus.Current.PropertyChanged and asks that object to update. The first
 * change notification unsubscribes the handler and maps the result to Failed or Ok, and the
 * IsTestingRepDb, IsRepDbFailed and IsRepDbOk flags follow TestStatus for the view. ProxyCmd
 * reopens the proxy settings and reruns the test, and CancelCmd cancels the status update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	///----------------------------------------------------------------------
	/// <summary>
	/// 	Interaction logic for TAS_RepDbTest.xaml
	/// </summary>
	///----------------------------------------------------------------------
	public partial class TAS_RepDbTest: System.Windows.Controls.UserControl
	{
		//----------------------------------------------------------------------
		public TAS_RepDbTest()
		{
		    this.InitializeComponent();

			// Insert code required on object creation below this point.
		    this.DataContext = this.ViewModel = new TAS_RepDbTestVM(this);
		}

		//----------------------------------------------------------------------
		internal TAS_RepDbTestVM ViewModel {
			get;
			private set;
		}
	}

	internal class TAS_RepDbTestVM : UserControlViewModel<TAS_RepDbTest>
	{
		public enum Status
		{
			InProgress,
			Failed,
			Ok
		};

		private Status _TestStatus;

		internal TAS_RepDbTestVM(TAS_RepDbTest control) :
			base(control)
		{
		}

		protected override void OnLoaded()
		{
			bool canceled = false;
			CheckIfProxyAuthRequired(out canceled);
			if (!canceled)
            {
                BeginRepDbTest();
			}
		}
		
		/// <summary>
		/// Credentials are needed in two cases. One is when telemetry says the proxy requires
		/// authentication while settings have it off, and authentication is then switched on. The
		/// other is when authentication is on but the password is empty. Cancelling the dialog
		/// clears the password, marks the test Failed and sets canceled so OnLoaded skips the test.
		/// An exception is only logged and leaves canceled false, so the test still runs.
		/// </summary>
		private void CheckIfProxyAuthRequired(out bool canceled)
		{
			canceled = false;
			bool isCredentialNeeded = false;
			try
			{
				if (ThreatScanSettings.Current != null && ThreatScanSettings.Current.Proxy != null)
				{
					if (EnttTelemetry.ProxyRequiresAuthentication && !ThreatScanSettings.Current.Proxy.UseAuthentication) 
					{
						isCredentialNeeded = true;
						ThreatScanSettings.Current.Proxy.UseAuthentication = true;
					}

					// The |= keeps a true set by the branch above.
					isCredentialNeeded |= ThreatScanSettings.Current.Proxy.UseAuthentication && SdSecureStringBase.IsNullOrEmpty(ThreatScanSettings.Current.Proxy.Password);

					if(isCredentialNeeded)
					{
						var credentials = PasswordRequestViewModel<SecureCredentials>.ShowDialog("TAS_Reboot_ProxyAutReq_LT", "ProxyPasswordTitle_LT", ConvertProxyCredentials, ThreatScanSettings.Current.Proxy.UserName);
						if (credentials != null)
						{
							ThreatScanSettings.Current.Proxy.UserName = credentials.Username;
							ThreatScanSettings.Current.Proxy.Password = credentials.Password;
						}
						else
						{
							ThreatScanSettings.Current.Proxy.Password = null;
							canceled = true;
							TestStatus = Status.Failed;
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException != null)
					DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, (ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace));

				DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, (ex.Message + "\r\n" + ex.StackTrace));
			}
		}

		/// <summary>
		/// Moves the entered password's contents into a new SdSecureString through Detach; this
		/// method always returns true.
		/// </summary>
		private bool ConvertProxyCredentials(string username, SdSecureString password, out SecureCredentials proxy)
		{
			proxy = new SecureCredentials();
			proxy.Username = username;
			proxy.Password = new SdSecureString(password.Detach(), true);
			return true;
		}

		internal void BeginRepDbTest()
		{
            // With no status object the test is not started and TestStatus keeps its default,
            // InProgress, the first member of Status.
            if (ThreatAnalysisRepDbStatus.Current != null)
			{
				TestStatus = Status.InProgress;
                // Subscribing before UpdateStatus lets the handler see a change raised during the
                // update itself.
                ThreatAnalysisRepDbStatus.Current.PropertyChanged += RepStatusChanged;
				ThreatAnalysisRepDbStatus.Current.UpdateStatus();
			}
		}

		//----------------------------------------------------------------------
		private void RepStatusChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
                // Unsubscribing first makes this a one-shot handler: the first property change of
                // any name decides the result, and a later BeginRepDbTest subscribes again.
                ThreatAnalysisRepDbStatus.Current.PropertyChanged -= RepStatusChanged;

                switch (ThreatAnalysisRepDbStatus.Current.RepDbStatus)
				{
                    case ThreatAnalysisRepDbStatus.Status.Failed:
						    TestStatus = Status.Failed;
					    break;

                    // Any status other than Failed counts as Ok.
                    default:
                            TestStatus = Status.Ok;
					    break;
				}
			}
			catch (Exception ex)
			{
				if (ex.InnerException != null)
					DebugLog.Current.Write(DebugLog.EntryType.Error, (ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace));

				DebugLog.Current.Write(DebugLog.EntryType.Error, (ex.Message + "\r\n" + ex.StackTrace));
			}
		}

		//----------------------------------------------------------------------
		public Status TestStatus {
			get {
				return this._TestStatus;
			}
			set {
				this._TestStatus = value;
				OnPropertyChanged("TestStatus");
			}
		}

		[DependsOn("TestStatus")]
		public bool IsTestingRepDb {
			get {
				return (TestStatus == Status.InProgress);
			}
		}

		[DependsOn("TestStatus")]
		public bool IsRepDbFailed {
			get {
				return (TestStatus == Status.Failed);
			}
		}

		[DependsOn("TestStatus")]
		public bool IsRepDbOk {
			get {
				return (TestStatus == Status.Ok);
			}
		}

        public System.Windows.Input.ICommand ProxyCmd
        {
            get
            {
                return new RelayCommand(o =>
                    {
                        var dlg = new ThreatAnalysisProxySettings();
                        var result = ((System.Windows.Window)dlg).ShowDialog();
                        // ShowDialog returns bool?; only true reruns the test, while false or null
                        // leaves the current status.
                        if ((result ?? false) && true == result)
                        {
                            BeginRepDbTest();
                        }
                    });
            }
        }

        public System.Windows.Input.ICommand CancelCmd
        {
            get
            {
                return new RelayCommand(o => 
                {
                    ThreatAnalysisRepDbStatus.Current.Cancel();
                });
            }
        }
	}
}
