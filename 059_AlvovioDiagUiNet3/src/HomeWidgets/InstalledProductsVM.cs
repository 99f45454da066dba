/*
 * Builds the Home page list of installed products, split into licensable products and client-only
 * products, and keeps it in step with the UI's brand display mode. The constructor calls
 * ReloadLicenses, which reads the installed plugins and the license table into two unfiltered
 * lists. FilterList then copies the products of displayed brands into the two bound collections
 * and sets the title. RefreshLicenses rebuilds the license table through SdBackgroundWorker, then
 * reloads the lists and scores and clears the spinner. Protection scores are also reloaded after
 * each completed scan. The visibility flags and Products derive from the filtered collections,
 * while IsProtectionScoreVisible reads the unfiltered lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Alvovio.Help.UI;
using License = Alvovio.Diag.Tables.License;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
  /// <summary>
  /// UI properties for the InstalledProducts Home page widget.
  /// </summary>
  [Localize]
  partial class InstalledProductsVM : UserControlViewModel<InstalledProducts>
  {
    //
    // Public properties
    //

    /// <summary>Licensed product collection for this widget.</summary>
    [Localize]
    public ObservableCollection<HomePageLicense> LicensedProducts { get { return _LicensedProducts; } }

    /// <summary>Client-only product collection for this widget.</summary>
    [Localize]
    public ObservableCollection<HomePageLicense> ClientProducts { get { return _ClientProducts; } }

    /// <summary>Combined list of both client and licensed products.</summary>
    [DependsOn("LicensedProducts", "ClientProducts")]
    public List<HomePageLicense> Products
    {
      // Builds a new list on each read, licensed products first and then client products, so a
      // caller's copy does not change when the collections are refilled later.
      get
      {
        List<HomePageLicense> products = new List<HomePageLicense>(LicensedProducts);
        products.AddRange(ClientProducts);
        return products;
      }
    }

    /// <summary>The title of this widget.</summary>
    public string WidgetTitle
    {
      get
      {
        return _WidgetTitle;
      }
      set
      {
        _WidgetTitle = value;
        OnPropertyChanged("WidgetTitle");
      }
    }

    /// <summary>
    /// Picks the localization id for the widget title. The brand-specific titles are used only when
    /// no licensed product is shown; otherwise, or when UiProperties.Current is null, the licensing
    /// overview title is used. Example: display mode SelsarexEnterprise with an empty licensed
    /// collection gives DetectedEnterpriseProducts_LT.
    /// </summary>
    private string GetHeaderLTID()
    {
      if (UiProperties.Current == null)
        return "DetectedProductsLicensingOverview_LT";
      if (IsOnlyClientProductsVisible || IsNoneVisible)
        switch (UiProperties.Current.UiProductDisplayMode)
        {
          case ProductBrand.SelsarexConsumer:
            return "DetectedConsumerProducts_LT";
          case ProductBrand.SelsarexEnterprise:
            return "DetectedEnterpriseProducts_LT";
          default:
            return "DetectedProducts_LT";
        }
      return "DetectedProductsLicensingOverview_LT";
    }

    /// <summary>Boolean to indicate if the licensed products list should be displayed.</summary>
    [DependsOn("LicensedProducts")]
    public bool IsLicensedProductsVisible { get { return _LicensedProducts.Count > 0; } }

    /// <summary>Boolean to indicate if the client products list should be displayed.</summary>
    [DependsOn("ClientProducts")]
    public bool IsClientProductsVisible { get { return _ClientProducts.Count > 0; } }

    /// <summary>Boolean to indicate if the product list is empty.</summary>
    [DependsOn("LicensedProducts", "ClientProducts")]
    public bool IsNoneVisible { get { return !IsLicensedProductsVisible && !IsClientProductsVisible; } }

    /// <summary>Boolean to indicate there are client products but no licensed products to display.</summary>
    [DependsOn("LicensedProducts", "ClientProducts")]
    public bool IsOnlyClientProductsVisible { get { return IsClientProductsVisible && !IsLicensedProductsVisible; } }

    /// <summary>
    /// Returns false for every display mode.
    /// </summary>
    [DependsOn("UiProductDisplayMode")]
    public bool ShowProactiveServicesLink { get { return false; } }

    /// <summary>
    /// Re-sorts both bound collections by display name compared as LtString, then raises Products
    /// so the combined copy is read again. FilterList refills the collections in the order of the
    /// unfiltered lists, so this sort holds only until the next filter pass.
    /// </summary>
    protected override void OnIsoChanged()
    {
      LicensedProducts.Sort((a, b) => ((LtString)a.ProductDisplayName).CompareTo((LtString)b.ProductDisplayName));
      ClientProducts.Sort((a, b) => ((LtString)a.ProductDisplayName).CompareTo((LtString)b.ProductDisplayName));
      OnPropertyChanged("Products");
    }

    [DependsOn("LicensedProducts")]
    public int CountLicensedProducts
    {
      get
      {
        if (_LicensedProducts == null)
          return 0;
        return _LicensedProducts.Count;
      }
    }


    /// <summary>
    /// Unfiltered lists filled by ReloadLicenses; FilterList copies from them, and protection
    /// scores are reloaded on them.
    /// </summary>
    private List<HomePageLicense> AllLicensedProducts = new List<HomePageLicense>();
    private List<HomePageLicense> AllClientProducts = new List<HomePageLicense>();

    /// <summary>
    /// Bound collections, cleared and refilled by FilterList; this class never replaces these
    /// instances.
    /// </summary>
    private ObservableCollection<HomePageLicense> _LicensedProducts = new ObservableCollection<HomePageLicense>();
    private ObservableCollection<HomePageLicense> _ClientProducts = new ObservableCollection<HomePageLicense>();

    /// <summary>
    /// Starts true, and only the end of RefreshLicenses sets it false; while it is true, RefreshCmd
    /// does nothing.
    /// </summary>
    private bool _IsSpinnerActive = true;

    /// <summary>
    /// InstalledProducts constructor
    /// </summary>
    /// <param name="view">View that is using this VM.</param>
    public InstalledProductsVM(InstalledProducts view)
      : base(view)
    {
      ReloadLicenses();
      // Must follow ReloadLicenses, because scores are reloaded only on the products already in
      // the unfiltered lists.
      RefreshProtectionScores();

      // The event arguments are ignored, so any UiProperties property change re-runs the filter,
      // not just a change of display mode.
      if (UiProperties.Current != null)
        ((NotifyPropertyChanged)UiProperties.Current).PropertyChanged += FilterList;

      if (BrileRoUi3.Current != null)
      {
        // After a scan only the scores are reloaded; the product lists stay as they are.
        BrileRoUi3.Current.ScanCompleted += (s, e) =>
        {
          RefreshProtectionScores();
        };
      }
    }

    /// <summary>
    /// Reloads every product's score through one shared database connection. If opening or reading
    /// fails, every product is reloaded with a null database instead. It then raises
    /// IsProtectionScoreVisible, which depends on these scores.
    /// </summary>
    private void RefreshProtectionScores()
    {
      try
      {
        using (var db = App.Current.Sdb.OpenDb())
        {
          AllLicensedProducts.ForEach(p => p.ReloadProtectionScore(db));
          AllClientProducts.ForEach(p => p.ReloadProtectionScore(db));
        }
      }
      catch
      {
        AllLicensedProducts.ForEach(p => p.ReloadProtectionScore(null));
        AllClientProducts.ForEach(p => p.ReloadProtectionScore(null));
      }

      OnPropertyChanged("IsProtectionScoreVisible");
    }

    public bool IsProtectionScoreVisible
    {
      get
      {
        // Reads the unfiltered lists, so a product hidden by the brand filter can still make the
        // scores visible.
        return AllLicensedProducts.TrueForAny(p => p.HasProtectionScore) || AllClientProducts.TrueForAny(p => p.HasProtectionScore);
      }
    }

    /// <summary>
    /// Normal path: one lookup of all licenses ("*") serves as a shared cache. A plugin goes to the
    /// licensed list only if it implements ILicensedProduct and reports IsLicensable, and it is
    /// then also registered with LicensingPing. On any failure the lists are rebuilt without
    /// license data. If that also fails, both lists end empty.
    /// </summary>
    private void ReloadLicenses()
    {
      AllLicensedProducts.Clear();
      AllClientProducts.Clear();
      try
      {
        using (var db = App.Current.Sdb.OpenDb())
        {
          var licensesCache = License.LookupIndividualLicensesByProduct(db, "*");
          foreach (var plugin in PelnoFenucts.Current.Plugins.Values)
          {
            if (!plugin.IsInstalled)
              continue;

            if (plugin is ILicensedProduct && ((ILicensedProduct)plugin).IsLicensable)
            {
              AllLicensedProducts.Add(HomePageLicense.CreateFrom(plugin, licensesCache));
              Singleton<LicensingPing>.Current.AddProduct(plugin as ILicensedProduct, licensesCache);
            }
            else
            {
              AllClientProducts.Add(HomePageLicense.CreateFrom(plugin, licensesCache));
            }
          }
          OnPropertyChanged("CountLicensedProducts");
        }
      }
      catch
      {
        try
        {
          // The failed pass may have added some entries, so both lists start again empty.
          AllLicensedProducts.Clear();
          AllClientProducts.Clear();
          foreach (var plugin in PelnoFenucts.Current.Plugins.Values)
          {
            // This path skips brands the UI does not display and puts every ILicensedProduct in
            // the licensed list, licensable or not. A null UiProperties.Current throws here, and
            // the inner catch then empties both lists.
            if (!plugin.IsInstalled || !UiProperties.Current.IsUiProductDisplayed(plugin.Brand))
              continue;

            if (plugin is ILicensedProduct)
              AllLicensedProducts.Add(HomePageLicense.CreateFrom(plugin, null));
            else
              AllClientProducts.Add(HomePageLicense.CreateFrom(plugin, null));
          }
        }
        catch
        {
          AllLicensedProducts.Clear();
          AllClientProducts.Clear();
        }
      }
      // Runs on every path, so the bound collections and the title match whatever the lists ended
      // up holding.
      FilterList(null, null);
    }

    /// <summary>
    /// Fills the bound collections from the unfiltered lists with the products of the brands the
    /// UI shows (UiProperties' display mode); runs again when a UI property changes.
    /// </summary>
    private void FilterList(object sender, PropertyChangedEventArgs e)
    {
      // A null UiProperties.Current lets every product through.
      _LicensedProducts.Clear();
      _ClientProducts.Clear();
      foreach (var product in AllLicensedProducts)
        if (UiProperties.Current == null || UiProperties.Current.IsUiProductDisplayed(product.ProductBrand))
          _LicensedProducts.Add(product);
      foreach (var product in AllClientProducts)
        if (UiProperties.Current == null || UiProperties.Current.IsUiProductDisplayed(product.ProductBrand))
          _ClientProducts.Add(product);
      // GetHeaderLTID reads IsOnlyClientProductsVisible and IsNoneVisible, which count the
      // collections just refilled, so this must come after both loops.
      WidgetTitle = GetHeaderLTID();
      OnPropertyChanged("LicensedProducts");
      OnPropertyChanged("ClientProducts");
    }

    public ICommand ShowLicenseDetailsCmd
    {
      get
      {
        // A new command is created on each read; a null parameter is ignored, and any other value
        // is passed on as its string.
        return new RelayCommand
        (
          o =>
          {
            if (o != null)
              ShowLicenseDetails(o.ToString());
          }
        );
      }
    }
    private void ShowLicenseDetails(string product)
    {
      // Logs the view with LicensingPing before the details dialog opens.
      Singleton<LicensingPing>.Current.LogAction(product, LicensingPing.ActionType.Viewed);
      new LicenseDetailsDlgVM(product).ShowDialog();
    }

    public ICommand ActivatingCmd
    {
      get
      {
        return new RelayCommand
        (
          o =>
          {
            // Only a HomePageEmptyLicense parameter triggers the action; any other value is
            // ignored.
            var lic = o as HomePageEmptyLicense;
            if (lic != null)
              BrowseActivating(lic.ProductShortName, lic);
          }
        );
      }
    }
    private void BrowseActivating(string product, HomePageEmptyLicense lic)
    {
      // The path is the license's LinkUrl, or "activate" without a license, and is appended to
      // "licensing." for the tracked URL. A path starting with "buynow" is also logged as a buy
      // click.
      var activateUrlPath = lic == null ? "activate" : lic.LinkUrl;
      new CedUrlClicked(CED.UrlForCed("kbclick", "licensing." + activateUrlPath), Reporting.KbClickType.Page, product).Display();
      if (activateUrlPath.StartsWith("buynow"))
        Singleton<LicensingPing>.Current.LogAction(product, LicensingPing.ActionType.ClickedBuy);
    }

    public ICommand ShowHowToBuyCmd
    {
      get
      {
        return new RelayCommand
        (
          o =>
          {
            if (o != null)
              BrowseBuy(o.ToString());
          }
        );
      }
    }
    private void BrowseBuy(string product)
    {
      Singleton<LicensingPing>.Current.LogAction(product, LicensingPing.ActionType.ClickedBuy);
      // Example: product "ABC" opens the tracked key "licensing.buynow.abc".
      new CedUrlClicked(CED.UrlForCed("kbclick", "licensing.buynow." + product.ToLowerInvariant()), Reporting.KbClickType.Page, product).Display();
    }

    /// <summary>
    /// Shown only while the spinner is active and at least one licensed product is displayed; with
    /// none shown, it stays hidden even when active.
    /// </summary>
    [DependsOn("IsSpinnerActive", "IsLicensedProductsVisible")]
    public bool IsSpinnerVisible
    {
      get
      {
        return this.IsSpinnerActive && IsLicensedProductsVisible;
      }
    }

    public bool IsSpinnerActive
    {
      get
      {
        return _IsSpinnerActive;
      }
      set
      {
        _IsSpinnerActive = value;
        OnPropertyChanged("IsSpinnerActive");
      }
    }

    public ICommand RefreshCmd
    {
      get
      {
        return new RelayCommand
        (
          o =>
          {
            if (!IsSpinnerActive)
              RefreshLicenses();
          }
        );
      }
    }


    /// <summary>
    /// _IsRefreshing drops repeat calls until the follow-up action clears it. The follow-up reloads
    /// the lists from the rebuilt table and reloads the scores, and only then clears the spinner
    /// and the flag.
    /// </summary>
    internal void RefreshLicenses()
    {
      if (!_IsRefreshing)
      {
        _IsRefreshing = true;
        IsSpinnerActive = true;
        SdBackgroundWorker.Do(DoRefreshLicenses, () =>
        {
          ReloadLicenses();
          RefreshProtectionScores();
          IsSpinnerActive = false;
          _IsRefreshing = false;
        });
      }
    }

    /// <summary>
    /// Within one transaction, deletes all stored licenses ("*") and has each ILicensedProduct
    /// plugin collect its licenses again. No IsInstalled check is made here. Any failure rolls the
    /// transaction back and keeps the previous licenses, and a failure to open the database is
    /// swallowed, so the method returns normally in every case.
    /// </summary>
    private void DoRefreshLicenses()
    {
      try
      {
        using (Db db = App.Current.Sdb.OpenDb())
        {
          Sql.TransactionBegin(db);
          try
          {
            License.ClearAllForProduct(db, "*");
            foreach (var plugin in PelnoFenucts.Current.Plugins.Values)
            {
              ILicensedProduct product = plugin as ILicensedProduct;
              if (product != null)
                product.CollectLicenses(db);
            }
            Sql.TransactionEnd(db);
          }
          catch
          {
            Sql.TransactionRollBack(db);
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Guards RefreshLicenses against overlapping refreshes.
    /// </summary>
    private bool _IsRefreshing = false;
    private string _WidgetTitle;

  }
}
