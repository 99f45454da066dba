/*
 * Drives the multi-page upload view: Init registers each page's view model by its PageId and gives
 * every page this object as DataContext, after which CurrentPage picks the page and ActionButtons
 * comes from that page's model. It holds one SfdcSession at a time, created by ResetSfdcSession
 * and released on cancel, logout or window close, with the pages told through OnSessionClosed
 * first. When the session times out it asks for credentials again on the UI thread. Scanned
 * products, their versions and families are read from the report database once and cached for the
 * life of this object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Pings;
using Alvovio.Help.Settings;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    [DesignerCategory("Code")]
    public class SfdcUploadVM : UserControlViewModel<SfdcUpload>
    {
        /// <summary>
        /// Filled by Init; for a page with no registered model, ActionButtons returns null.
        /// </summary>
        private Dictionary<Page, ISfdcSessionViewModel> _Pages = new Dictionary<Page,ISfdcSessionViewModel>();
        private UiType _Mode;
        private Page _CurrentPage;
        private List<LtString> _ProductFamilies = new List<LtString>();
        private SdAction CloseWindow;

        /// <summary>
        /// Set by Init: where the report is or will be saved, and whether it is already saved.
        /// </summary>
        internal string SavePath;
        internal bool AlreadySaved;

        internal CustomerInfo CustomerInfo;
        internal SfdcSession SfdcSession;

        private SetDictionary<string, string> _ScannedProductVersions;
        private Set<string> _ScannedSfdcProducts;
        private Set<string> _ScannedFamilies;
        private Set<string> _ScannedProducts;

        public UiType Mode
        {
            get { return _Mode; }
            set
            {
                _Mode = value;
                OnPropertyChanged("Mode");
            }
        }

        internal SessionType LoginType { get; set; }
        internal Set<CaseNumberInfo> MftCases { get; set; }

        [DependsOn("CurrentPage")]
        public bool IsLoggingIn { get { return ((CurrentPage == Page.Login) && View.LoginPage.ViewModel.IsLoggingIn); } }
        [DependsOn("CurrentPage")]
        public bool IsLoggedOut { get { return ((CurrentPage == Page.Login) && View.LoginPage.ViewModel.IsLoggedOut); } }
        /// <summary>
        /// The cancel button is hidden only on the ConfirmUpload page.
        /// </summary>
        internal bool IsCancelShown { get { return (CurrentPage != Page.ConfirmUpload); } }
        internal bool DeleteSdbzOnSuccess { get; set; }

        public Page CurrentPage
        {
            get { return _CurrentPage; }
            set
            {
                _CurrentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        [DependsOn("CurrentPage")]
        public IEnumerable<ButtonItem> ActionButtons
        {
            get
            {
                ISfdcSessionViewModel page;
                if (_Pages.TryGetValue(_CurrentPage, out page) && page != null)
                    return page.ActionButtons;
                return null;
            }
        }

        public List<LtString> ProductFamilies
        {
            get
            {
                // Built on first read: three fixed "any" choices, then each ISfdcProduct plugin's
                // family LTID once. The same pass fills SfdcFamilies, so GetFamilyForLTID can map
                // plugin families only after this getter has run.
                if (_ProductFamilies.Count <= 0)
                {
                    _ProductFamilies.Add(new LtString("AnyScannedProduct_LT"));
                    _ProductFamilies.Add(new LtString("AnyScannedProductFamily_LT"));
                    _ProductFamilies.Add(new LtString("AnyProduct_LT"));
                    var lts = new Set<string>();
                    foreach (var plugin in Globals.PelnoFenucts.Current.Plugins.Values)
                    {
                        var sfdc_product = plugin as ISfdcProduct;
                        if (sfdc_product == null) continue;
                        // When several plugins share one family LTID, the last one seen is kept;
                        // only its SfdcFamily is read later.
                        SfdcFamilies[sfdc_product.SfdcFamilyLTID] = sfdc_product;
                        lts.Add(sfdc_product.SfdcFamilyLTID);
                    }
                    foreach (var lt in lts)
                        _ProductFamilies.Add(new LtString(lt));
                }
                return _ProductFamilies;
            }
        }

        private Dictionary<string, ISfdcProduct> SfdcFamilies = new Dictionary<string, ISfdcProduct>();

        /// <summary>
        /// The two fixed scanned choices map to "Scanned" and "ScannedFamilies", a plugin family
        /// LTID maps to that plugin's SfdcFamily, and anything else, including "AnyProduct_LT",
        /// gives null.
        /// </summary>
        internal string GetFamilyForLTID(string ltid)
        {
            if (ltid == "AnyScannedProduct_LT")
                return "Scanned";
            if (ltid == "AnyScannedProductFamily_LT")
                return "ScannedFamilies";
            ISfdcProduct sfdc_product;
            if (SfdcFamilies.TryGetValue(ltid, out sfdc_product))
                return sfdc_product.SfdcFamily;
            return null;
        }

        #region Session type enum

        /// <summary>
        /// Flag values, so Both is 3 and checks go through the bit tests IsSFDC and IsMFT.
        /// </summary>
        [Flags]
        public enum SessionType
        {
            None = 0,
            SymAccount = 1,
            MFT = 2,
            Both = SymAccount | MFT
        }

        #endregion

        #region Pages enum

        public enum Page
        {
            Login,
            SSO,
            Choice,
            Cases,
            NoCases,
            CaseByNumber,
            Entitlements,
            NoEntitlements,
            CreateCase,
            ConfirmCase,
            Upload,
            ConfirmUpload,
            FtpFailedGuidance
        }

        #endregion

        #region Mode enum

        public enum UiType
        {
            Window,
            ScanOverlay
        }

        #endregion

        #region Browsing actions from pages used for external links

        internal void BrowseMyAlvovio()
        {
            var cedUrl = CED.UrlForCed("kbclick", "brilero.myalvovio");
            var click = new CedUrlClicked(cedUrl, KbClickType.WhereItGoes, "brilero");
            click.Display();
        }

        internal void BrowseContactSupport()
        {
            var cedUrl = CED.UrlForCed("kbclick", "brilero.contacttechsupport");
            var click = new CedUrlClicked(cedUrl, KbClickType.WhereItGoes, "brilero");
            click.Display();
        }

        #endregion

        internal SfdcUploadVM(SfdcUpload view)
            : base(view)
        {
            // Login state lives in the login page's model, so its changes are re-raised from here
            // as this model's IsLoggedOut and IsLoggingIn, even while CurrentPage stays the same.
            view.LoginPage.ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsLoggedOut":
                case "IsLoggingIn":
                    OnPropertyChanged("IsLoggedOut");
                    OnPropertyChanged("IsLoggingIn");
                    break;
            }
        }

        /// <summary>
        /// Must run before the pages are used: it fills _Pages, sets Parent on each page model and
        /// stores CloseWindow, which LogoutCloseWindow calls.
        /// </summary>
        public void Init(string filepath, CustomerInfo info, bool already_saved, SdAction close_window_action)
        {
            SavePath = filepath;
            AlreadySaved = already_saved;
            // With no CustomerInfo given it is read from the report database; any failure there
            // gives an empty CustomerInfo instead of an error.
            if (info == null)
            {
                try
                {
                    using (var db = App.Current.Sdb.OpenDb())
                        this.CustomerInfo = CustomerInfo.Lookup(db);
                }
                catch
                {
                    this.CustomerInfo = new CustomerInfo();
                }
            }
            else
            {
                this.CustomerInfo = info;
            }

            foreach (var child in View.Pages.Children)
            {
                var page = child as UserControl;
                if (page == null) continue;

                // The page's own model sits on its inner content; the page itself is then rebound
                // to this object so its bindings see the shared properties.
                var page_vm = (page.Content as FrameworkElement).DataContext as ISfdcSessionViewModel;
                if (page_vm != null)
                {
                    page_vm.Parent = this;
                    _Pages[page_vm.PageId] = page_vm;
                }
                page.DataContext = this;
            }

            CloseWindow = close_window_action;
        }

        /// <summary>
        /// Returns true only when the current page is ConfirmUpload and the FTP step did not fail;
        /// any other page, or an exception while reading that page, gives false.
        /// </summary>
        internal bool? OnWindowClosing(CancelEventArgs e)
        {
            // The warning is shown only while a session is authenticated; any answer other than
            // "Yes_LT" cancels the close, and a confirmed close from the Choice page also sends a
            // DidNotSave ping.
            if (SfdcSession != null && SfdcSession.IsAuthenticated)
            {
                if ("Yes_LT" != LtMessageBox.Show("SfdcCancelWarning_LT", null, "Yes_LT", "No_LT"))
                    e.Cancel = true;
                else if (CurrentPage == Page.Choice)
                    JsonPing.Send(new UiAction()
                    {
                        Activity = UiActivityType.DidNotSave,
                        Mode = UiModeType.Ui3,
                    });
            }

            try
            {
                // This runs even when e.Cancel was set above.
                if ((CurrentPage == Page.ConfirmUpload) && !View.ConfirmUploadPage.ViewModel.IsFtpFailed)
                    return true;

                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns to Login with a fresh state: the session is released, then every registered page
        /// model is reset.
        /// </summary>
        internal void CancelAndLogOut()
        {
            DisposeSfdcSession();
            CurrentPage = Page.Login;
            _Pages.Values.ForEach(page => page.Reset());
        }

        internal void LogoutCloseWindow()
        {
            DisposeSfdcSession();
            CloseWindow();
        }

        internal void OnWindowClosed()
        {
            // Unlike DisposeSfdcSession, the wait for page work and the release both run on a
            // background worker.
            DisposeSfdcSessionInBackground();
        }

        /// <summary>
        /// Any earlier session is disposed first, so this field holds at most one; the new one
        /// calls back OnSessionTimeout when it times out.
        /// </summary>
        internal SfdcSession ResetSfdcSession()
        {
            DoDisposeSfdcSession();
            var session = new SfdcSession()
            {
                OnSessionTimeout = OnSessionTimeout
            };
            SfdcSession = session;
            return session;
        }

        /// <summary>
        /// Runs on the UI thread and loops: a null credential result returns false, Success returns
        /// true, InvalidUserOrPass shows its message and asks again, and any other error leaves the
        /// loop, shows its message once and returns false.
        /// </summary>
        private bool OnSessionTimeout()
        {
            bool retval = false;
            UiProperties.Current.InvokeUiThread(() =>
                {
                    QuickProgressVM<SfdcSession.AuthError> login_worker;
                    while (true)
                    {
                        // The prompt is prefilled with the login page's user name and builds its
                        // result through LoadSecureCredentials.
                        SecureCredentials sfdccred = PasswordRequestViewModel<SecureCredentials>.ShowDialog("SFDCSessionTimeout_LT", UiNames.ThisApp, LoadSecureCredentials, View.LoginPage.ViewModel.Username);
                        if (sfdccred == null) return;

                        // login_worker is declared outside the loop so the message after the loop
                        // can read the last error.
                        login_worker = new QuickProgressVM<SfdcSession.AuthError>("SfdcProgressAuthenticating_LT", (bw) => SfdcSession.Authenticate(sfdccred.Username, sfdccred.Password));
                        login_worker.ShowDialog();
                        if (login_worker.Result == SfdcSession.AuthError.Success)
                        {
                            retval = true;
                            return;
                        }
                        if (login_worker.Result != SfdcSession.AuthError.InvalidUserOrPass) break;
                        LtMessageBox.Show(View.LoginPage.ViewModel.MessageForAuthError(login_worker.Result), null);
                    }
                    LtMessageBox.Show(View.LoginPage.ViewModel.MessageForAuthError(login_worker.Result), null);
                }, true);
            return retval;
        }

        /// <summary>
        /// Always accepts, wrapping the entered name and password into SecureCredentials.
        /// </summary>
        private bool LoadSecureCredentials(string username, SdSecureString password, out SecureCredentials sfdccred)
        {
            sfdccred = new SecureCredentials()
            {
                Username = username,
                Password = new SdSecureString(password.Detach(), true)
            };
            return true;
        }

        private void DisposeSfdcSessionInBackground()
        {
            // Each page's OnSessionClosed may return a worker that still uses the session; the
            // session is disposed only after every returned worker stops being busy, polled every
            // 250 ms, and a null worker is skipped.
            var bws = new List<BackgroundWorker>();
            foreach  (var child in View.Pages.Children)
            {
                var page = child as UserControl;
                if (page == null) continue;
                var page_vm = (page.Content as FrameworkElement).DataContext as ISfdcSessionViewModel;
                bws.Add(page_vm.OnSessionClosed());
            }
            SdBackgroundWorker.Do(() =>
            {
                foreach (var bw in bws)
                    while ((bw != null) && bw.IsBusy)
                        System.Threading.Thread.Sleep(250);
                DoDisposeSfdcSession();
            }, null);
        }

        /// <summary>
        /// Synchronous release: pages are told on the UI thread, the workers they return are not
        /// waited for, then the session is disposed at once.
        /// </summary>
        private void DisposeSfdcSession()
        {
            UiProperties.Current.InvokeUiThread(() =>
                {
                    foreach (var child in View.Pages.Children)
                    {
                        var page = child as UserControl;
                        if (page == null) continue;
                        var page_vm = (page.Content as FrameworkElement).DataContext as ISfdcSessionViewModel;
                        page_vm.OnSessionClosed();
                    }
                }, true);
            DoDisposeSfdcSession();
        }

        /// <summary>
        /// A second call finds null and does nothing, since the field is cleared after Dispose.
        /// </summary>
        private void DoDisposeSfdcSession()
        {
            if (SfdcSession != null)
            {
                SfdcSession.Dispose();
                SfdcSession = null;
            }
        }

        /// <summary>
        /// Cached after the first call, so later database changes are not seen here. Each scanned
        /// short name is looked up and converted; only pairs with a product result and a non-empty
        /// name and version are kept, and a product that throws is skipped.
        /// </summary>
        internal SetDictionary<string, string> GetScannedProductVersions()
        {
            if (_ScannedProductVersions == null)
            {
                var spvs = new SetDictionary<string, string>();
                using (var db = Framework.App.Current.Sdb.OpenDb())
                {
                    foreach (var psn in GetScannedProducts())
                    {
                        try
                        {
                            var sdprod = new Alvovio.Diag.Product(SdProd.Lookup(db, psn));
                            string name;
                            string version;
                            var conversion = SfdcProduct.TryToConvert(sdprod, out name, out version);
                            if ((conversion != SfdcProduct.Result.NoProduct) && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(version))
                                spvs.Add(name, version);
                        }
                        catch { }
                    }
                }
                _ScannedProductVersions = spvs;
            }
            return _ScannedProductVersions;
        }

        /// <summary>
        /// Built once from the keys of GetScannedProductVersions, so it holds converted product
        /// names, not scanned short names.
        /// </summary>
        internal Set<string> ScannedSfdcProducts
        {
            get
            {
                if (_ScannedSfdcProducts == null)
                {
                    _ScannedSfdcProducts = new Set<string>();
                    GetScannedProductVersions().Keys.ForEach(key => _ScannedSfdcProducts.Add(key));
                }
                return _ScannedSfdcProducts ?? new Set<string> { };
            }
        }

        /// <summary>
        /// Keeps the SfdcFamily of each scanned product whose short name matches a plugin that is
        /// an ISfdcProduct; all others are ignored.
        /// </summary>
        private void SetScannedFamilies()
        {
            _ScannedFamilies = new Set<string>();
            foreach (var psn in GetScannedProducts())
            {
                IProductPlugin plugin;
                if (Globals.PelnoFenucts.Current.Plugins.TryGetValue(psn, out plugin))
                {
                    var sfdc_product = plugin as ISfdcProduct;
                    if (sfdc_product == null) continue;
                    _ScannedFamilies.Add(sfdc_product.SfdcFamily);
                }
            }
        }

        internal  Set<string> ScannedFamilies
        {
            get
            {
                if (_ScannedFamilies == null)
                    SetScannedFamilies();
                return _ScannedFamilies ?? new Set<string> { };
            }
        }

        /// <summary>
        /// Takes the short names of products whose scan status is HasRun and whose category is not
        /// DependentCorrupt, from the scan table joined to the product table.
        /// </summary>
        internal IEnumerable<string> GetScannedProducts()
        {
            if (_ScannedProducts == null)
            {
                try
                {
                    using (var db = Framework.App.Current.Sdb.OpenDb())
                    {
                        _ScannedProducts = new Set<string>();
                        var last_phase = new Sql<SdProdScanTbl>(db);
                        last_phase.Join(SqlInst.JoinType.InnerJoin, SdProdTbl.RowId, SdProdScanTbl.ProdRowIdFK);
                        last_phase.AddField(SdProdTbl.ShortName);
                        last_phase.Where.And(SdProdScanTbl.StatusI, SqlWhere.Operator.Eq, (int)SdProdScanTbl.StatusType.HasRun);
                        last_phase.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.NotEq, (int)ProdScan.CategoryType.DependentCorrupt);
                        foreach (System.Data.DataRow row in last_phase.ExecuteRows().Rows)
                            _ScannedProducts.Add(row[0].ToString());
                    }
                    // "EPClient" comes from the threat scan settings, not from the database.
                    if (ThreatScanSettings.Current.ScanLPCompleted)
                        _ScannedProducts.Add("EPClient");
                }
                catch { }
            }
            // If an exception comes before the set is created, null is returned and the next call
            // queries again; after that point the partly filled set is kept.
            return _ScannedProducts;
        }

        internal bool IsConsumerMode
        {
            // True only in Consumer display mode; Both and Enterprise give false, and so does a
            // missing UiProperties.Current.
            get { return (UiProperties.Current != null) && (UiProperties.Current.UiProductDisplayMode == ProductBrand.Consumer); }
        }
    }
}
