/*
 * Shows license information for installed products. ReloadLicenses reads stored licenses from the
 * database and splits the plugins that are installed and displayed into master lists of licensable
 * and client products. FilterList copies the entries that match the current display mode into the
 * bound collections and recalculates the header. Clicks open the license details or licensing
 * links, each logged to LicensingPing. RefreshLicenses collects licenses again in the background,
 * showing a spinner until ReloadLicenses has run once more.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.ComponentModel;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Reporting;
using KbClickType = Alvovio.Diag.Reporting.KbClickType;

namespace Alvovio.Diag.Ui.Net3 {
   [Localize]
   class Ui2ProductLicenseStatusGridVM : UserControlViewModel<Ui2ProductLicenseStatusGrid> {

      [Localize]
      public ObservableCollection<HomePageLicense> LicensedProducts { get { return _LicensedProducts; } }
      [Localize]
      public ObservableCollection<HomePageLicense> ClientProducts { get { return _ClientProducts; } }

      /// <summary>
      /// Master lists rebuilt by ReloadLicenses; the public observable collections are filtered
      /// copies made by FilterList.
      /// </summary>
      private List<HomePageLicense> AllLicensedProducts = new List<HomePageLicense>();
      private List<HomePageLicense> AllClientProducts = new List<HomePageLicense>();

      private ObservableCollection<HomePageLicense> _LicensedProducts
          = new ObservableCollection<HomePageLicense>();
      private ObservableCollection<HomePageLicense> _ClientProducts
          = new ObservableCollection<HomePageLicense>();

      public LtString NameStr { get; set; }
      public LtString VersionStr { get; set; }
      public LtString SoftwareLicensesStr { get; set; }
      public LtString MaintenanceContractsStr { get; set; }
      public LtString TitleStr { get; set; }
      public LtString NoneStr { get; set; }
      public LtString RefreshStr { get; set; }

      bool _IsSpinnerVisible;

      private void InitStrings() {
         NameStr = "Name_LT";
         VersionStr = "Version_LT";
         SoftwareLicensesStr = "SoftwareLicenses_LT";
         MaintenanceContractsStr = "MaintenanceContracts_LT";
         NoneStr = LtString.Format("({1})", "None_LT");
         RefreshStr = "RefreshLicenseInformation_LT";
      }

      /// <summary>
      /// With no licensed products (only client products, or nothing at all), the header names
      /// detected products by display mode. Otherwise it is the licensing overview. For example, 0
      /// licensed and 2 client products in Consumer mode give DetectedConsumerProducts_LT.
      /// </summary>
      private string GetHeaderLTID(){
          if (IsOnlyClientProductsVisible || IsNoneVisible){
              switch (UiProperties.Current.UiProductDisplayMode)
              {
                  case ProductBrand.Consumer:
                      return "DetectedConsumerProducts_LT";
                  case ProductBrand.Endpoint:
                      return "DetectedEnterpriseProducts_LT";
                  default:
                      return "DetectedProducts_LT";
              }
          }
          return "DetectedProductsLicensingOverview_LT";
      }


      /// <summary>
      /// These flags are worked out from the current collection counts. For example, 1 licensed and
      /// 0 client products make IsLicensedProductsVisible true and both IsNoneVisible and
      /// IsOnlyClientProductsVisible false.
      /// </summary>
      [DependsOn("LicensedProducts")]
      public bool IsLicensedProductsVisible { get { return _LicensedProducts.Count > 0; } }
      [DependsOn("ClientProducts")]
      public bool IsClientProductsVisible { get { return _ClientProducts.Count > 0; } }
      [DependsOn("LicensedProducts", "ClientProducts")]
      public bool IsNoneVisible { get { return !IsLicensedProductsVisible && !IsClientProductsVisible; } }

      [DependsOn("LicensedProducts", "ClientProducts")]
      public bool IsOnlyClientProductsVisible { get { return IsClientProductsVisible && !IsLicensedProductsVisible; } }

      [DependsOn("LicensedProducts")]
      public int CountLicensedProducts {
         get {
             if (_LicensedProducts == null) {
                return 0;
             }
             return _LicensedProducts.Count;
         }
      }

      /// <summary>
      /// Strings are set first, then licenses are loaded and filtered. After that, every
      /// UiProperties change runs FilterList again.
      /// </summary>
      public Ui2ProductLicenseStatusGridVM() {
         InitStrings();
         ReloadLicenses();
         (UiProperties.Current as NotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(FilterList);
      }

      /// <summary>
      /// Both master lists are emptied first, so calling this again replaces their contents and
      /// does not add to them.
      /// </summary>
      private void ReloadLicenses() {
         AllLicensedProducts.Clear();
         AllClientProducts.Clear();
         using (Db db = App.Current.Sdb.OpenDb()) {
            // The licenses for every product are fetched once with "*" and shared by each
            // HomePageLicense.CreateFrom call.
            List<License> licensesForAllProducts = License.LookupIndividualLicensesByProduct(db, "*");
            foreach (IProductPlugin p in App.Current.ProductPlugins.Values) {
               // A product whose brand is hidden at load time is never put in the master lists.
               // FilterList can then only narrow what was loaded, and cannot bring such a product
               // back until ReloadLicenses runs again.
               if (p.IsInstalled && UiProperties.Current.IsUiProductDisplayed(p.Brand)) {
                  // Only plugins that implement ILicensedProduct and report IsLicensable count as
                  // licensed, and only these are registered with LicensingPing. Everything else
                  // goes to the client list.
                  if ((p is ILicensedProduct) && (p as ILicensedProduct).IsLicensable)
                  {
                      AllLicensedProducts.Add(HomePageLicense.CreateFrom(p, licensesForAllProducts, db));
                      Singleton<LicensingPing>.Current.AddProduct(p as ILicensedProduct, licensesForAllProducts);
                  }
                  else
                  {
                      AllClientProducts.Add(HomePageLicense.CreateFrom(p, licensesForAllProducts, db));
                  }
               }
            }
            OnPropertyChanged("CountLicensedProducts");
         }
         // Called with null arguments; the handler does not use them.
         FilterList(null, null);
      }

      /// <summary>
      /// Rebuilds both bound collections from the master lists and keeps only entries whose brand
      /// is displayed now. It then raises change events, resets the title and updates the localized
      /// text.
      /// </summary>
      private void FilterList(object sender, PropertyChangedEventArgs e) {
         LicensedProducts.Clear();
         ClientProducts.Clear();
         AllLicensedProducts.FindAll(product => UiProperties.Current.IsUiProductDisplayed(product.ProductBrand)).ForEach(product => LicensedProducts.Add(product));
         AllClientProducts.FindAll(product => UiProperties.Current.IsUiProductDisplayed(product.ProductBrand)).ForEach(product => ClientProducts.Add(product));
         OnPropertyChanged("LicensedProducts");
         OnPropertyChanged("ClientProducts");
         // Must come after the collections are refilled, because GetHeaderLTID reads their counts.
         TitleStr = GetHeaderLTID();
         UpdateIsoText();
      }

      public void ShowLicenseDetails(string product) {
         // The view is logged before the dialog opens.
         Singleton<LicensingPing>.Current.LogAction(product, LicensingPing.ActionType.Viewed);
         LicenseDetailsDlgVM vm = new LicenseDetailsDlgVM(product);
         vm.ShowDialog();
      }

      internal void BrowseActivating(string product, HomePageEmptyLicense lic) {
         // A null license uses "activate"; otherwise its LinkUrl is used. The link identifier
         // becomes "licensing." plus that value. A buy click is logged only when the value starts
         // with "buynow".
         string urlParam = (lic == null) ? ("activate") : lic.LinkUrl;
         new CedUrlClicked(CED.UrlForCed("kbclick", "licensing." + urlParam),
            KbClickType.Licensing).Display();
         if (urlParam.StartsWith("buynow")) {
            Singleton<LicensingPing>.Current.LogAction(product, LicensingPing.ActionType.ClickedBuy);
         }
      }

      internal void BrowseBuy(string product) {
         Singleton<LicensingPing>.Current.LogAction(product, LicensingPing.ActionType.ClickedBuy);
         // The product name is lowercased with the invariant culture inside
         // "licensing.buynow.<product>".
         new CedUrlClicked(CED.UrlForCed("kbclick", "licensing.buynow." + product.ToLowerInvariant()),
            KbClickType.Licensing).Display();
      }

      public bool IsSpinnerVisible{
         get { return _IsSpinnerVisible; }
         set {
            _IsSpinnerVisible = value;
            OnPropertyChanged("IsSpinnerVisible");
         }
      }

      internal void RefreshLicenses() {
         // The spinner flag doubles as a guard, so a click during a refresh starts no second
         // refresh.
         if (!IsSpinnerVisible) {
            IsSpinnerVisible = true;
            // DoRefreshLicenses is passed as the work. The second delegate reloads the display
            // from the database and clears the spinner.
            SdBackgroundWorker.Do(DoRefreshLicenses,
               new SdBackgroundWorker.Action(() =>
               {
                  ReloadLicenses();
                  IsSpinnerVisible = false;
               }));
         }
      }

      /// <summary>
      /// Stored licenses for all products are cleared, and every plugin implementing
      /// ILicensedProduct collects licenses again, installed or not, all in one transaction. Any
      /// exception rolls the transaction back and is swallowed. The reload that follows then reads
      /// whatever the database holds after the rollback.
      /// </summary>
      private void DoRefreshLicenses() {
         using (Db db = App.Current.Sdb.OpenDb()) {
            Framework.Sql.TransactionBegin(db);
            try {
               License.ClearAllForProduct(db, "*");
               foreach (IProductPlugin p in App.Current.ProductPlugins.Values) {
                  ILicensedProduct l = p as ILicensedProduct;
                  if (l != null) {
                     l.CollectLicenses(db);
                  }
               }
               Framework.Sql.TransactionEnd(db);
            }
            catch {
               Framework.Sql.TransactionRollBack(db);
            }
         }
      }
   }
}
