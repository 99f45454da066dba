/*
 * Holds the state behind the credentials form: whether the database is used, whether a connection
 * test is running or has passed, the error text and the fields shown. Setup waits until the view
 * loads and a credential exists, then fills Fields from it. After that it shows an initial error,
 * starts an automatic test when all data is provided, or focuses the first empty field. Each edit
 * clears the success flag, Next is allowed while the test has passed or the database is unchecked,
 * and Apply saves only a checked credential.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public class DatabaseCredentialsUiModel : UiPropertyChange
    {
        private readonly IUserOfDatabaseCredentialsModel _UserOfThis;
        private bool _IsAutotesting;
        private bool _IsSuccessful;
        private string _ErrorMessage;
        private bool _IsUseDbChecked;
        private bool _isTestButtonEnabled;
        private bool _isTesting;

        public DbCredentialsModel CredModel { get; private set; }
 
        public DatabaseCredentialsUiModel(IUserOfDatabaseCredentialsModel userOfThis, DbCredentialsModel credModel)
        {
            _UserOfThis = userOfThis;

            CredModel = credModel;

            Fields = new ObservableCollection<ICredField>();
        }

        public bool IsSuccessful
        {
            get
            {
                return _IsSuccessful;
            }
            set
            {
                _IsSuccessful = value;

                // Next stays enabled whenever the database is not used; for example, unchecked
                // with a failed test still lets the user proceed.
                _UserOfThis.CanProceed = value || !IsUseDbChecked;

                OnPropertyChanged("IsSuccessful");
            }
        }

        public string UseDbStr
        {
            get { return (CredModel.IsDbRequired == false) ? "DbOptional_LT" : "DbRequired_LT"; }
        }

        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                _ErrorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        [DependsOn("ErrorMessage")]
        public bool IsError
        {
            get
            {
                return !string.IsNullOrEmpty(ErrorMessage);
            }
        }

        public bool IsUseDbChecked
        {
            get
            {
                return _IsUseDbChecked;
            }
            set
            {
                _IsUseDbChecked = value;


                _UserOfThis.CanProceed = IsSuccessful || !value;

                // The proactive service scan follows the checkbox for the credential's product,
                // but only when the credential names one; checking the box also moves focus to the
                // first empty field.
                if (!string.IsNullOrEmpty(CredModel.Credential.ForProduct))
                    _UserOfThis.EnableProactiveServicesScan(value, CredModel.Credential.ForProduct);

                OnPropertyChanged("IsUseDbChecked");

                if (value) FocusFirstUnfilledFieldIfNeeded();
            }
        }

        /// <summary>
        /// Test connection button we need that enabled
        /// </summary>
        [DependsOn("IsTesting", "IsSuccessful", "IsUseDbChecked")]
        public bool IsTestButtonEnabled
        {
            // The stored flag is one of four conditions. The button is live only when all data is
            // provided (set by TextUpdated and setup), no test is running, no test has succeeded
            // and the database is checked.
            get { return _isTestButtonEnabled && !IsTesting && !IsSuccessful && IsUseDbChecked; }
            set
            {
                _isTestButtonEnabled = value;
                OnPropertyChanged("IsTestButtonEnabled");
            }
        }

        public bool IsTesting
        {
            get { return _isTesting; }
            set
            {
                _isTesting = value;
                OnPropertyChanged("IsTesting");
            }
        }

        public ObservableCollection<ICredField> Fields { get; set; }

        private bool _Inited;

        /// <summary>
        /// Do any stuff that needs to delay until load
        /// </summary>
        public void OnLoaded()
        {
            // Runs once per instance. When the host is waiting for plugins, OnPluginsLoaded is
            // subscribed to InitialDataCollectionCompleted instead of being run now.
            if (!_Inited)
            {
                if (!CredModel.IsWaitingForPlugins)
                {
                    // If the host is not waiting for the plugins, then the
                    // Credential object should already exist so just proceed
                    OnPluginsLoaded(null, null);
                }
                else
                {
                    CredModel.IsWaitingForPlugins = true;

                    // Otherwise wait until the Credential exists
                    BrileRoUi3.Current.Startup.InitialDataCollectionCompleted.Subscribe(OnPluginsLoaded);
                }

                _Inited = true;
            }
        }

        internal void TextUpdated()
        {
            // Called on every edit: any change invalidates an earlier successful test and
            // re-evaluates the test button from IsAllDataProvided.
            IsSuccessful = false;
            IsTestButtonEnabled = CredModel.Credential.IsAllDataProvided;
        }

        /// <summary>
        /// Called if we are creating a form for the password box.
        /// looking for any items that should be focused for this pass
        /// of creation.
        /// </summary>
        /// <param name="c"></param>
        internal void TextBoxInitialized(Control c)
        {
            // A null Tag is treated as empty text. The control whose Tag matches FocusedField
            // takes focus, which restores focus when the fields are created again.
            if (((c.Tag ?? "").ToString()) == FocusedField) c.Focus();
        }
 
        private void OnPluginsLoaded(object sender, EventArgs e)
        {
            // Without a session database nothing is built and IsWaitingForPlugins keeps its value.
            if (!Alvovio.Help.Globals.UserSdb.Current.IsPresent) return;
            var needTest = false;

            // CreateCredential also stores the result on CredModel, so later steps read
            // CredModel.Credential; null means no credential could be created.
            var cred = CredModel.CreateCredential();

            if (cred != null)
            {
                // Setting IsUseDbChecked runs its setter's effects (Next state, proactive toggle,
                // focus) while Fields is still empty.
                IsUseDbChecked = CredModel.IsDbRequired || CredModel.IsDbDefault;
                IsTestButtonEnabled = CredModel.Credential.IsAllDataProvided;

                foreach (var i in CredModel.Credential.Items)
                {
                    Fields.Add(i.Value);
                }

                OnPropertyChanged("Fields");
                
                string em;
                // An initial error state takes precedence over testing; a complete credential
                // without such an error is tested automatically at the end of setup.
                if (CredModel.Credential.HasInitialErrorState(out em))
                {
                    ErrorMessage = em;
                }
                else if (CredModel.Credential.IsAllDataProvided)
                {
                    needTest = true;
                }
            }
            else
            {
                ErrorMessage = "NoDbCredCreated_LT";
            }

            CredModel.IsWaitingForPlugins = false;

            if (needTest)
            {
                _IsAutotesting = true;
                TestDbCmd.Execute(null);
            }
            else
            {
                FocusFirstUnfilledFieldIfNeeded();
            }
        }

        public ICommand TestDbCmd
        {
            // Each read returns a new RelayCommand. Running it shows the testing state and clears
            // the error, calls Credential.Test through SdBackgroundWorker, and then sets
            // IsSuccessful on StatusType.OK or shows the credential's error message.
            get { return new RelayCommand(o =>
            {
                IsTesting = true;
                ErrorMessage = null;

                SdBackgroundWorker.Do(DoVerifyConnection, () =>
                {
                    IsTesting = false;
                    if (CredModel.Credential.Status == DatabaseCredential.StatusType.OK)
                    {
                        IsSuccessful = true;
                    }
                    else
                    {
                        ErrorMessage = CredModel.Credential.ErrorMesg;
                    }
                    
                    _IsAutotesting = false;
                });
            }); }
        }

        private void DoVerifyConnection(System.ComponentModel.BackgroundWorker obj)
        {
            CredModel.Credential.Test();
        }

        public void Apply()
        {
            // When the database is unchecked, the credential is not saved.
            if (IsUseDbChecked)
                CredModel.Credential.Save();            
        }

        internal string FocusedField { get; set; }
        /// <summary>
        /// This is called after all the db cred controls have been shown and overall initializion is completing.
        /// 
        /// Find the first empty cred control, if it's not locked, and focus on it
        /// </summary>
        internal void FocusFirstUnfilledFieldIfNeeded()
        {
            // Skipped when all data is already provided or when any of the host, model, credential
            // or field list is missing. Otherwise it focuses, through the host, the first field
            // that is displayed, empty and unlocked, and remembers its id for TextBoxInitialized.
            if (_UserOfThis != null && CredModel != null && CredModel.Credential != null && !CredModel.Credential.IsAllDataProvided
                && Fields != null)
            {
                foreach (var cf in Fields)
                {
                    if (cf != null && cf.IsDisplayed && cf.IsEmpty && !cf.IsLocked)
                    {
                        _UserOfThis.FocusField(cf.Id);
                        FocusedField = cf.Id;
                        break;
                    }
                }
            }
        }

        /// <summary>A password box shows its field's password (the box's Tag is the field's id).</summary>
        internal void PasswordBoxInitialized(PasswordBox pb)
        {
            var field = FindSecureField(pb);
            if (field != null && field.Value != null)
                pb.Password = field.Value.GetStringInsecure();
        }

        /// <summary>A password edit goes into its field as a secure string and invalidates an earlier test.</summary>
        internal void PasswordBoxChanged(PasswordBox pb)
        {
            // SecurePassword.Copy() gives the field its own SecureString rather than the box's
            // instance; the test state is reset even when no field matches.
            var field = FindSecureField(pb);
            if (field != null)
                field.Value = new Framework.WinApi.SdSecureString(pb.SecurePassword.Copy(), false);
            TextUpdated();
        }

        private CredFieldSecureString FindSecureField(PasswordBox pb)
        {
            // A box without a Tag yields a null id, which matches only a field whose Id is null. A
            // matching field that is not a CredFieldSecureString gives null.
            string id = (pb == null || pb.Tag == null) ? null : pb.Tag.ToString();
            foreach (var field in Fields)
            {
                if (field.Id == id)
                    return field as CredFieldSecureString;
            }
            return null;
        }
    }
}
