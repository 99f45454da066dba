/*
 * Drives a login page that decides which login options (SFDC, MFT, agent pickup) to show from the
 * URL endpoint. It runs the SFDC and MFT logins on background workers, then moves the parent flow
 * to the confirm-case, choice or cases page. Both workers can run at once: each completion handler
 * clears its own in-progress flag, and whichever finishes second calls FinishLogin. Mode switches
 * the page between its form and a progress spinner, and setting LoginErrorCode also sets the
 * LoginError text the view binds to.
 */
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help.Pings;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using Alvovio.Diag.Ui.Net3.SfdcWidgets;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class SfdcLoginPageVM : SfdcSessionViewModel<SfdcLoginPage>
    {
        public override SfdcUploadVM.Page PageId
        {
            get { return SfdcUploadVM.Page.Login; }
        }

        public SfdcLoginPageVM(SfdcLoginPage view)
            : base(view)
        {
            try
            {
                // Any exception from subscribing is swallowed, and construction goes on without
                // the case-number refresh.
                View.DataContextChanged += View_DataContextChanged;
            }
            catch { }

            // The page's only footer button starts an FTP upload through UploadFtpCmd.
            ButtonItem uploadButton = new ButtonItem
            {
                Label = "Upload_LT",
                Command = UploadFtpCmd
            };
            if (View != null)
            {
                // Default and Enabled both follow the view's UploadToFTP checkbox, so the button
                // is active only while that box is checked.
                BindingOperations.SetBinding(uploadButton, ButtonItem.DefaultProperty, new Binding("IsChecked") { Source = View.UploadToFTP });
                BindingOperations.SetBinding(uploadButton, ButtonItem.EnabledProperty, new Binding("IsChecked") { Source = View.UploadToFTP });
                // Visibility follows this view model's IsAgentPickupVisible rather than the
                // checkbox.
                BindingOperations.SetBinding(uploadButton, ButtonItem.VisibleProperty, new Binding("IsAgentPickupVisible") { Source = this });
            }
            _Buttons = new ButtonItem[] { uploadButton };
        }

        // Visibility settings
        bool _IsSfdcVisible = true;

        public bool IsSfdcVisible
        {
            get => _IsSfdcVisible;
            set
            {
                _IsSfdcVisible = value;
                OnPropertyChanged(nameof(IsSfdcVisible));
            }
        }

        /// <summary>
        /// DependsOn names the properties this computed value is read from.
        /// </summary>
        [DependsOn(nameof(IsMftVisible), nameof(IsAgentPickupVisible))]
        public bool IsOnlySfdcVisible
        {
            get { return !IsMftVisible && !IsAgentPickupVisible; }
        }

        [DependsOn(nameof(IsSfdcVisible), nameof(IsAgentPickupVisible))]
        public bool IsOnlyMftVisible
        {
            get { return !IsSfdcVisible && !IsAgentPickupVisible; }
        }

        [DependsOn(nameof(IsSfdcVisible), nameof(IsMftVisible))]
        public bool IsOnlyAgentPickupVisible
        {
            get
            {
                return !IsSfdcVisible && !IsMftVisible;
            }
        }

        bool _IsMftVisible;
        public bool IsMftVisible
        {
            get => _IsMftVisible;
            set
            {
                _IsMftVisible = value;
                OnPropertyChanged(nameof(IsMftVisible));
            }
        }

        bool _IsAgentPickupVisible;

        public bool IsAgentPickupVisible
        {
            get => _IsAgentPickupVisible;
            set
            {
                _IsAgentPickupVisible = value;
                OnPropertyChanged(nameof(IsAgentPickupVisible));
            }
        }

        bool _IsSfdcSelected;
        public bool IsSfdcSelected
        {
            get => _IsSfdcSelected;
            set
            {
                // The equality guard stops repeat notifications; clearing the other two selections
                // passes false, which skips their own clearing branch, so the setters never
                // recurse.
                if (_IsSfdcSelected != value)
                {
                    // Selecting one option clears the other two. For example, setting
                    // IsMftSelected true while SFDC is selected sets IsSfdcSelected false first.
                    if (value)
                    {
                        IsMftSelected = false;
                        IsAgentPickupSelected = false;
                    }
                    _IsSfdcSelected = value;
                    OnPropertyChanged(nameof(IsSfdcSelected));
                }
            }
        }

        bool _IsMftSelected;
        public bool IsMftSelected
        {
            get => _IsMftSelected;
            set
            {
                if (_IsMftSelected != value)
                {
                    if (value)
                    {
                        IsSfdcSelected = false;
                        IsAgentPickupSelected = false;
                    }
                    _IsMftSelected = value;
                    OnPropertyChanged(nameof(IsMftSelected));
                }
            }
        }

        bool _IsAgentPickupSelected;
        public bool IsAgentPickupSelected
        {
            get => _IsAgentPickupSelected;
            set
            {
                if (_IsAgentPickupSelected != value)
                {
                    if (value)
                    {
                        IsSfdcSelected = false;
                        IsMftSelected = false;
                    }
                    _IsAgentPickupSelected = value;
                    OnPropertyChanged(nameof(IsAgentPickupSelected));
                }
            }
        }

        void View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // A null Parent or CustomerInfo throws here; the failure is ignored and CaseNumber
                // keeps its previous value.
                CaseNumber = Parent.CustomerInfo.Case;
            }
            catch { }
        }

        [DependsOn(nameof(UploadProtocol))]
        public string PIIWarning
        {
            get
            {
                // The resource key is formatted with the current protocol, "FTP" by default or
                // "SFTP" once OnLoaded reads the endpoint.
                return LtString.Format("SfdcPIIWarning_LT", UploadProtocol);
            }
        }

        string _UploadProtocol = "FTP";
        public string UploadProtocol
        {
            get => _UploadProtocol;
            set
            {
                _UploadProtocol = value;
                OnPropertyChanged(nameof(UploadProtocol));
            }
        }

        // Data   
        string _CaseNumber;
        public string CaseNumber
        {
            get => _CaseNumber;
            set
            {
                _CaseNumber = value;
                OnPropertyChanged(nameof(CaseNumber));
            }
        }

        bool _IsSSO;
        public bool IsSSO
        {
            get => _IsSSO;
            set
            {
                _IsSSO = value;
                OnPropertyChanged(nameof(IsSSO));
            }
        }            

        SfdcSession.AuthError _LoginErrorCode;
        public SfdcSession.AuthError LoginErrorCode
        {
            get => _LoginErrorCode;
            set 
            {
                _LoginErrorCode = value;
                // Only LoginError raises a change notification; the code itself is stored silently
                // and mapped through MessageForAuthError.
                LoginError = MessageForAuthError(value);
            }
        }

        string _LoginError;
        public string LoginError
        {
            get => _LoginError;
            set
            {
                _LoginError = value;
                OnPropertyChanged(nameof(LoginError));
            }
        }

        string _MftLoginError;
        public string MftLoginError
        {
            get => _MftLoginError;
            set
            {
                _MftLoginError = value;
                OnPropertyChanged(nameof(MftLoginError));
            }
        }

        string _ProgressText;
        public string ProgressText
        {
            get => _ProgressText;
            set
            {
                _ProgressText = value;
                OnPropertyChanged(nameof(ProgressText));
            }
        }

        UiMode _Mode;

        [DependsOn(nameof(Mode))]
        public Visibility PageVisibility
        {
            // Hidden rather than Collapsed keeps the page's layout space while the spinner shows.
            get { return (_Mode == UiMode.LoginPage) ? Visibility.Visible : Visibility.Hidden; }
        }

        [DependsOn(nameof(Mode))]
        public Visibility SpinnerVisibility
        {
            get { return (_Mode == UiMode.Progress) ? Visibility.Visible : Visibility.Hidden; }
        }

        UiMode Mode
        {
            get => _Mode;
            set
            {
                _Mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        [DependsOn(nameof(Mode))]
        public bool IsLoggingIn
        {
            get { return _Mode == UiMode.Progress; }
        }

        [DependsOn(nameof(Mode))]
        public bool IsLoggedOut
        {
            get { return _Mode == UiMode.LoginPage; }
        }

        [DependsOn(nameof(IsSSO))]
        public string LoginStr
        {
            // SSO endpoints show the open-or-update-case prompt; otherwise the page asks for
            // account or MFT credentials.
            get { return IsSSO ? "OpenOrUpdateASupportCase_LT" : "SfdcLoginSymAccountOrMFT_LT"; }
        }

        bool IsLoginError
        {
            // Either an SFDC or an MFT message counts as an error.
            get { return !string.IsNullOrEmpty(LoginError) || !string.IsNullOrEmpty(MftLoginError); }
        }            

        // User input
        internal string Username { get; set; }

        internal SdSecureString Password { get; set; }

        enum UiMode { LoginPage, Progress };

        /// <summary>
        /// Set by LoginSSO and read by Authenticate on the SSO path.
        /// </summary>
        SfdcSSOPageVM.SSOResult _SSOCredentials;
        /// <summary>
        /// Tri-state: true while the SFDC worker runs, false once it has finished, null after a
        /// cancelled SFDC run. ProcessLoginResultMft finishes the login only on false.
        /// </summary>
        bool? _SfdcLoginInProgress = false;
        bool _MftLoginInProgress;
        /// <summary>
        /// Null means no usable MFT result; an empty list means the MFT login worked but returned
        /// no cases.
        /// </summary>
        List<CaseNumberInfo> _MftCases;

        protected override void OnLoaded()
        {            
            SfdcPickUrlsVM urlvm = new SfdcPickUrlsVM();
            // A null result from choosing the endpoint closes the whole window instead of showing
            // the page.
            if (UrlEndpoint.SetUrlEndpoint(urlvm, true, Help.UiProperties.Current.UiProductDisplayMode == Help.ProductBrand.Monsoon) == null)
            {
                Parent.LogoutCloseWindow();
            }
            else
            {
                UrlEndpoint endpoint = UrlEndpoint.GetUrlEndpoint();
                IsSSO = endpoint.IsSSO;
                IsSfdcVisible = endpoint.IsSfdcAvailable;
                // MFT is offered only when the endpoint supports it and is also an SSO endpoint.
                IsMftVisible = endpoint.IsMFT && IsSSO;
                IsAgentPickupVisible = endpoint.IsAgentPickUpAvailable;
                UploadProtocol = endpoint.IsSFTP ? "SFTP" : "FTP";

                // Visibility must be set before this call, because SetDefaultOption chooses among
                // the visible options.
                SetDefaultOption();
            }
        }

        /// <summary>
        /// Picks the first available option in the order SFDC (only if its widget is enabled), MFT,
        /// agent pickup. If none is visible, nothing is selected.
        /// </summary>
        void SetDefaultOption()
        {
            if (IsSfdcVisible && View.SfdcWidget.IsEnabled)
            {
                IsSfdcSelected = true;
            }
            else if (IsMftVisible)
            {
                IsMftSelected = true;
            }
            else if (IsAgentPickupVisible)
            {
                IsAgentPickupSelected = true;
            }
        }

        void ExtractLoginCredentials(object o)
        {
            // The command parameter is expected to be the credentials view; any other object, or
            // null, clears both fields.
            var view = o as ILoginCredentials;
            if (view != null)
            {
                Username = view.Username;
                Password = view.Password;
            }
            else
            {
                Username = null;
                Password = null;
            }
        }

        public ICommand LoginCmd
        {
            get
            {
                // A new command object is built on every read of the property.
                return new RelayCommand((o) =>
                {
                    // SSO logins only reset the SSO page and navigate to it, and no worker starts
                    // here; LoginSSO later runs the SFDC worker with the SSO result.
                    if (IsSSO)
                    {
                        Parent.View.SSOPage.ViewModel.Reset(false);
                        Parent.CurrentPage = SfdcUploadVM.Page.SSO;
                        return;
                    }
                    ExtractLoginCredentials(o);

                    // Allow the user to cancel
                    Mode = UiMode.Progress;
                    // Both flags are set before either worker starts, so whichever completes first
                    // sees the other still running and leaves FinishLogin to it.
                    _SfdcLoginInProgress = true;
                    _MftLoginInProgress = true;
                    // Progress text is the reported UserState as a string, or empty when none is
                    // given.
                    _Worker = new SfdcBackgroundWorker(Parent.SfdcSession)
                        .Do(DoLogin, ProcessLoginResultSfdc, progress => ProgressText = (progress.UserState ?? "").ToString());
                    SdBackgroundWorker.Do(DoMftLogin, ProcessLoginResultMft);
                });
            }
        }

        object DoLogin(SfdcBackgroundWorker bw)
        {
            // AuthTimeout is the result if an exception other than cancellation is thrown before
            // Authenticate assigns a code. An exception after that, such as in LookupEnteredCase,
            // keeps the code Authenticate returned.
            SfdcSession.AuthError error = SfdcSession.AuthError.AuthTimeout;
            try
            {
                SfdcSession session = Parent.ResetSfdcSession();

                if (Authenticate(bw, session, out error))
                {
                    bw.CheckForCancel();
                    LookupEnteredCase(session);
                }
                bw.CheckForCancel();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so it reaches the worker instead of being turned into
                // an error code.
                throw;
            }
            catch
            {
            }

            bw.CheckForCancel();
            return error;
        }

        bool Authenticate(BackgroundWorker bw, SfdcSession session, out SfdcSession.AuthError error)
        {
            SfdcSession.AuthError result;
            if (IsSSO)
            {
                bw.ReportProgress(0, "SfdcProgressLoggingIn_LT");
                // The SSO path authenticates with the identity data stored by LoginSSO, not with
                // Username or Password.
                result = session.AuthenticateSSO(_SSOCredentials.uid, _SSOCredentials.email, _SSOCredentials.assertion, _SSOCredentials.jwt);
            }
            else
            {
                bw.ReportProgress(0, "SfdcProgressAuthenticating_LT");
                // The callback runs during password authentication. It checks for cancel and
                // switches the progress text from authenticating to logging in.
                result = session.Authenticate(Username, Password, () =>
                {
                    bw.CheckForCancel();
                    bw.ReportProgress(0, "SfdcProgressLoggingIn_LT");
                });

                bw.CheckForCancel();
            }
            error = result;
            // A usage ping goes out on success and on the not-a-portal-user failure; other codes
            // send nothing.
            switch(result)
            {
                case SfdcSession.AuthError.NoError:
                    JsonPing.Send(new UiAction { Activity = UiActivityType.UploadToSfdc, Mode = UiModeType.Browse });
                    break;
                case SfdcSession.AuthError.NotAPortalUser:
                    JsonPing.Send(new UiAction { Activity = UiActivityType.SfdcPortalUserFailure, Mode = UiModeType.Browse });
                    break;
                default:
                    break;
            }

            return result == SfdcSession.AuthError.NoError;
        }

        void ProcessLoginResultSfdc(RunWorkerCompletedEventArgs e)
        {
            _SfdcLoginInProgress = false;
            // On cancel the flag becomes null so the MFT handler will not finish the login. The
            // page returns to the form with both error messages cleared, since NoError maps to a
            // null LoginError.
            if (e.Cancelled)
            {
                _SfdcLoginInProgress = null;
                Mode = UiMode.LoginPage;
                LoginErrorCode = SfdcSession.AuthError.NoError;
                MftLoginError = null;
            }
            else
            {
                try
                {
                    // Reading Result throws when the run ended with an exception, and a null
                    // Result fails the unboxing cast; both cases become OtherError.
                    LoginErrorCode = (SfdcSession.AuthError)e.Result;
                }
                catch
                {                    
                    LoginErrorCode = SfdcSession.AuthError.OtherError;
                }

                SfdcSession session = Parent.SfdcSession;
                if (!IsLoginError)
                {
                    // A run that reports no error but leaves no authenticated session is shown as
                    // an empty email or password error. The check is skipped when MftLoginError
                    // already holds text.
                    if (session == null || !session.IsAuthenticated)
                    {
                        LoginErrorCode = SfdcSession.AuthError.EmailOrPasswordEmpty;
                    }
                }

                // FinishLogin runs here only if the MFT worker has already completed; otherwise
                // ProcessLoginResultMft calls it.
                if (!_MftLoginInProgress)
                {
                    FinishLogin();
                }
            }
        }

        internal void LoginSSO(SfdcSSOPageVM.SSOResult result)
        {
            // Allow the user to cancel
            Mode = UiMode.Progress;
            _SfdcLoginInProgress = true;
            // No MFT worker runs on this path, so the SFDC completion handler finishes the login
            // itself.
            _MftLoginInProgress = false;
            _SSOCredentials = result;
            // Clearing in place leaves an empty list, not null, so FinishLogin sees "no MFT
            // requests" and treats MFT as unavailable.
            _MftCases?.Clear();

            _Worker = new SfdcBackgroundWorker(Parent.SfdcSession)
                .Do(DoLogin, ProcessLoginResultSfdc, progress => ProgressText = (progress.UserState ?? "").ToString());
        }

        public ICommand MftLoginCmd
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    ExtractLoginCredentials(o);

                    // Allow the user to cancel
                    Mode = UiMode.Progress;
                    // With the SFDC flag false, the MFT completion handler calls FinishLogin as
                    // soon as it ends.
                    _SfdcLoginInProgress = false;
                    _MftLoginInProgress = true;
                    SdBackgroundWorker.Do(DoMftLogin, ProcessLoginResultMft);
                });
            }
        }

        object DoMftLogin(BackgroundWorker bw)
        {
            // The result must be a List<CaseNumberInfo> for ProcessLoginResultMft to keep it;
            // anything else is stored as null.
            return new SupportFtpUploader(bw).GetMftCaseNumbers(Username, Password);
        }

        void ProcessLoginResultMft(RunWorkerCompletedEventArgs e)
        {
            _MftLoginInProgress = false;
            if (!e.Cancelled && e.Error == null)
            {
                // Cases from a failed or cancelled run are not stored, and an earlier list is dropped.
                _MftCases = e.Result as List<CaseNumberInfo>;
            }
            else
            {
                _MftCases = null;
            }

            // MFT errors are reported only while the MFT option is selected. The MftLogin code
            // maps to a null LoginError, so any SFDC message is cleared.
            if (IsMftSelected)
            {
                LoginErrorCode = SfdcSession.AuthError.MftLogin;
                if (e.Error != null)
                {
                    MftLoginError = e.Error.Message;
                }

                // A failed run always leaves _MftCases null, so this branch then sets the resource
                // key as the final message.
                if (_MftCases == null)
                {
                    MftLoginError = "SfdcErrorAuthBadCredentialsOrNoEvidenceRequests_LT";
                }
            }

            // True only when the flag is exactly false: true means SFDC is still running, and null
            // means it was cancelled, which skips finishing.
            if (!(_SfdcLoginInProgress ?? false) && _SfdcLoginInProgress != null)
            {
                FinishLogin();
            }
        }

        public ICommand UploadFtpCmd
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    // The upload starts only if the view accepts the entered case number.
                    if (View.UploadToFTP.ValidateCaseNumber())
                    {
                        UploadFtp();
                    }
                });
            }
        }

        void UploadFtp()
        {
            // The upload page gets a case built from CaseNumber with a Config source; this step
            // does no SFDC lookup.
            Parent.View.UploadPage.ViewModel.Case = new SfdcCasesPageVM.CaseInfo
                {
                    CaseNumberInfo = new CaseNumberInfo(CaseNumberInfo.SourceType.Config, CaseNumber)
                };

            Parent.View.UploadPage.ViewModel.UploadFtp();
            Parent.CurrentPage = SfdcUploadVM.Page.Upload;            
            // Mode is reset so the form, not the spinner, shows if the user comes back to this
            // page.
            Mode = UiMode.LoginPage;     
            JsonPing.Send(new UiAction { Activity = UiActivityType.UploadFtpStart, Mode = UiModeType.Browse });
        }

        void FinishLogin()
        {
            // Set these fields to know which sessions are valid
            bool sfdcAvailable = (LoginErrorCode == SfdcSession.AuthError.NoError);
            // BadCredentials counts as "SFDC reachable", so sfdcError below stays false and the
            // user is not asked about MFT.
            bool sfdcAvailablePassWord = (LoginErrorCode == SfdcSession.AuthError.BadCredentials);
            bool sfdcError = (!sfdcAvailablePassWord && !sfdcAvailable);
            bool mftRequestUnknown = (_MftCases == null);
            bool mftNoRequests = !mftRequestUnknown && _MftCases.Count == 0;
            // Example: LoginErrorCode BadCredentials with two MFT cases gives sfdcAvailable false
            // and mftAvailable true. LoginType becomes MFT only, no prompt appears, and the flow
            // goes to the Cases page unless an entered case is confirmed.
            bool mftAvailable = !mftRequestUnknown && !mftNoRequests;            

            // LoginType is rebuilt from None as flags, so both SymAccount and MFT can be set
            // together.
            Parent.LoginType = SfdcUploadVM.SessionType.None;

            if (sfdcAvailable)
            {
                Parent.LoginType |= SfdcUploadVM.SessionType.SymAccount;
            }

            if (mftAvailable)
            {
                Parent.LoginType |= SfdcUploadVM.SessionType.MFT;
            }

            if (IsSfdcSelected)
            {
                if (mftAvailable)
                {
                    // Go to the MFT tab if SFDC was not available
                    if (sfdcError && !AskContinueToMft())
                    {
                        mftAvailable = false;
                        mftRequestUnknown = true;
                        _MftCases = null;
                    }
                }
            }

            // With no usable session the form is shown again, with the error text already set by
            // the handlers.
            if (!sfdcAvailable && !mftAvailable)
            {
                Mode = UiMode.LoginPage;
            }
            else
            {
                // MFT cases are copied into a fresh Set, or an empty Set when MFT is not usable.
                Parent.MftCases = mftAvailable ? new Set<CaseNumberInfo>(_MftCases) : new Set<CaseNumberInfo>();

                if (!GoToEnteredCase())
                {
                    Parent.View.CasesPage.ViewModel.LoadCases();
                    if (sfdcAvailable)
                    {
                        // With an SFDC session the user picks next on the Choice page; with only
                        // MFT they go straight to the Cases page.
                        Parent.CurrentPage = SfdcUploadVM.Page.Choice;
                    }
                    else
                    {
                        Parent.CurrentPage = SfdcUploadVM.Page.Cases;
                    }
                    Mode = UiMode.LoginPage;
                }
            }
        }

        bool AskContinueToMft()
        {
            string yes = "Yes_LT";
            string message = LtString.Format("AskContinueToMft_LT", LoginError);
            // The answer counts as yes only when the returned label equals "Yes_LT". The message
            // embeds the current SFDC LoginError text.
            return yes == LtMessageBox.Show(message, Help.UiNames.ThisApp, new string[] { "Yes_LT", "No_LT" });
        }

        bool GoToEnteredCase()
        {
            // Jumps to confirmation only when an entered case was looked up during login and the
            // confirm page accepts it.
            if (_HasEnteredCase && Parent.View.ConfirmCasePage.ViewModel.SetCase(_EnteredCase))
            {
                Parent.CurrentPage = SfdcUploadVM.Page.ConfirmCase;
                Mode = UiMode.LoginPage;
                return true;
            }
            else
            {
                return false;
            }
        }

        internal string MessageForAuthError(SfdcSession.AuthError result)
        {
            switch (result)
            {
                // MftLogin maps to null so MFT failures show only through MftLoginError. Codes not
                // listed, such as OtherError or EmailOrPasswordEmpty, fall to the generic failed
                // key.
                case SfdcSession.AuthError.NoError:
                case SfdcSession.AuthError.MftLogin:
                    return null;
                case SfdcSession.AuthError.BadCredentials:
                    return "SfdcErrorAuthBadCredentials_LT";
                case SfdcSession.AuthError.NotAPortalUser:
                    return "SfdcErrorAuthNotAPortalUser_LT";
                case SfdcSession.AuthError.AuthTimeout:
                    return "SfdcErrorAuthTimeout_LT";
                default:
                    return "SfdcErrorAuthFailed_LT";
            }
        }


        SfdcCase _EnteredCase;
        bool _HasEnteredCase;
        /// <summary>
        /// Runs on the SFDC worker after a successful authentication. It looks up the case number
        /// from CustomerInfo so FinishLogin can offer it for confirmation.
        /// </summary>
        void LookupEnteredCase(SfdcSession session)
        {
            CustomerInfo info = Parent.CustomerInfo;
            if (info != null && !string.IsNullOrEmpty(info.Case))
            {
                _EnteredCase = session.GetCase(info.Case);
                _HasEnteredCase = true;
            }
            else
            {
                _EnteredCase = null;
            }
        }
    }
}
