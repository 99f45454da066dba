/*
 * Builds the home page by filling an observable list of support resources, giving itself to a
 * HomePageUi view as its data context, and waiting for the first startup data collection to finish
 * before it loads products and refreshes that view. Each resource added here either opens a set of
 * links or runs one of the private actions on this page. The case and file actions first take the
 * user through message boxes, then navigate to the report page or queue a scan overlay. If the
 * user database is missing once startup completes, the app reports an error and shuts down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Ui.Net3
{
    public class HomePage : NavBarPage
    {
        public const string Name = "Home_LT";

        public HomePage()
        {
            // The backing list must exist before AddSupportResources runs, because that method
            // adds through the SupportResources getter, which returns this field.
            _SupportResources = new ObservableCollection<SupportResource>();
            AddSupportResources();
            // base.Name is needed here because the constant of the same name hides the inherited
            // member inside this class.
            base.Name = HomePage.Name;
            // The view binds to this page, so its XAML reaches SupportResources through the data
            // context. _Ui keeps the view so OnStartupComplete can refresh it.
            var ui = new HomePageUi() { DataContext = this };
            PageContent = _Ui = ui;

            // Loading products and refreshing the view wait until the first data collection
            // reports that it is done.
            BrileRoUi3.Current.Startup.InitialDataCollectionCompleted.Subscribe(OnStartupComplete);
        }

        private void OnStartupComplete(object sender, EventArgs args)
        {
            if( !Alvovio.Help.Globals.UserSdb.Current.IsPresent )
            {
                // The message argument is the temp directory cut just after its last backslash, so
                // C:\a\b\run becomes C:\a\b\.
                LtMessageBox.Show(SdRptTbl.StatusType.kError, "UnableToCreateDb_LT", Alvovio.Diag.Framework.App.Current.PrivateTempDir.Remove(Alvovio.Diag.Framework.App.Current.PrivateTempDir.LastIndexOf('\\') + 1), "Exit_LT");
                System.Windows.Application.Current.Shutdown();
                // Shutdown only requests the exit, so this return stops the product setup below
                // from running.
                return;
            }

            // The session exists now (collected, reopened after a relaunch or opened from a file).
            BrileRoUi3.Current.FillProductList();
            DalreLinStartup.ConfigureInitalProductList();
            // Refresh runs last so the installed-products and gauge widgets read the product list
            // that was just filled.
            _Ui.Refresh();
        }

        #region SupportResources
        /// <summary>
        /// List of resources like CED, articles, forums, customer support, etc
        /// </summary>
        public ObservableCollection<SupportResource> SupportResources
        {
            get { return _SupportResources; }
        }

        /// <summary>
        /// Resources are added in display order. A brand left out defaults to ProductBrand.kAll in
        /// the resource constructors.
        /// </summary>
        private void AddSupportResources()
        {
            //--------------------
            // CED resources
            {
                object icon_name = new IconSearch();
                string name = "SearchKB_LT";
                string tooltip = "SearchKBTip_LT";
                SupportResources.Add(new SupportResourceCed(icon_name, name, tooltip, BrileRoLink.Key.SearchKb));
            }

            {
                object icon_name = new IconHeads();
                string name = "BrowseForums_LT";
                string tooltip = "BrowseForumsTip_LT";
                SupportResources.Add(new SupportResourceCed(icon_name, name, tooltip, BrileRoLink.Key.BrowseForums, ProductBrand.kSelsarex));
            }

            {
                object icon_name = new IconHeads();
                string name = "VisitProductSupportSite_LT";
                string tooltip = "VisitProductSupportSiteTip_LT";
                // SpecificProductsOnly keeps the all-products entries out of this resource's menu,
                // so only per-product landing pages are listed.
                SupportResources.Add(new SupportResourceCed(icon_name, name, tooltip, BrileRoLink.Key.ProductLandingPage, ProductBrand.kAlvovio)
                    {
                        SpecificProductsOnly = true
                    });
            }

            //--------------------
            // Actions
            {
                SdAction action = OpenOrUpdateCase;
                object icon_name = new IconHead();
                string name = "OpenOrUpdateCaseWithEvidence_LT";
                string tooltip = LtString.Format("OpenOrUpdateCaseWithEvidenceTip_LT", "Alvovio Diagnostic Tool");

                SupportResources.Add(new SupportResourceAction(action, icon_name, name, tooltip, BrileRoLink.Key.OpenUpdateCase, ProductBrand.kAlvovio));
            }
            {
                SdAction action = CollectCustomFiles;
                object icon_name = new IconFolders();
                string name = "CollectAndUploadFiles_LT";
                string tooltip = "CollectAndUploadFilesTip_LT";
                SupportResources.Add(new SupportResourceAction(action, icon_name, name, tooltip, BrileRoLink.Key.CollectCustomFiles));
            }
            {
                object icon_name = new IconEmail();
                string name = "ContactSelsarexSupport_LT";
                string tooltip = "ContactSelsarexSupportTip_LT";
                SupportResources.Add(new SupportResourceCed(icon_name, name, tooltip, BrileRoLink.Key.ContactSelsarexSupport, ProductBrand.kSelsarex));
            }

            {
                object icon_name = new IconTraining();
                string name = "EducationServices_LT";
                string tooltip = "EducationServicesKBTip_LT";
                // IsTrainingLink makes a click open the training link directly, skipping the menu
                // and the database lookup.
                SupportResources.Add(new SupportResourceCed(icon_name, name, tooltip, BrileRoLink.Key.TrainingKbClicked)
                    {
                        IsTrainingLink = true
                    });
            }
        }
        #endregion SupportResources

        /// <summary>
        /// If a non-self-help scan has already run, the data can go straight to the report page in
        /// update-case mode; otherwise the user is asked to collect data first.
        /// </summary>
        private void OpenOrUpdateCase()
        {

            if (SaveReportViewModel.NonSelfHelpScansHaveRun())
            {
                var app = AppUi3.Current;
                app.Navigate("SaveReport_LT", "UpdateCase");
                return;
            }

            PromptForCollectingData();                
        }

        /// <summary>
        /// Open Collect Data window, prompt the user that they will need to pick files before sending 'somewhere'
        /// </summary>
        private void CollectCustomFiles()
        {
            // Nothing is pinged or queued unless the user chose the collect-files button in the
            // warning.
            if (ShowMalwareWarning())
            {
                var ping = new UiAction() { Activity = UiActivityType.kDataCollectForCaseCustom, Mode = UiModeType.kAuto };
                JsonPing.Send(ping);

                AppUi3.Current.QueueOverlay(new ScanOverlayVM(ScanOverlayVM.Mode.CustomFilesOnly));
            }
        }

        /// <summary>
        /// Collectin Files and sending the Files to Alvovio requires a Warning popup to tell user they can't include viruses in this transaction
        /// </summary>
        /// <returns>True if the user hits continue</returns>
        private bool ShowMalwareWarning()
        {
            // The result is the key of the pressed button. Collect files returns true, the
            // virus-submission button opens its KB page and returns false, and cancel returns
            // false.
            string result = LtMessageBox.Show(Alvovio.Diag.Tables.SdRptTbl.StatusType.kWarning,
                "DoNotSendVirus_LT",
                "DoNotSendVirusMoreInfo_LT",
                "CollectFilesButton_LT", "VirusSubmitButton_LT", "Cancel_LT");
            if (result == "VirusSubmitButton_LT")
            {
                UrlClick link = new CedUrlClicked(Alvovio.Diag.Framework.CED.UrlForCed("kbclick", "submitvirus.info"), KbClickType.Resource, String.Empty);
                link.Display();
            }
            return (result == "CollectFilesButton_LT");
        }

        /// <summary>
        /// Non self help data collection/cases require a prompt telling the user what they need to do
        /// </summary>
        private void PromptForCollectingData()
        {
            string msg= Alvovio.Diag.Framework.LtString.Format("MustCollectDataForSupportCase_LT", UiNames.ThisApp);
            var result = LtMessageBox.Show(msg, UiNames.ThisApp, "CollectData_LT", "Cancel_LT");
            // Only the collect-data button queues a data-collection overlay; any other result does
            // nothing.
            switch (result)
            {
                case "CollectData_LT":
                    AppUi3.Current.QueueOverlay(new ScanOverlayVM(ScanOverlayVM.Mode.DataCollection));
                    break;
            }
        }

        private HomePageUi _Ui;
        private ObservableCollection<SupportResource> _SupportResources;
    }
}
