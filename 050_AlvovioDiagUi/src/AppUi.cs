using System;
using System.Collections.Generic;
using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// The running diagnostic UI as the shared UI code sees it. The WPF application (AppUi3 in
    /// SharedUi3) derives from it, sets Current and does the work.
    /// </summary>
    public abstract class AppUi
    {
        public enum RebootType
        {
            Off,
            AskUser,
            Reboot,
            Scan,
            Debug,
            DebugMode,
            DiagAfter,
            Service,
            DataCollection,
            BetweenHealthChecks,
            CleanupCompleted,
            RebootCommandAfterFix,
            ReportBasedTakeaction,
            WizProdReboot,
            SPE,
            SpeRootKit,
            AfterRootKit,
            AfterSafeModeFail,
            RebootForSmr,
            ThreatAnalysis,
            ThreatScan,
            ThreatsDetected,
            // The reboot a page asks for under the name the page that resumes knows it by: the
            // threat scan's rootkit reboot is the one the configuration page resumes (Scan), the
            // threat removal's reboot the one after which the relaunch scans again (ThreatsDetected).
            PublishReportOnStartup = Scan,
            SmrThreatListRemoval = ThreatsDetected,
        }

        /// <summary>The buttons of the menu, named as the menu looks them up.</summary>
        public enum Button
        {
            Home, MenuHome, Back, Next, GOTO, Save, Exit, BOTH,
            Products, Information, Collection, Results, Report, ToReport, BestPractices,
            ThreatScan, ThreatAnalysisReport, LoadPointEx, ERsScripts, OptOutTrendDetails,
            AlvovioPreviousScans, PowerEraser,
        }

        public enum TopMenuButtons
        {
            Reports,
        }

        public enum UiType
        {
            DEBUG_WIZARD,
            dialog,
            Wizard,
            DEBUG,
        }

        public delegate void ProductSelectionChangedEventHandler();

        /// <summary>Raised when the user changes which products are selected.</summary>
        public event ProductSelectionChangedEventHandler ProductSelectionChanged;

        public delegate void DisplayUiExtEventHandler(UiProperties.UiDotNetType dotNet, UiProductScans uiProductScan);

        /// <summary>Raised when the UI asks the products to show their scan extensions.</summary>
        public event DisplayUiExtEventHandler DisplayUiExt;

        public static AppUi Current { get; protected set; }

        /// <summary>The kind of UI a product asked to be shown in.</summary>
        public UiType Displayed { get; set; }

        /// <summary>The scan page extensions the products made (ScanUiExt.CreateUi adds itself).</summary>
        public List<ScanUiExt> ScanUiExtList { get; } = new List<ScanUiExt>();

        public RebootType RebootState { get; protected set; }

        public List<Product> ProductList { get; protected set; } = new List<Product>();

        /// <summary>The products' proactive-service menu blocks (the UI's ProactiveServiceMenu shows them).</summary>
        public List<ICustomMenuItems> ProactiveServiceMenuItems { get; } = new List<ICustomMenuItems>();

        /// <summary>The short names of the products whose debug logging the user turned on (the scan options page sets it).</summary>
        public List<string> DebugEnabledProducts { get; set; } = new List<string>();

        /// <summary>The short names of the products the user selected (checked) in ProductList.</summary>
        public List<string> SelectedProductsShortName
        {
            get { return ProductList.FindAll(p => p.IsChecked).ConvertAll(p => p.ShortName); }
        }

        /// <summary>True when the open report was collected on this machine.</summary>
        public void OnDisplayUiExt(UiProperties.UiDotNetType dotNet, UiProductScans uiProductScan)
        {
            if (DisplayUiExt != null) DisplayUiExt(dotNet, uiProductScan);
        }

        /// <summary>Raised when a page asks the product list to show its products.</summary>
        public event EventHandler<FilterProductEventArgs> FilterProductList;

        public void OnFilterProductList(FilterProductEventArgs e)
        {
            if (FilterProductList != null) FilterProductList(this, e);
        }

        public void OnProductSelectionChanged()
        {
            if (ProductSelectionChanged != null) ProductSelectionChanged();
        }

        /// <summary>Shows the page of that name (then hands it the sub command); false when there is none.</summary>
        public abstract bool Navigate(string pageName);
        public abstract bool Navigate(string pageName, string subCommand);

        public abstract bool IsSameMachine();
        /// <summary>True when the open report was collected in this run of the program.</summary>
        public abstract bool IsSameSession();
        /// <summary>Asks for a reboot of the given kind; false when none was set.</summary>
        public abstract bool EnableReboot(RebootType rebootType, bool blocking);
        /// <summary>Closes the open report; false when the user refused.</summary>
        public abstract bool CloseReport();
        public abstract void OpenReport(string filename, BackgroundWorker bw);
        public abstract void OnReportOpened();
        public abstract void Shutdown();

        /// <summary>Adds the application's own menu buttons; an application with no menu adds none.</summary>
        public virtual void CreateMenuButtons()
        {
        }

        /// <summary>The link to a program that drives the UI; null when none is connected.</summary>
        public Alvovio.Diag.Framework.Win.APIListener APIListener { get; set; }

        /// <summary>
        /// A window of the tool is closing: the UI is marked closing, so background work (plug-in
        /// loading) stops; it stays marked even when the close is then cancelled, as the main window's own prompt does.
        /// </summary>
        public void OnClosing(object sender, object eventArgs)
        {
            UiProperties.Current.IsClosing = true;
            if (Closing != null) Closing(sender, EventArgs.Empty);
        }

        /// <summary>The reboot the tool came back from has been dealt with.</summary>
        public void ClearReboot()
        {
            RebootState = RebootType.Off;
        }

        /// <summary>Detaches the session database file, so what was written stays in the file at exit.</summary>
        public void DetachDatabase()
        {
            if (Alvovio.Help.Globals.UserSdb.Current.Sdb != null) Alvovio.Help.Globals.UserSdb.Current.Sdb.Detach();
        }

        /// <summary>
        /// The products of the open session that are shown (type 0, displayed), translated into
        /// the UI's language and sorted, as an opened report file reads them.
        /// </summary>
        public List<Product> ReadProductList()
        {
            var list = new List<Product>();
            using (DbLang dbLang = App.Current.Sdb.OpenDbLang())
            {
                var where = new SqlWhere();
                where.And(SdProdTbl.TypeI, SqlWhere.Operator.Equal, 0);
                where.And(SdProdTbl.IsDisplayed, SqlWhere.Operator.Equal, true);
                foreach (SdProd row in SdProd.LookupList(dbLang, where))
                {
                    var product = new Product(row);
                    product.SetTranslation(dbLang, App.Current.Iso);
                    list.Add(product);
                }
            }
            list.Sort();
            return list;
        }

        /// <summary>ProductList read again from the open session (ReadProductList).</summary>
        public void FillProductList()
        {
            ProductList = ReadProductList();
        }

        /// <summary>The products' tools-menu blocks (the UI's Tools menu shows them).</summary>
        public List<ICustomMenuItems> ToolsMenuItems { get; } = new List<ICustomMenuItems>();

        /// <summary>Saves the session database as a report file (.sdbz), as App.Save does.</summary>
        public void Save(string sdbFile, string saveFile, Alvovio.Diag.Tables.CustomerInfo customerInfo, Alvovio.Help.DC.ProgressCallbackFn fn)
        {
            Alvovio.Diag.Framework.App.Current.Save(sdbFile, saveFile, customerInfo, fn);
        }

        /// <summary>A window of the tool is closing (OnClosing): pages that changed settings put them back.</summary>
        public event EventHandler Closing;

        /// <summary>The scan options extensions keep what the user set in them.</summary>
        public void SaveScanUiExtSettings()
        {
            foreach (var uiext in ScanUiExtList)
                uiext.UiSettingsSave();
        }

        /// <summary>The scan options extensions drop what the user set in them.</summary>
        public void CancelScanUiExtSettings()
        {
            foreach (var uiext in ScanUiExtList)
                uiext.UiSettingsCancel();
        }

        /// <summary>The session's displayed products that are installed, in the order the session lists them.</summary>
        public List<Product> InstalledProductList
        {
            get
            {
                var list = new List<Product>();
                using (Alvovio.Diag.Framework.Db db = Alvovio.Diag.Framework.App.Current.Sdb.OpenDb())
                {
                    foreach (Alvovio.Diag.Tables.SdProd prod in Alvovio.Diag.Tables.SdProd.LookupDisplayedProducts(db))
                    {
                        if (prod.Status == Alvovio.Diag.Database.ProductStatus.Installed)
                            list.Add(new Product(prod));
                    }
                }
                return list;
            }
        }
    }
}
