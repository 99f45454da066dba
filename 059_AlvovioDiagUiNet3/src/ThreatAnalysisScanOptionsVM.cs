/*
 * View model behind the threat analysis scan options page. Construction loads the persisted
 * ThreatScanSettings into bindable flags, the user adjusts them, and Scan writes them back once
 * Validate passes. OnShow may first prompt for proxy credentials and then starts an asynchronous
 * reputation database check; its first result clears IsTestingRepDb and sets the warning and
 * availability flags. Options finished in an earlier pass (HasRun, HasScannedSystemFiles,
 * HasScannedProgramFiles) stay locked so a later pass only adds work. When the host is
 * relaunching, every Enable property reports false and the check result either starts the scan at
 * once or shows the no-reputation choice panel.
 */
#region
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Database;
using System.Security.Principal;
using Alvovio.Help.Reporting;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Process = Alvovio.Diag.Framework.WinApi.Process;
#endregion

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The LtString properties below receive localisation ids (the *_LT strings) in InitStrings,
    /// and the view binds to them.
    /// </summary>
    [Localize]
    public class ThreatAnalysisScanOptionsVM : UserControlViewModel<ThreatAnalysisScanOptions>, IScanOptionsPage
    {
        #region UI bound members

        /// <summary>
        /// No work happens after the page appears; start-up work is done in OnShow.
        /// </summary>
        public void AfterShow()
        {
        }

        /// <summary>
        /// Reported as true unconditionally, so this page always asks to be shown.
        /// </summary>
        public bool NeedsShown
        {
            get { return true; }
        }

        public UserControl Page
        {
            get { return View; }
        }

        /// <summary>
        /// Makes sure proxy credentials exist before the reputation database check runs, because
        /// that check goes through the proxy settings. A cancelled credential prompt skips the
        /// check and leaves the page in the "not available" state.
        /// </summary>
        public void OnShow()
        {
            // Set when authentication had to be switched on, or is on but has no stored password.
            var proxyNeedsAuthentication = false;
            // Cleared only when the user cancels the credential prompt, which suppresses
            // UpdateRepDbStatus below.
            var shouldUpdateRepDBState = true;
            try
            {
                // Without current settings or a proxy entry there is nothing to authenticate, and
                // the check is still started below.
                if (ThreatScanSettings.Current != null && ThreatScanSettings.Current.Proxy != null)
                {
                    // Check whether proxy authentication should be forced on
                    if (EnttTelemetry.ProxyRequiresAuthentication && !ThreatScanSettings.Current.Proxy.UseAuthentication)
                    {
                        proxyNeedsAuthentication = true;
                        ThreatScanSettings.Current.Proxy.UseAuthentication = true;
                    }

                    // Authentication is also needed when it is enabled but no password is known yet
                    proxyNeedsAuthentication |= ThreatScanSettings.Current.Proxy.UseAuthentication && SdSecureStringBase.IsNullOrEmpty(ThreatScanSettings.Current.Proxy.Password);

                    if (proxyNeedsAuthentication)
                    {
                        // Shows the password prompt prefilled with the stored proxy user name;
                        // LoadProxyCredentials turns the typed values into a SecureCredentials.
                        SecureCredentials proxy_cred = PasswordRequestViewModel<SecureCredentials>.ShowDialog(
                            "TAS_Reboot_ProxyAutReq_LT",
                            "ProxyPasswordTitle_LT",
                            LoadProxyCredentials,
                            ThreatScanSettings.Current.Proxy.UserName);

                        // A null result means the user cancelled the prompt.
                        if (proxy_cred != null)
                        {
                            ThreatScanSettings.Current.Proxy.UserName = proxy_cred.Username;
                            ThreatScanSettings.Current.Proxy.Password = proxy_cred.Password;
                        }
                        else
                        {
                            // If the user cancelled the dialog, clear the proxy password
                            // and show the warning UI.
                            ThreatScanSettings.Current.Proxy.Password = null;
                            // Skipping the test but clearing IsTestingRepDb lets EnableScanButton
                            // turn on, and because IsRepDbAvailable is false, Validate will later
                            // offer an offline scan.
                            shouldUpdateRepDBState = false;
                            IsRepDbWarningVisible = true;
                            IsRepDbAvailable = false;
                            IsTestingRepDb = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Both the inner and the outer exception are logged so the root cause is not lost
                // when a wrapper is thrown.
                if (ex.InnerException != null)
                    DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, ex.Message + "\r\n" + ex.StackTrace);
            }

            // Runs even after a logged exception, because shouldUpdateRepDBState is only cleared
            // on the cancel path.
            if (shouldUpdateRepDBState)
                UpdateRepDbStatus();
        }

        /// <summary>
        /// Callback for the proxy password dialog: it accepts any input, returns true
        /// unconditionally, and wraps the typed password in a new SdSecureString built from
        /// password.Detach().
        /// </summary>
        private bool LoadProxyCredentials(string username, SdSecureString password, out SecureCredentials proxy)
        {
            proxy = new SecureCredentials
            {
                Username = username,
                Password = new SdSecureString(password.Detach(), keep_null_terminator: true),
            };
            return true;
        }

        /// <summary>
        /// Marks the page closed so a late reputation result cannot start a scan, closes the docked
        /// help window, and stops a running reputation test only when the page is being cancelled.
        /// </summary>
        public bool OnHide(bool canceling)
        {
            IsClosed = true;
            CloseHelpChooseWindow();

            // On a normal hide the test keeps running; only cancelling aborts it.
            if (canceling)
                ThreatAnalysisRepDbStatus.Current.Cancel();

            return true;
        }

        /// <summary>
        /// Called before the scan starts. The scan type is narrowed to threats only when system
        /// files are still pending; the activity type is set in every case.
        /// </summary>
        public void FinalizeForScan()
        {
            if (ScanSystemFiles && !HasScannedSystemFiles)
            {
                View.Host.ViewModel.SetScanTypes(ProdScan.CategoryType.Threats);
            }
            View.Host.ViewModel.ActivityType = UiActivityType.ThreatAnalysisScan;
        }

        public LtString TitleStr { get; set; }

        public LtString ThreatAnalysisScanStr { get; set; }

        /// <summary>
        /// Picks the "show" or "hide" label for the Advanced toggle; DependsOn refreshes it
        /// whenever ShowAdvanced changes.
        /// </summary>
        [DependsOn("ShowAdvanced")]
        public LtString AdvancedStr
        {
            get { return (!ShowAdvanced) ? AdvancedStrShow : AdvancedStrHide; }
        }

        public LtString AdvancedStrShow { get; set; }

        public LtString AdvancedStrHide { get; set; }

        public LtString ScanStr { get; set; }

        public LtString HistoryStr { get; set; }

        public LtString CancelStr { get; set; }

        public LtString CouldNotConnectRepDBStr { get; set; }

        public LtString PleaseCheckProxy1Str { get; set; }

        public LtString PleaseCheckProxy2Str { get; set; }

        public LtString PleaseSelectScanItemsStr { get; set; }

        public LtString HelpMeChooseStr { get; set; }

        public LtString WhyOptsDisbldStr { get; set; }

        public LtString ScanCommonLoadPointsStr { get; set; }

        public LtString ScanSystemFilesStr { get; set; }

        public LtString ScanForRootkitsStr { get; set; }

        public LtString ScanAdditionalFilesStr { get; set; }

        public LtString InstalledProgramFilesStr { get; set; }

        public LtString CustomFilesStr { get; set; }

        public LtString AddFileStr { get; set; }

        public LtString AddFolderStr { get; set; }

        public LtString RemoveItemsStr { get; set; }

        public LtString ScanOtherUserProfilesStr { get; set; }

        public LtString AllProfilesStr { get; set; }

        public LtString SelectedProfilesStr { get; set; }

        public LtString AddUserStr { get; set; }

        public LtString RemoveUsersStr { get; set; }

        public LtString TestingRepDbStr { get; set; }

        public LtString RepDbOkStr { get; set; }

        public LtString PlusSubfoldersStr { get; set; }

        public LtString RebootRepWarningStr { get; set; }

        public LtString RetryLabelStr { get; set; }

        public LtString RetryDescriptionStr { get; set; }

        public LtString ChangeProxySettingsLabelStr { get; set; }

        public LtString ChangeProxySettingsDescriptionStr { get; set; }

        public LtString ContinueAnywayLabelStr { get; set; }

        public LtString ContinueAnywayDescriptionStr { get; set; }

        public LtString CancelLabelStr { get; set; }

        public LtString SomeAdvancedOptionsEnabledStr { get; set; }

        public LtString CancelTestStr { get; set; }

        /// <summary>
        /// Must run before LoadConfig, as both constructors do. It records which products are
        /// installed and assigns every label its localisation id.
        /// </summary>
        private void InitStrings()
        {
            // Determine installed products
            using (Db db = App.Current.Sdb.OpenDb())
            {
                // NIS counts as installed when either the NIS or the NIS2011 short name is found
                // in the database.
                IsNisInstalled = SdProd.IsInstalled(db, SdProd.ProductShortName.NIS.ToString()) || SdProd.IsInstalled(db, SdProd.ProductShortName.NIS2011.ToString());
                IsSepInstalled = SdProd.IsInstalled(db, SdProd.ProductShortName.EPClient.ToString());
            }

            TitleStr = UiNames.ThisApp;
            ThreatAnalysisScanStr = "ThreatAnalysisScan_LT";
            AdvancedStrShow = "Advanced_LT";
            AdvancedStrHide = "HideAdvancedOptions_LT";
            ScanStr = "Scan_LT";
            HistoryStr = "LPAHistoryTitle_LT";
            CancelStr = "Cancel_LT";
            CouldNotConnectRepDBStr = "CouldNotConnectRepDB_LT";
            PleaseCheckProxy1Str = "TAS_PleaseCheckProxy1_LT ";
            PleaseCheckProxy2Str = "TAS_PleaseCheckProxy2_LT";
            PleaseSelectScanItemsStr = "TAS_PleaseSelectScanItems_LT";
            HelpMeChooseStr = "HelpMeChoose_LT";
            WhyOptsDisbldStr = "WhyOptsDisbld_LT";

            // These two labels are format strings filled with a numeric argument; the rest are
            // plain ids.
            ScanCommonLoadPointsStr = LtString.Format("TAS_ScanCommonLoadPoints_LT", 5);
            ScanSystemFilesStr = LtString.Format("TAS_ScanSystemFiles_LT", 10);
            ScanForRootkitsStr = "TAS_ScanForRootkits_LT";
            ScanAdditionalFilesStr = "TAS_ScanAdditionalFiles_LT";
            InstalledProgramFilesStr = "InstalledProgramFiles_LT";
            CustomFilesStr = "TAS_CustomFiles_LT";
            AddFileStr = "AddFile_LT";
            AddFolderStr = "AddFolder_LT";
            RemoveItemsStr = "RemoveItems_LT";
            ScanOtherUserProfilesStr = "TAS_ScanOtherUserProfiles_LT";
            AllProfilesStr = "TAS_AllProfiles_LT";
            SelectedProfilesStr = "TAS_SelectedProfiles_LT";
            AddUserStr = "AddUser_LT";
            RemoveUsersStr = "RemoveUsers_LT";
            TestingRepDbStr = "TestingRepDb_LT";
            RepDbOkStr = "RepDbIsAvailable_LT";
            PlusSubfoldersStr = "PlusSubfolders_LT";
            // The reboot warning text is formatted with the product name.
            RebootRepWarningStr = LtString.Format("RebootRepDbWarning_LT", "Alvovio Help");
            RetryLabelStr = "RetryTheConnection_LT";
            RetryDescriptionStr = "";
            ChangeProxySettingsLabelStr = "ChangeProxySettingsAndRetry_LT";
            ChangeProxySettingsDescriptionStr = "";
            ContinueAnywayLabelStr = "ContinueAnyway_LT";
            ContinueAnywayDescriptionStr = "ContinueWithNoRepDbWarning_LT";
            CancelLabelStr = "CancelTheScan_LT";
            SomeAdvancedOptionsEnabledStr = "SomeAdvancedOptionsEnabled_LT";
            CancelTestStr = "CancelTest_LT";
        }

        /// <summary>
        /// Backing values for the two profile radio options; All is the default value of the enum.
        /// </summary>
        enum Profiles { All, Specific }

        /// <summary>
        /// The single source for ScanAllProfiles and ScanSpecificProfiles. Raising ProfilesToScan
        /// refreshes both through their DependsOn attributes, so exactly one of them reads true at
        /// any time.
        /// </summary>
        private Profiles ProfilesToScan
        {
            get { return _ProfilesToScan; }
            set { _ProfilesToScan = value; OnPropertyChanged("ProfilesToScan"); }
        }
        private Profiles _ProfilesToScan;

        public bool IsSepInstalled { get; private set; }
        public bool IsNisInstalled { get; private set; }

        /// <summary>
        /// Starts true so the Scan button stays disabled until the first reputation check reports
        /// back.
        /// </summary>
        private bool _IsTestingRepDb = true;
        public bool IsTestingRepDb
        {
            get { return _IsTestingRepDb; }
            set { _IsTestingRepDb = value; OnPropertyChanged("IsTestingRepDb"); }
        }

        /// <summary>
        /// True only after a check ends in the NotConfigurable status, or after the proxy prompt is
        /// cancelled.
        /// </summary>
        public bool IsRepDbWarningVisible
        {
            get { return _IsRepDbWarningVisible; }
            set { _IsRepDbWarningVisible = value; OnPropertyChanged("IsRepDbWarningVisible"); }
        }
        private bool _IsRepDbWarningVisible;

        /// <summary>
        /// Read by Validate; when false, Scan asks whether to run offline.
        /// </summary>
        public bool IsRepDbAvailable
        {
            get { return _IsRepDbAvailable; }
            set { _IsRepDbAvailable = value; OnPropertyChanged("IsRepDbAvailable"); }
        }
        bool _IsRepDbAvailable;

        /// <summary>
        /// True when an advanced option is on but its panel is collapsed; for example, ScanProfiles
        /// true with ShowAdvanced false gives true, so the view can show a hint.
        /// </summary>
        [DependsOn("ScanAdditionalFiles", "ScanProfiles", "ShowAdvanced")]
        public bool AreAdvancedOptionsEnabledButHidden
        {
            get { return (ScanAdditionalFiles || ScanProfiles) && !ShowAdvanced; }
        }

        /// <summary>
        /// True if any item selected in the custom files list has not been scanned yet, because
        /// only such items may be removed. It reads the view's current selection directly.
        /// </summary>
        public bool RemovableCustomItemsSelected
        {
            get
            {
                foreach (var o in View.CustomFiles.SelectedItems)
                {
                    if (!(o as ThreatScanSettings.CustomItem).Scanned)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True when at least one listed custom item is still unscanned. An empty list gives false,
        /// so the custom-files clause of EnableScanButton cannot enable the button.
        /// </summary>
        [DependsOn("CustomItems")]
        public bool NewCustomFilesPresent
        {
            get
            {
                foreach (var customItem in CustomItems)
                {
                    if (!customItem.Scanned)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// ShowMainUi and ShowNoRepChoiceUi are mutually exclusive. Setting one to true sets the
        /// other to false; the false assignment does not recurse, so the pair settles after one
        /// step.
        /// </summary>
        private bool _ShowMainUi = true;
        public bool ShowMainUi
        {
            get { return _ShowMainUi; }
            set
            {
                _ShowMainUi = value;
                if (value)
                    ShowNoRepChoiceUi = false;
                OnPropertyChanged("ShowMainUi");
            }
        }

        /// <summary>
        /// The panel offering retry, proxy change, continue or cancel after the reputation database
        /// could not be reached during a relaunch.
        /// </summary>
        private bool _ShowNoRepChoiceUi;
        public bool ShowNoRepChoiceUi
        {
            get { return _ShowNoRepChoiceUi; }
            set
            {
                _ShowNoRepChoiceUi = value;
                if (value)
                    ShowMainUi = false;
                OnPropertyChanged("ShowNoRepChoiceUi");
            }
        }

        private bool _IsHistoryPresent;
        public bool IsHistoryPresent
        {
            get { return _IsHistoryPresent; }
            set { _IsHistoryPresent = value; OnPropertyChanged("IsHistoryPresent"); }
        }

        /// <summary>
        /// Non-null while the Help Me Choose or "why are options disabled" window is open; the same
        /// field serves both, so opening either toggles it closed.
        /// </summary>
        private HelpMeChoose helpchooseWindow;

        /// <summary>
        /// Set by OnHide and checked in RepStatusChanged so a result that arrives late does not
        /// call Scan on a page already gone.
        /// </summary>
        private bool IsClosed;

        private bool _show_advanced;
        /// <summary>
        /// Expanding the advanced area closes the help window, but only on the first pass (HasRun
        /// false).
        /// </summary>
        public bool ShowAdvanced
        {
            get { return _show_advanced; }
            set
            {
                _show_advanced = value;
                OnPropertyChanged("ShowAdvanced");

                // If we expanded the Advanced Options area, close the Help Me Choose window
                if (value && !HasRun)
                    CloseHelpChooseWindow();
            }
        }

        private bool _scansystemfiles;
        public bool ScanSystemFiles
        {
            get { return _scansystemfiles; }
            set { _scansystemfiles = value; OnPropertyChanged("ScanSystemFiles"); }
        }

        /// <summary>
        /// Rootkit scanning cannot be combined with scanning specific user profiles. Turning
        /// rootkits on while that mode is active asks which option to keep: Yes switches profiles
        /// to "all", No turns rootkits back off.
        /// </summary>
        private bool _scanforrootkits;
        public bool ScanForRootkits
        {
            get { return _scanforrootkits; }
            set
            {
                _scanforrootkits = value;

                // If both user profiles and rootkit scanning are enabled, ask user which one they want to disable
                // because currently scanning both is not supported and causes the scan to fail.
                // Fire this asynchronously because we're going to raise a MessageBox and we don't want it drawn on top of the Help Me Choose window.
                if (value && ScanProfiles && ScanSpecificProfiles)
                {
                    // The worker does nothing; its completion callback runs after the current
                    // input handling on the thread that started it, so the message box appears
                    // after the setter returns instead of inside it.
                    var bw = new BackgroundWorker();
                    bw.DoWork += (a, b) => { };
                    bw.RunWorkerCompleted += (a, b) =>
                    {
                        var result = LtMessageBox.Show("RootKitScanOpt_LT", MessageBoxButtons.YesNo);
                        if (result == System.Windows.Forms.DialogResult.Yes)
                            ScanAllProfiles = true;
                        else
                            ScanForRootkits = false;
                    };
                    bw.RunWorkerAsync();
                }

                // Raised after the prompt is scheduled; the prompt's answer may set this property
                // again, which raises it a second time.
                OnPropertyChanged("ScanForRootkits");
            }
        }

        private bool _scan_additional;
        public bool ScanAdditionalFiles
        {
            get { return _scan_additional; }
            set { _scan_additional = value; OnPropertyChanged("ScanAdditionalFiles"); }
        }

        private bool _scan_programs;
        public bool ScanInstalledPrograms
        {
            get { return _scan_programs; }
            set { _scan_programs = value; OnPropertyChanged("ScanInstalledPrograms"); }
        }

        private bool _scan_custom;
        public bool ScanCustomFiles
        {
            get { return _scan_custom; }
            set { _scan_custom = value; OnPropertyChanged("ScanCustomFiles"); }
        }

        /// <summary>
        /// When profiles are switched on while "specific" is already chosen, reassigning
        /// ScanSpecificProfiles reruns its setter so the rootkit conflict check also runs for this
        /// change.
        /// </summary>
        private bool _scan_profiles;
        public bool ScanProfiles
        {
            get { return _scan_profiles; }
            set
            {
                _scan_profiles = value;
                OnPropertyChanged("ScanProfiles");

                // Retrigger this event handler to recheck sanity of scanning user profiles and rootkits at the same time
                if (value && ScanSpecificProfiles)
                    ScanSpecificProfiles = true;
            }
        }

        /// <summary>
        /// Assigning false is ignored; the option can only be turned off by choosing the other one.
        /// </summary>
        [DependsOn("ProfilesToScan")]
        public bool ScanAllProfiles
        {
            get { return ProfilesToScan == Profiles.All; }
            set { if (value) ProfilesToScan = Profiles.All; }
        }

        /// <summary>
        /// Choosing specific profiles while rootkits and profiles are both on asks which to keep:
        /// Yes turns rootkits off, No switches back to all profiles. The prompt is deferred the
        /// same way as in ScanForRootkits.
        /// </summary>
        [DependsOn("ProfilesToScan")]
        public bool ScanSpecificProfiles
        {
            get { return ProfilesToScan == Profiles.Specific; }
            set
            {
                if (value)
                {
                    ProfilesToScan = Profiles.Specific;

                    // If both user profiles and rootkit scanning are enabled, ask user which one they want to disable
                    // because currently scanning both is not supported and causes the scan to fail.
                    // Fire this asynchronously because we're going to raise a MessageBox and we don't want it drawn on top of the Help Me Choose window.
                    if (ScanProfiles && ScanForRootkits)
                    {
                        var bw = new BackgroundWorker();
                        bw.DoWork += (a, b) => { };
                        bw.RunWorkerCompleted += (a, b) =>
                        {
                            var result = LtMessageBox.Show("UserProfScanOpt_LT", MessageBoxButtons.YesNo);
                            if (result == System.Windows.Forms.DialogResult.Yes)
                                ScanForRootkits = false;
                            else
                                ScanAllProfiles = true;
                        };
                        bw.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Loaded from the saved state in LoadConfig. Once true, the basic options (rootkits,
        /// profiles) are locked and SaveConfig no longer overwrites them.
        /// </summary>
        public bool HasRun { get; private set; }

        public bool HasScannedSystemFiles { get; private set; }

        public bool HasScannedProgramFiles { get; private set; }

        /// <summary>
        /// Taken from the host view model on every read, so it never goes stale; each Enable
        /// property below checks it.
        /// </summary>
        public bool IsRelaunching
        {
            get { return View.Host.ViewModel.IsRebootedForThreatScan; }
        }

        /// <summary>
        /// Basic options can be changed only on a first pass that is not a relaunch.
        /// </summary>
        public bool EnableBasicScan
        {
            get { return !HasRun && !IsRelaunching; }
        }

        public bool EnableScanSystemFiles
        {
            get { return !HasScannedSystemFiles && !IsRelaunching; }
        }

        /// <summary>
        /// Program files can be added only when additional files are on and program files were not
        /// scanned before.
        /// </summary>
        [DependsOn("ScanAdditionalFiles")]
        public bool EnableScanInstalledPrograms
        {
            get { return ScanAdditionalFiles && !HasScannedProgramFiles && !IsRelaunching; }
        }

        [DependsOn("ScanAdditionalFiles")]
        public bool EnableScanCustomFiles
        {
            get { return ScanAdditionalFiles && !IsRelaunching; }
        }

        [DependsOn("ScanAdditionalFiles", "ScanCustomFiles")]
        public bool EnableCustomFilesList
        {
            get { return ScanAdditionalFiles && ScanCustomFiles && !IsRelaunching; }
        }

        [DependsOn("ScanProfiles")]
        public bool EnableProfilesOptions
        {
            get { return ScanProfiles && !HasRun && !IsRelaunching; }
        }

        [DependsOn("ScanProfiles", "ScanSpecificProfiles")]
        public bool EnableUserList
        {
            get { return ScanProfiles && ScanSpecificProfiles && !HasRun && !IsRelaunching; }
        }

        [DependsOn("EnableUserList")]
        public bool EnableRemoveUsers
        {
            // Also needs at least one user selected in the view's list; the count is read live
            // from the view.
            get { return EnableUserList && View.Users.SelectedItems.Count > 0 && !IsRelaunching; }
        }

        [DependsOn("EnableCustomFilesList", "RemovableCustomItemsSelected")]
        public bool EnableRemoveCustomItems
        {
            get { return EnableCustomFilesList && RemovableCustomItemsSelected && !IsRelaunching; }
        }
        
        /// <summary>
        /// For example, HasRun true, ScanSystemFiles true, HasScannedSystemFiles false, no test
        /// running and not relaunching makes the button enabled. After a run with nothing left to
        /// add and no unscanned custom item, every clause is false and it stays disabled.
        /// </summary>
        [DependsOn("HasRun", "ScanSystemFiles", "ScanAdditionalFiles", "ScanInstalledPrograms", "ScanCustomFiles", "NewCustomFilesPresent", "IsTestingRepDb")]
        public bool EnableScanButton { get
            {
                return  ((!HasRun
                ||
                ( ScanSystemFiles && !HasScannedSystemFiles )
                ||
                ( ScanAdditionalFiles && ScanInstalledPrograms && !HasScannedProgramFiles )
                ||
                ( ScanAdditionalFiles && ScanCustomFiles && NewCustomFilesPresent ))
                && !IsTestingRepDb && !IsRelaunching);
            }
        }

        /// <summary>
        /// Tokens of the extra user profiles to scan; filled from the saved settings and by
        /// AddUser.
        /// </summary>
        public ObservableCollection<SmrUserToken> UsersList { get; set; }

        /// <summary>
        /// Custom files and folders to scan; items marked Scanned stay listed but cannot be removed
        /// or edited.
        /// </summary>
        public ObservableCollection<ThreatScanSettings.CustomItem> CustomItems { get; set; }

        /// <summary>
        /// Each read of a command property creates a new RelayCommand around the handler.
        /// </summary>
        public ICommand ScanCmd
        {
            get { return new RelayCommand(Scan); }
        }

        /// <summary>
        /// Runs the checks, then saves the settings and moves the host to the next page. Validate
        /// reports a message id only for errors to show here; user-declined prompts come back with
        /// null, so nothing extra is shown.
        /// </summary>
        private void Scan(object o)
        {
            string message_ltid;

            if (Validate(out message_ltid))
            {
                SaveConfig();
                View.Host.ViewModel.NextPage();
            }
            else
            {
                if (message_ltid != null)
                    LtMessageBox.Show(message_ltid, (string)null, MessageBoxButtons.OK);
            }
        }

        public ICommand HistoryCmd
        {
            get { return new RelayCommand(OpenHistory); }
        }

        /// <summary>
        /// The host window is closed before the history dialog is shown modally.
        /// </summary>
        private void OpenHistory(object o)
        {
            View.Host.ViewModel.CloseWindow();
            var wnd = new ThreatPreviousSessionsVM();
            wnd.ShowDialog();
        }

        public ICommand AddUserCmd
        {
            get { return new RelayCommand(AddUser); }
        }

        /// <summary>
        /// The credential dialog calls AuthenticateUser for each attempt, and a successful call
        /// yields a token carrying the user's SID; a cancelled dialog returns null and nothing is
        /// added. Any exception is reported instead of propagating.
        /// </summary>
        private void AddUser(object o)
        {
            try
            {
                SmrUserToken user = PasswordRequestViewModel<SmrUserToken>.ShowDialog("EnterCredentialsForSMRUser_LT", "AddUser_LT", AuthenticateUser, "");
                if (user != null)
                    UsersList.Add(user);

                // Raised whether or not a user was added.
                OnPropertyChanged("UsersList");
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio();
            }
        }

        public ICommand RemoveUsersCmd
        {
            get { return new RelayCommand(RemoveUsers); }
        }

        /// <summary>
        /// Removes each selected SmrUserToken; entries of other types are skipped. A selection that
        /// is not an IEnumerable&lt;object&gt; throws inside the try and is reported.
        /// </summary>
        private void RemoveUsers(object selected)
        {
            try
            {
                // The selection is copied first so the loop does not enumerate a collection that
                // may change as users are removed.
                List<object> selected_users = new List<object>((IEnumerable<object>)selected);
                foreach (var obj in selected_users)
                {
                    var user = obj as SmrUserToken;
                    if (user != null)
                    {
                        UsersList.Remove(user);
                    }
                }

                OnPropertyChanged("UsersList");
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio();
            }
        }

        public ICommand AddFileCmd
        {
            get { return new RelayCommand(AddFile); }
        }

        /// <summary>
        /// Adds a file, or a folder when the command parameter equals the string "Folder". The
        /// path, subfolder flag and icon come from the path dialog, and nothing is added unless the
        /// dialog returns true.
        /// </summary>
        private void AddFile(object o)
        {
            bool is_dir = "Folder".Equals(o);
            var dlg = new CustomFilesPathDlgVM(is_dir, true);
            if (dlg.ShowDialog() == true)
            {
                ThreatScanSettings.CustomItem item = new ThreatScanSettings.CustomItem();
                item.NativePath = dlg.Path;
                item.IncludeSubfolders = dlg.IncludeSubfolders;
                item.Type = (is_dir) ? ThreatScanSettings.CustomItem.ItemType.Folder : ThreatScanSettings.CustomItem.ItemType.File;
                if (is_dir)
                {
                    // Wildcards or included subfolders mean the entry covers several items, so the
                    // "multi" icon is used; for example, a folder with IncludeSubfolders true gets
                    // MultiDirectory.png.
                    if (dlg.PathHasWildcards || dlg.IncludeSubfolders)
                        item.IconPath = "/SharedUi3;component/Images/MultiDirectory.png";
                    else
                        item.IconPath = "/SharedUi3;component/Images/Directory.png";
                }
                else
                {
                    if (dlg.PathHasWildcards || dlg.IncludeSubfolders)
                        item.IconPath = "/SharedUi3;component/Images/MultiTextFile.png";
                    else
                        item.IconPath = "/SharedUi3;component/Images/TextFile.png";
                }

                // New items are unscanned, so NewCustomFilesPresent becomes true and the Scan
                // button can enable on a later pass.
                CustomItems.Add(item);

                OnPropertyChanged("CustomItems");
            }
        }

        public ICommand RemoveItemsCmd
        {
            get { return new RelayCommand(RemoveItems); }
        }

        /// <summary>
        /// Removes only selected custom items that were never scanned; scanned ones and entries of
        /// other types stay in the list.
        /// </summary>
        private void RemoveItems(object selected)
        {
            try
            {
                // The selection is copied first so the collection being removed from is not the
                // one being enumerated.
                List<object> items = new List<object>((IEnumerable<object>)selected);
                foreach (var obj in items)
                {
                    var item = obj as ThreatScanSettings.CustomItem;
                    if (item != null && !item.Scanned)
                    {
                        CustomItems.Remove(item);
                    }
                }

                OnPropertyChanged("CustomItems");
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio();
            }
        }

        public ICommand RetryCmd
        {
            get { return new RelayCommand(OptionRetry); }
        }

        /// <summary>
        /// Returns from the choice panel to the main options and starts a new reputation check.
        /// </summary>
        private void OptionRetry(object o)
        {
            this.ShowMainUi = true;
            UpdateRepDbStatus();
        }

        public ICommand ChangeProxySettingsCmd
        {
            get { return new RelayCommand(OnClickProxySettings); }
        }

        /// <summary>
        /// Opens the proxy settings dialog modally; only an OK result (true) goes back to the main
        /// UI and retests the connection, while false or null leaves the current panel as it is.
        /// </summary>
        internal void OnClickProxySettings(object o = null)
        {
            // If the user presses "Ok" in the Proxy Settings window, return to the main Threat Analysis Scanner UI
            // and retry the rep db connection.
            ThreatAnalysisProxySettings proxySettingsWindow = new ThreatAnalysisProxySettings();
            var result = proxySettingsWindow.ShowDialog();
            if (result == true)
            {
                this.ShowMainUi = true;
                UpdateRepDbStatus();
            }
        }

        /// <summary>
        /// Toggles the Help Me Choose window: it opens docked to the right of the parent window,
        /// and a second call closes it. It is shown only when the view's parent is a Window.
        /// </summary>
        internal void OnClickHelpMeChoose()
        {
            if (helpchooseWindow == null)
            {
                helpchooseWindow = new HelpMeChoose(this, false);
                var parent = this.View.Parent as Window;
                if (parent != null)
                {
                    parent.LocationChanged += OnParentWindowChanged;
                    // Positions the new window once at once; later moves of the parent re-dock it
                    // through the LocationChanged handler.
                    OnParentWindowChanged(parent, null);
                    helpchooseWindow.Owner = parent;
                    helpchooseWindow.Show();
                }
            }
            else
            {
                CloseHelpChooseWindow();
            }
        }

        /// <summary>
        /// Docks the help window at the parent's right edge, below its caption. For example, Left
        /// 100, ActualWidth 600 and a frame width of 4 give Left 704.
        /// </summary>
        private void OnParentWindowChanged(object sender, System.EventArgs e)
        {
            var parent = sender as Window;
            if (helpchooseWindow != null && parent != null)
            {
                helpchooseWindow.Left = parent.Left + parent.ActualWidth + SystemParameters.ResizeFrameVerticalBorderWidth;
                helpchooseWindow.Top = parent.Top + SystemParameters.CaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight;
            }   
        }

        /// <summary>
        /// Detaches both parent handlers, closes the window and clears the field so the next click
        /// creates a fresh one.
        /// </summary>
        internal void CloseHelpChooseWindow()
        {
            if (helpchooseWindow != null)
            {
                var parent = this.View.Parent as Window;
                if (parent != null)
                {
                    parent.LocationChanged -= OnParentWindowChanged;
                    parent.SizeChanged -= OnParentWindowChanged;
                }
                helpchooseWindow.Close();
                helpchooseWindow = null;
            }
        }

        /// <summary>
        /// Same toggle as OnClickHelpMeChoose, but opens the window in its "why are options
        /// disabled" mode with an explanatory text, and also follows parent size changes.
        /// </summary>
        internal void OnClickWhyOptsDisbld()
        {
            if (helpchooseWindow == null)
            {
                helpchooseWindow = new HelpMeChoose(this, true);
                var parent = this.View.Parent as Window;
                if (parent != null)
                {
                    HelpMeChooseVM hmc = helpchooseWindow.DataContext as HelpMeChooseVM;
                    if (hmc != null)
                    {
                        string specialCircumstances = null;
                        // True when rootkit scanning was chosen and a pass has already run.
                        bool hasRun = ScanForRootkits && HasRun;
                        // Chooses between the two explanations: the profiles-only text when
                        // rootkits ran before, otherwise the text covering both rootkits and
                        // profiles.
                        specialCircumstances = hasRun ? LtString.Format("TAS_WhyOptionsDisabledUP_LT", "Alvovio Help") : LtString.Format("TAS_WhyOptionsDisabledRKUP_LT", "Alvovio Help");

                        if (specialCircumstances != null)
                        {
                            // Combines the general description and the chosen detail into a
                            // two-line message.
                            hmc.PlainText = LtString.Format("2Lines_LT", "TAS_WhyOptionsDisabledDescription_LT", specialCircumstances);
                        }
                        else
                        {
                            hmc.PlainText = "TAS_WhyOptionsDisabledDescription_LT";
                        }
                    }

                    parent.LocationChanged += OnParentWindowChanged;
                    parent.SizeChanged += OnParentWindowChanged;
                    OnParentWindowChanged(parent, null);
                    helpchooseWindow.Owner = parent;
                    helpchooseWindow.Show();
                }
            }
            else
            {
                CloseHelpChooseWindow();
            }
        }

        /// <summary>
        /// Stops the running reputation test; the page learns the outcome through RepStatusChanged
        /// when it fires.
        /// </summary>
        internal void OnClickCancelRepDbTest()
        {
            ThreatAnalysisRepDbStatus.Current.Cancel();
        }

        /// <summary>
        /// Opens the path dialog to edit an unscanned custom item in place. Scanned items only
        /// produce an informational message.
        /// </summary>
        internal void OnCustomItemDoubleClicked(object item)
        {
            ThreatScanSettings.CustomItem customItem = item as ThreatScanSettings.CustomItem;
            if (customItem != null)
            {
                if (customItem.Scanned)
                {
                    LtMessageBox.Show("ScannedItemDoubleClicked_LT", (string)null, MessageBoxButtons.OK);
                    return;
                }

                var is_dir = customItem.Type == ThreatScanSettings.CustomItem.ItemType.Folder;
                var dlg = new CustomFilesPathDlgVM(is_dir, true);
                dlg.Path = customItem.NativePath;
                dlg.IncludeSubfolders = customItem.IncludeSubfolders;
                dlg.AddStr = "Ok_LT";
                // Changes are applied only when the dialog returns true; the icon is picked again
                // with the same rules as in AddFile.
                if (dlg.ShowDialog() == true)
                {
                    customItem.NativePath = dlg.Path;
                    customItem.IncludeSubfolders = dlg.IncludeSubfolders;
                    if (is_dir)
                    {
                        if (dlg.PathHasWildcards || dlg.IncludeSubfolders)
                            customItem.IconPath = "/SharedUi3;component/Images/MultiDirectory.png";
                        else
                            customItem.IconPath = "/SharedUi3;component/Images/Directory.png";
                    }
                    else
                    {
                        if (dlg.PathHasWildcards || dlg.IncludeSubfolders)
                            customItem.IconPath = "/SharedUi3;component/Images/MultiTextFile.png";
                        else
                            customItem.IconPath = "/SharedUi3;component/Images/TextFile.png";
                    }

                    OnPropertyChanged("CustomItems");
                    // The item object was changed rather than replaced, so the list is refreshed
                    // to redraw its text and icon.
                    View.CustomFiles.Items.Refresh();
                }
            }
        }

        #endregion


        /// <summary>
        /// Both constructors run InitStrings before LoadConfig, because LoadConfig sets properties
        /// whose setters raise change notifications and may show prompts.
        /// </summary>
        public ThreatAnalysisScanOptionsVM()
        {
            InitStrings();
            LoadConfig();
        }

        public ThreatAnalysisScanOptionsVM(ThreatAnalysisScanOptions window)
            : base(window)
        {
            InitStrings();
            LoadConfig();
        }

        /// <summary>
        /// Resets the state to "testing" and attaches a one-shot handler before starting the check.
        /// Subscribing first makes sure a change raised while UpdateStatus runs is not missed.
        /// </summary>
        private void UpdateRepDbStatus()
        {
            this.IsRepDbWarningVisible = false;
            this.IsRepDbAvailable = false;
            this.IsTestingRepDb = true;

            ThreatAnalysisRepDbStatus.Current.PropertyChanged += RepStatusChanged;
            ThreatAnalysisRepDbStatus.Current.UpdateStatus();
        }

        /// <summary>
        /// Handles the first property change from the status object after UpdateRepDbStatus.
        /// </summary>
        private void RepStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Unsubscribes first, so later changes from the same check are ignored and
                // repeated UpdateRepDbStatus calls do not stack handlers.
                ThreatAnalysisRepDbStatus.Current.PropertyChanged -= RepStatusChanged;

                this.IsTestingRepDb = false;
                // Only the NotConfigurable status counts as a failure; any other status marks the
                // database as available.
                this.IsRepDbWarningVisible = ThreatAnalysisRepDbStatus.Current.RepDbStatus
                    == ThreatAnalysisRepDbStatus.Status.NotConfigurable;
                this.IsRepDbAvailable = !this.IsRepDbWarningVisible;

                // When relaunching, the user is not asked anything on this page: a reachable
                // database starts Scan directly, otherwise the retry/proxy/continue panel is
                // shown.
                if (this.IsRelaunching && !this.IsClosed)
                {
                    if (this.IsRepDbAvailable)
                    {
                        Scan(null);
                    }
                    else
                    {
                        this.ShowNoRepChoiceUi = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    DebugLog.Current.Write(DebugLog.EntryType.Error, ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
                DebugLog.Current.Write(DebugLog.EntryType.Error, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps the persisted settings onto the page. A tri-state scan flag counts as checked
        /// unless it is Disabled, so both Unscanned and Scanned show as on, and the Scanned state
        /// becomes the HasScanned lock.
        /// </summary>
        private void LoadConfig()
        {
            ThreatScanSettings config = Alvovio.Diag.Smr.ThreatScanSettings.Current;

            this.ScanSystemFiles = !(config.ScanSystemFiles == ThreatScanSettings.State.Disabled);
            this.ScanForRootkits = config.ScanForRootkits;
            this.ScanInstalledPrograms = !(config.ScanProgramFiles == ThreatScanSettings.State.Disabled);
            this.ScanCustomFiles = config.ScanCustomFiles;
            // At this point ProfilesToScan still holds its default All, so this setter does not
            // yet run the specific-profile conflict check.
            this.ScanProfiles = config.ScanUserProfiles;

            // Saved tokens imply the specific-profiles mode; switching to it here can raise the
            // rootkit conflict prompt if rootkits and profiles were both saved as on.
            if (config.UserTokens.Count > 0)
                this.ScanSpecificProfiles = true;
            else
                this.ScanAllProfiles = true;

            // Additional files is not stored on its own; it is on whenever either of its
            // sub-options is.
            this.ScanAdditionalFiles = this.ScanCustomFiles || this.ScanInstalledPrograms;
            this.HasRun = config.ScanLPCompleted;
            this.HasScannedSystemFiles = config.ScanSystemFiles == ThreatScanSettings.State.Scanned;
            this.HasScannedProgramFiles = config.ScanProgramFiles == ThreatScanSettings.State.Scanned;
            // Both lists are copied into new observable collections, so edits on this page reach
            // the settings only through SaveConfig.
            this.CustomItems = new ObservableCollection<ThreatScanSettings.CustomItem>(config.CustomFiles);
            this.UsersList = new ObservableCollection<SmrUserToken>(config.UserTokens);
            // The advanced area opens automatically when any of its options is on.
            this.ShowAdvanced = this.AreAdvancedOptionsEnabledButHidden;

            // If the user has been in this loop once, and there are remaining items to scan, check the others so that there is no hidden default state
            if (!this.ShowAdvanced && this.HasRun && this.HasScannedSystemFiles)
            {
                // On a later pass where system files are already done, the advanced area opens
                // with custom files checked, so the user sees what can still be added.
                this.ShowAdvanced = true;
                this.ScanAdditionalFiles = true;
                this.ScanCustomFiles = true;
            }
            try
            {
                // History counts as present if the history folder holds any .dat file, compared
                // without regard to case. Any I/O error, such as a missing folder, leaves
                // IsHistoryPresent false.
                string[] iOriginal = System.IO.Directory.GetFiles(GlobalSmr.GetSpeHistoryFolder());
                bool hasSpeHistory = SdEnumerable.TrueForAny(iOriginal, ((string file) => file.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase)));
                if (hasSpeHistory)
                    IsHistoryPresent = true;
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Writes the page state back to the current settings and then to the database. Values
        /// locked by an earlier pass are not rewritten, so their Scanned state survives.
        /// </summary>
        private void SaveConfig()
        {
            ThreatScanSettings config = Alvovio.Diag.Smr.ThreatScanSettings.Current;
            
            // System files map to Unscanned when checked and Disabled when not; once scanned, the
            // stored state is left alone.
            if (!this.HasScannedSystemFiles)
                config.ScanSystemFiles = this.ScanSystemFiles ? ThreatScanSettings.State.Unscanned : ThreatScanSettings.State.Disabled;

            // Rootkit and profile choices are saved only on the first pass.
            if (!this.HasRun)
            {
                config.ScanForRootkits = this.ScanForRootkits;
                config.ScanUserProfiles = this.ScanProfiles;

                // Tokens are replaced only in specific-profiles mode; in all-profiles mode the
                // stored token list is left as it was.
                if (this.ScanProfiles && this.ScanSpecificProfiles)
                    config.UserTokens = new List<SmrUserToken>(this.UsersList);
            }

            // Program files are stored as pending only when both additional files and installed
            // programs are checked.
            if (!this.HasScannedProgramFiles)
            {
                bool b = this.ScanAdditionalFiles && this.ScanInstalledPrograms;
                config.ScanProgramFiles = b ? ThreatScanSettings.State.Unscanned : ThreatScanSettings.State.Disabled;
            }

            // Custom files are stored as on only when additional and custom files are checked and at
            // least one item is listed; the listed items are always stored.
            {
                config.ScanCustomFiles = this.ScanAdditionalFiles && this.ScanCustomFiles && this.CustomItems.Count > 0;
                config.CustomFiles = new List<ThreatScanSettings.CustomItem>(this.CustomItems);
            }

            // A failed write is reported to the user, and Scan still moves on to the next page
            // afterwards.
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    ThreatScanSettings.Write(db);
                }
            }
            catch (System.Exception ex)
            {
                ex.ReportToUser();
            }
        }

        /// <summary>
        /// Checks run in order, and a prompt may end the scan. An empty user list for specific
        /// profiles is returned as a message id. Declining the offline prompt or the reboot
        /// reminder returns false with a null id.
        /// </summary>
        private bool Validate(out string message_ltid)
        {
            message_ltid = null;

            if (this.ScanProfiles && this.ScanSpecificProfiles && this.UsersList.Count == 0)
            {
                message_ltid = "NoUserProfilesSpecified_LT";
                return false;
            }

            // When the database is unavailable, the user may continue offline, which records
            // DisableRepDbCheck; an available database clears that flag again.
            if (!this.IsRepDbAvailable)
            {
                var result = LtMessageBox.Show("TAS_PromptForOfflineScan_LT", MessageBoxButtons.YesNo);
                if (result == System.Windows.Forms.DialogResult.No)
                    return false;

                ThreatScanSettings.Current.DisableRepDbCheck = true;
            }
            else { ThreatScanSettings.Current.DisableRepDbCheck = false; }

            // Remind the user that rootkit scanning requires a reboot
            if (this.ScanForRootkits && !this.IsRelaunching && !this.HasRun)
            {
                // The reboot reminder appears only on a first pass outside a relaunch, and its
                // Yes/No answer becomes the result.
                string remind = LtString.Format("TAS_PromptForRootkitReboot_LT", "Alvovio Help");
                var result = LtMessageBox.Show(remind, MessageBoxButtons.YesNo);
                return result == System.Windows.Forms.DialogResult.Yes;
            }

            return true;
        }

        /// <summary>
        /// Validate the username / password and get the user sid 
        /// </summary>
        private bool AuthenticateUser(string username, SdSecureString password, out SmrUserToken token)
        {
            // Passes the current process user's SID and this page's list so the static check can
            // reject the user running the program and duplicates.
            return AuthenticateUser(username, password, _LoggedOnSid, UsersList, out token);
        }

        /// <summary>The check of AuthenticateUser for a user list of its own (the profiles page's too).</summary>
        internal static bool AuthenticateUser(string username, SdSecureString password, string loggedOnSid, ObservableCollection<SmrUserToken> usersList, out SmrUserToken token)
        {
            // Shared check: it rejects malformed names, logs the user on to obtain a token, and
            // accepts the user only when a SID can be read that differs from the logged-on user's
            // and from every listed one. Each rejection shows its own message and returns false
            // with token null.
            token = null;

            // Valid username checks 
            if (string.IsNullOrEmpty(username) || username.StartsWith("@") || username.StartsWith("\\") || username.EndsWith("@") || username.EndsWith("\\"))
            {
                LtMessageBox.Show(LtString.Format("InvalidUserNameFmt_LT", username ?? ""), (string)null, MessageBoxButtons.OK);
                return false;
            }

            IntPtr token_handle;
            try
            {
                // Names such as "\bob" or "bob@" were rejected above, while "DOMAIN\bob" passes
                // that check.
                token_handle = Permissions.LogonUser(username, password);

                string sid = "";
                // The SID is read through a WindowsIdentity built on the logon token.
                using (WindowsIdentity winident = new WindowsIdentity(token_handle))
                {
                    sid = winident.User.Value;
                }
                
                // Each rejection closes the logon handle before returning, since no token object
                // will own it.
                if (string.IsNullOrEmpty(sid))
                {
                    Process.CloseHandle(token_handle);
                    LtMessageBox.Show(LtString.Format("UnableToAuthenticateUser_LT", "CannotGetUserSID_LT"), (string)null, MessageBoxButtons.OK);
                    return false;
                }

                if (sid == loggedOnSid)
                {
                    Process.CloseHandle(token_handle);
                    LtMessageBox.Show("ScanUserProfiles_IsCurrentUser_LT", (string)null, MessageBoxButtons.OK);
                    return false;
                }

                // Duplicates are detected by SID, so the same account added under a different
                // spelling of its name is still caught.
                if (usersList.Exists(t => sid == t.SID))
                {
                    Process.CloseHandle(token_handle);
                    LtMessageBox.Show("ScanUserProfiles_DuplicateUser_LT", (string)null, MessageBoxButtons.OK);
                    return false;
                }

                // On success the handle is not closed here; it is passed into the new
                // SmrUserToken.
                token = new SmrUserToken(username, sid, token_handle);
                return true;
            }
            catch (System.Exception e)
            {
                // A particular Win32 error combined with an empty password gets a dedicated
                // explanation; every other failure shows the exception message.
                if (e is System.ComponentModel.Win32Exception && (e as System.ComponentModel.Win32Exception).NativeErrorCode == 1327
                    && password.IsEmpty)
                {
                    var message = LtString.Format("ScanUserProfiles_EmptyPassword_LT", "Alvovio Help");
                    LtMessageBox.Show(message, (string)null, MessageBoxButtons.OK);
                    return false;
                }

                LtMessageBox.Show(LtString.Format("UnableToAuthenticateUser_LT", e.Message), (string)null, MessageBoxButtons.OK);
                return false;
            }
        }

        #region Internal methods
        /// <summary>
        /// Preset "remove threats": clears the advanced options and turns system files and rootkits
        /// off, except where earlier passes locked them. If nothing actually changed, the user is
        /// told the options already match.
        /// </summary>
        internal void OnSelectRemoveThreats(object o)
        {
            bool changed = ClearAdvancedOptions();

            if (!this.HasScannedSystemFiles)
            {
                changed |= this.ScanSystemFiles;
                this.ScanSystemFiles = false;
            }
            if (!this.HasRun)
            {
                changed |= this.ScanForRootkits;
                this.ScanForRootkits = false;
            }

            if (!changed)
                LtMessageBox.Show("TAS_AlreadyMatchOption_LT", (string)null, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Preset "remove rootkit": like the threats preset but turns rootkit scanning on. For
        /// example, on a first pass with rootkits off, changed becomes true even if everything else
        /// was already off.
        /// </summary>
        internal void OnSelectRemoveRootkit(object o)
        {
            bool changed = ClearAdvancedOptions();

            if (!this.HasScannedSystemFiles)
            {
                changed |= this.ScanSystemFiles;
                this.ScanSystemFiles = false;
            }
            if (!this.HasRun)
            {
                changed |= !this.ScanForRootkits;
                this.ScanForRootkits = true;
            }

            if (!changed)
                LtMessageBox.Show("TAS_AlreadyMatchOption_LT", (string)null, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Preset "submit files": turns system files on and rootkits off, after clearing the
        /// advanced options.
        /// </summary>
        internal void OnSelectSubmitFiles(object o)
        {
            bool changed = ClearAdvancedOptions();

            if (!this.HasScannedSystemFiles)
            {
                changed |= !this.ScanSystemFiles;
                this.ScanSystemFiles = true;
            }
            if (!this.HasRun)
            {
                changed |= this.ScanForRootkits;
                this.ScanForRootkits = false;
            }

            if (!changed)
                LtMessageBox.Show("TAS_AlreadyMatchOption_LT", (string)null, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Turns off additional files, and on a first pass also profiles, returning true if either
        /// was on before so the presets can tell whether they changed anything.
        /// </summary>
        private bool ClearAdvancedOptions()
        {
            bool changed = this.ScanAdditionalFiles;
            this.ScanAdditionalFiles = false;
            if (!this.HasRun)
            {
                changed |= this.ScanProfiles;
                this.ScanProfiles = false;
            }
            return changed;
        }
        #endregion

        /// <summary>
        /// Captured when the object is created, before either constructor body runs; it holds the
        /// SID of the account the process runs under and is used to keep that account out of the
        /// extra profiles.
        /// </summary>
        private string _LoggedOnSid = WindowsIdentity.GetCurrent().User.Value;
    }
}
