/*
 * Page that uploads the saved report to a support case. It uses the SfdcUploadVM found in its
 * view's host DataContext, and it can run inside the scan dialog or inside the save overlay. Each
 * routing helper checks ScanDialog first and Overlay second. The constructor builds a report path
 * in the private temp directory, looks up customer info and starts the upload model with DoCancel
 * as its cancel callback. Change events from the upload model relabel the cancel button and
 * refresh the buttons. Cancel and exit share one confirmation routine, which differs only in
 * whether leaving may finish.
 */
using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    [Localize]
    public class AttachToCaseVM : ScanStepPageVM<AttachToCase>
    {
        /// <summary>
        /// Null when the host's DataContext is not an SfdcUploadVM; the constructor then skips all
        /// upload set-up.
        /// </summary>
        SfdcUploadVM SfdcViewModel;
        CustomerInfo _CustomerInfo;

        public AttachToCaseVM()
        {
            SfdcViewModel = View.Host.DataContext as SfdcUploadVM;

            if (SfdcViewModel != null)
            {
                string saveFilename;
                try
                {
                    // If the app cannot supply a name, a fixed default file name is used.
                    saveFilename = App.Current.GetSaveFilename();
                }
                catch
                {
                    saveFilename = "Report.sdbz";
                }

                string dir = BrileRoProperties.Current.PrivateTempDir.Path;

                // Runs before Init so that Init receives the looked-up customer info, or null if
                // the lookup failed.
                LoadCustomerInfo();

                string filePath = Path.Combine(dir, saveFilename);
                SfdcViewModel.Init(filePath, CustomerInfo, false, DoCancel);

                // This flag will be clear if the attachment failed. The SaveVM will then
                // detect that and ask the user what to do
                SfdcViewModel.DeleteSdbzOnSuccess = true;

                // From here on, upload-model state changes drive this page's label and buttons.
                SfdcViewModel.PropertyChanged += SfdcViewModel_PropertyChanged;
            }
        }
        public override bool IsCancelShown { get { return SfdcViewModel.IsCancelShown; } }

        public SaveOverlayVM Overlay { get; set; }      

        /// <summary>
        /// Only one target gets the label: the dialog when present, otherwise the overlay.
        /// </summary>
        private void SetCancelLabel(string text)
        {
            if (ScanDialog != null)
                ScanDialog.CancelButtonLabel = text;
            else if (Overlay != null)
                Overlay.CancelButtonLabel = text;
        }

        private void RefreshUi()
        {
            // Unlike SetCancelLabel, this refreshes both hosts when both are set.
            if (ScanDialog != null)
                ScanDialog.RefreshUi();
            
            if (Overlay != null)
                Overlay.RefreshUi();
        }

        /// <summary>
        /// In the dialog, closing always means moving to the next step whatever the flag says; in
        /// the overlay, canceling drops back to the save page while otherwise the whole overlay
        /// closes.
        /// </summary>
        private void CloseSelf(bool canceling)
        {
            if (ScanDialog != null)
            {
                ScanDialog.MoveNext();
            }
            else if (Overlay != null)
            {
                if (canceling)
                    Overlay.CloseSfdcUpload();
                else
                    Overlay.Close(this);
            }
        }

        protected override void OnLoaded()
        {
            // Matches the label the change handler uses for the logged-out state.
            SetCancelLabel("SaveToLocal_LT");
        }

        void SfdcViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ActionButtons":
                    // AddButtons maps to ActionButtons, so its change is forwarded and the host
                    // re-reads the buttons.
                    OnPropertyChanged("AddButtons");
                    RefreshUi();
                    break;

                case "IsLoggingIn":
                case "IsLoggedOut":                    
                    // Logged-out is checked first, so if both flags were true the label would read
                    // SaveToLocal_LT.
                    if (SfdcViewModel.IsLoggedOut)
                        SetCancelLabel("SaveToLocal_LT");
                    else if (SfdcViewModel.IsLoggingIn)
                        SetCancelLabel("Cancel_LT");
                    else
                        SetCancelLabel("LogOut_LT");
                    OnPropertyChanged("IsCancelShown");
                    RefreshUi();
                    break;
            }
        }

        public override bool ConfirmCancel()
        {
            return ConfirmCancel(false);
        }

        /// <summary>
        /// Returning true lets the cancel or exit go ahead; exiting is true only when called from
        /// ConfirmExit.
        /// </summary>
        private bool ConfirmCancel(bool exiting)
        {
            if (SfdcViewModel != null)
            {
                if (SfdcViewModel.IsLoggedOut)
                {
                    // this happens if the user canceled the login process. There is no
                    // need to prompt in this case since they already saw a choice
                    // between logging in and saving locally

                    if (Save != null)
                    {
                        // When exiting there is no need to reopen the save page.
                        if (exiting) return true;

                        // return to save page
                        Save.Show();

                        // Returns to the save page and resets the label; returning false stops the
                        // overlay's cancel command from also closing the overlay.
                        CloseSelf(true); // this needs nav pane aware route
                        SetCancelLabel("Cancel_LT");
                        return false;
                    }
                    else
                    {
                        // Without a save page, the app navigates to the save-report page instead
                        // and the cancel goes ahead.
                        AppUi3.Current.Navigate("SaveReport_LT");
                        return true;
                    }
                }
                else
                {
                    var closingArgs = new CancelEventArgs();

                    // The upload model may set Cancel here to keep the page open.
                    SfdcViewModel.OnWindowClosing(closingArgs);

                    if (!closingArgs.Cancel)
                    {
                        // if the user confirmed the cancel OR
                        // we can't have multiple forms because exiting, then exit

                        SfdcViewModel.CancelAndLogOut();

                        // On a plain cancel this returns false, so the page stays open after
                        // logging out; only an exit lets it close.
                        return exiting;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                // With no upload model, the app goes to the save-report page and the cancel goes
                // ahead.
                AppUi3.Current.Navigate("SaveReport_LT");
                return true;
            }
        }

        public override bool ConfirmExit()
        {
            return ConfirmCancel(true);
        }

        protected override void OnClosed()
        {
            if (SfdcViewModel != null)
                SfdcViewModel.OnWindowClosed();
        }

        #region IScanPage Members

        public override bool IsVisible { get { return true; } }

        /// <summary>
        /// Buttons come straight from the upload model; the change handler re-raises this property
        /// when they change.
        /// </summary>
        public override IEnumerable<ButtonItem> AddButtons { get { return SfdcViewModel.ActionButtons; } }

        public override bool IsBackAllowed { get { return false; } }

        public override bool IsNextAllowed { get { return false; } }

        public SaveVM Save { get; set; }

        #endregion

        public CustomerInfo CustomerInfo
        {
            get { return _CustomerInfo; }
        }

        private void LoadCustomerInfo()
        {
            try
            {
                // The database handle is disposed as soon as the lookup returns.
                using (var db = App.Current.Sdb.OpenDb())
                {
                    _CustomerInfo = CustomerInfo.Lookup(db);
                }

                // Raised only when the lookup succeeds; any exception is swallowed and leaves
                // _CustomerInfo unchanged.
                OnPropertyChanged("CustomerInfo");
            }
            catch
            {

            }
        }

        private void DoCancel()
        {
            var closingArgs = new CancelEventArgs();

            // Besides filling closingArgs, this returns a nullable flag; null or false both count
            // as "not completed and not a no-internet failure".
            var isCompletedTransmissionOrNoInternet = SfdcViewModel.OnWindowClosing(closingArgs);

            if (closingArgs.Cancel)
            {
                return;
            }
            else
            {
                // if the transfer completed or failed because there is no internet then just close and do not navigate to save menu or cancel the scan.
                CloseSelf(isCompletedTransmissionOrNoInternet == null || !isCompletedTransmissionOrNoInternet.GetValueOrDefault());

                // If the transfer failed because issue is not no internet then show the Save Menu.
                if (isCompletedTransmissionOrNoInternet == null || !isCompletedTransmissionOrNoInternet.GetValueOrDefault())
                {
                    // The same null-or-false case also sends the app to the save-report page.
                    AppUi3.Current.Navigate("SaveReport_LT");
                }
            }
        }
    }
}
