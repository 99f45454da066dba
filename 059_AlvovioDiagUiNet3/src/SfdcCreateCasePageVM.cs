namespace Alvovio.Diag.Ui.Net3
{
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Os;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using Alvovio.Diag.Tables;
    using System.Windows;
    using Alvovio.Diag.Framework.Sfdc;
    using Alvovio.Help.Pings;
    using Alvovio.Diag.Reporting;
    using SfdcPlatform = Alvovio.Diag.Framework.SfdcPlatform;

    [Alvovio.Diag.Framework.Language.Localize]
    public class SfdcCreateCasePageVM : SfdcSessionViewModel<SfdcCreateCasePage>
    {
        public override SfdcUploadVM.Page PageId { get { return SfdcUploadVM.Page.CreateCase; } }

        public enum ContactMethod
        {
            Phone = 0,
            Email = 1
        }

        private delegate int IntFn<T>(T t);

        private ContactMethod _ContactBy = ContactMethod.Email;
        private string PlatformNote;
        public string Comment { get; set; }

        /// <summary>
        /// Any failure while reading the system table yields "Unknown", so setting an entitlement
        /// is never stopped by a database error.
        /// </summary>
        private string GetOsName()
        {
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    SdSystem os = SdSystem.Lookup(db, App.Current.ExecutionDir);
                    return "Actual OS detected by SymDiag: " + os.Name + Environment.NewLine + "OS name as reported by system: " + os.ProductName;
                }
            }
            catch
            {
                return "Unknown";
            }
        }

        private SfdcEntitlementsPageVM.EntitlementInfo _Entitlement;
        public SfdcEntitlementsPageVM.EntitlementInfo Entitlement
        {
            get { return _Entitlement; }
            // Setting an entitlement refreshes the platform, rebuilds the product list (which may
            // start a version lookup) and fills in the description from customer info. An existing
            // description is never overwritten.
            set
            {
                _Entitlement = value;

                string platform;
                string version;
                SfdcPlatform.Result result = SfdcPlatform.TryToConvert(out platform, out version);
                Platform = platform;
                PlatformVersion = version;

                // When the platform cannot be mapped, the detected OS text is kept and placed
                // before the case description on upload.
                if (result != SfdcPlatform.Result.Success)
                {
                    PlatformNote = GetOsName();
                }

                FillProductList(_Entitlement.SfdcEntitlement);

                if (string.IsNullOrEmpty(Description))
                {
                    CustomerInfo customer = Parent.CustomerInfo;
                    if (customer != null)
                    {
                        Description = customer.Issue;
                        OnPropertyChanged("Description");
                    }
                }
            }
        }

        private ObservableCollection<ProductInfo> _ProductList = new ObservableCollection<ProductInfo>();
        private int _SelectedProduct = -1;
        private ObservableCollection<VersionInfo> _VersionList = new ObservableCollection<VersionInfo>();
        private int _SelectedVersion = -1;

        #region View model properties

        private int _Severity;
        public int Severity
        {
            get { return _Severity; }
            set
            {
                _Severity = value;
                OnPropertyChanged("Severity");
            }
        }

        [DependsOn("Severity")]
        public bool IsSev4
        {
            get { return _Severity == 4; }
            set { if (value) Severity = 4; }
        }

        [DependsOn("Severity")]
        public bool IsSev3
        {
            get { return _Severity == 3; }
            set { if (value) Severity = 3; }
        }

        [DependsOn("Severity")]
        public bool IsSev2
        {
            get { return _Severity == 2; }
            set { if (value) Severity = 2; }
        }

        [DependsOn("Severity")]
        public bool IsSev1
        {
            get { return _Severity == 1; }
            set { if (value) Severity = 1; }
        }

        /// <summary>
        /// The Create button is bound to this property. A product and a version must be chosen, and
        /// the subject and description must be non-empty.
        /// </summary>
        [DependsOn("Description", "Subject", "SelectedProduct", "SelectedVersion")]
        public bool IsCaseReady
        {
            get
            {
                return SelectedProduct >= 0
                    && SelectedVersion >= 0
                    && !string.IsNullOrEmpty(Description)
                    && !string.IsNullOrEmpty(Subject);
            }
        }

        private string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        private string _Subject;
        public string Subject
        {
            get { return _Subject; }
            set
            {
                _Subject = value;
                OnPropertyChanged("Subject");
            }
        }

        public string OsNameVersion { get { return (Platform ?? "") + " " + (PlatformVersion ?? ""); } }

        private string _ProductError;
        public string ProductError
        {
            get { return _ProductError; }
            set
            {
                _ProductError = value;
                OnPropertyChanged("ProductError");
            }
        }

        [DependsOn("ProductError")]
        public bool IsProductErrorVisible { get { return !string.IsNullOrEmpty(ProductError); } }

        private string _Platform;
        public string Platform
        {
            get { return _Platform; }
            set
            {
                _Platform = value;
                OnPropertyChanged("OsNameVersion");
            }
        }

        private string _PlatformVersion;
        public string PlatformVersion
        {
            get { return _PlatformVersion; }
            set
            {
                _PlatformVersion = value;
                OnPropertyChanged("OsNameVersion");
            }
        }

        public ContactMethod ContactBy
        {
            get { return _ContactBy; }
            set
            {
                _ContactBy = value;
                OnPropertyChanged("ContactBy");
            }
        }

        [DependsOn("ContactBy")]
        public bool ContactByPhone
        {
            get { return _ContactBy == ContactMethod.Phone; }
            set { if (value) ContactBy = ContactMethod.Phone; }
        }

        [DependsOn("ContactBy")]
        public bool ContactByEmail
        {
            get { return _ContactBy == ContactMethod.Email; }
            set { if (value) ContactBy = ContactMethod.Email; }
        }

        public ObservableCollection<ProductInfo> ProductList { get { return _ProductList; } }

        /// <summary>
        /// A single entry is shown as plain text instead of a list. An empty list still shows as a
        /// list, so the error beside it has a place to appear.
        /// </summary>
        public bool HasProductChoice { get { return _ProductList.Count > 1; } }

        [DependsOn("HasProductChoice")]
        public bool ShowProductAsList { get { return _ProductList.Count != 1; } }

        [DependsOn("SelectedProduct")]
        public string SelectedProductName { get { return (SelectedProduct >= 0) ? _ProductList[SelectedProduct].Name : ""; } }

        public int SelectedProduct
        {
            get { return _SelectedProduct; }
            set
            {
                _SelectedVersion = -1;
                _VersionList.Clear();
                ProductError = null;
                _SelectedProduct = value;
                if (value >= 0)
                {
                    ProductInfo product = _ProductList[value];
                    SdBackgroundWorker.WorkFn<BackgroundWorker, IEnumerable<ProductVersion>> work =
                        bw =>
                        {
                            // The product is taken when the lookup is queued, so a later change
                            // of selection does not alter which versions are fetched.
                            return Parent.SfdcSession.GetVersionsForProduct(product.Product, bw);
                        };

                    // Runs once the background lookup ends. A cancelled or failed lookup leaves the
                    // version list empty and no version selected, so the case cannot be created
                    // until a product is picked again. Results for a product that is no longer
                    // selected are ignored.
                    Action<RunWorkerCompletedEventArgs> completed = e =>
                    {
                        if (!e.Cancelled && e.Error == null
                            && _SelectedProduct >= 0 && _ProductList.IndexOf(product) == _SelectedProduct)
                        {
                            SelectedVersion = -1;
                            _VersionList.Clear();
                            foreach (ProductVersion result in e.Result as IEnumerable<ProductVersion>)
                            {
                                _VersionList.Add(new VersionInfo(result));
                            }
                            if (_VersionList.Count == 0)
                            {
                                ProductError = "NoVersionsForSelectedProduct_LT";
                            }
                            // Versions are sorted by name with ordinal-free string comparison, so
                            // "10.0" sorts before "9.0". AutoselectVersion falls back to the last
                            // entry, which is the highest name in this order.
                            _VersionList.Sort((a, b) => a.CompareTo(b));
                            if (_VersionList.Count > 0)
                            {
                                AutoselectVersion();
                            }
                        }

                        OnPropertyChanged("HasVersionChoice");
                    };

                    SdBackgroundWorker.Do(work, completed, null);
                }

                OnPropertyChanged("SelectedProduct");
            }
        }

        public ObservableCollection<VersionInfo> VersionList { get { return _VersionList; } }

        public bool HasVersionChoice { get { return _VersionList.Count > 1; } }

        [DependsOn("HasVersionChoice")]
        public bool ShowVersionAsList { get { return _VersionList.Count != 1; } }

        public int SelectedVersion
        {
            get { return _SelectedVersion; }
            set
            {
                _SelectedVersion = value;
                OnPropertyChanged("SelectedVersion");
            }
        }

        [DependsOn("SelectedVersion")]
        public string SelectedVersionName { get { return (SelectedVersion >= 0) ? _VersionList[SelectedVersion].Name : ""; } }

        #endregion // View model properties

        #region Constructor

        public SfdcCreateCasePageVM(SfdcCreateCasePage view)
            : base(view)
        {
            Severity = 4;
            ButtonItem create = new ButtonItem() { Label = "Create_LT", Command = UploadCmd };
            BindingOperations.SetBinding(create, ButtonItem.EnabledProperty, new Binding("IsCaseReady") { Source = this });
            _Buttons = new ButtonItem[]
            {
                new SecondaryButtonItem() { Label = "Back_LT", Command = BackCmd },
                create
            };
        }

        #endregion // Constructor

        #region Commands

        public ICommand BackCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    Parent.CurrentPage = SfdcUploadVM.Page.Entitlements;
                });
            }
        }

        public ICommand UploadCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    // A product index can be set while its versions are still loading. The version
                    // index is not checked here, so IsCaseReady is what keeps an unset version
                    // from reaching the lookup below.
                    if (_SelectedProduct < 0)
                    {
                        return;
                    }

                    string description = Description;
                    if (!string.IsNullOrEmpty(PlatformNote))
                        description = PlatformNote + Environment.NewLine + Environment.NewLine + description;

                    JsonPing.Send(new UiAction
                    { // Clicked create new case
                        Activity = UiActivityType.SfdcCreateCaseUiAction,
                        Mode = UiModeType.Blue
                    });

                    // Severity 1 cases leave out the preferred contact method line. Every other
                    // severity puts it first, e.g. "Preferred contact method for this case:
                    // Email". The note on an unmapped platform sits between that line and the
                    // user's text.
                    Parent.View.UploadPage.ViewModel.CreateCase(new Alvovio.Diag.Framework.Sfdc.CaseCreate
                    {
                        Account_ID__c = Entitlement.AccountId,
                        Description__c = (IsSev1) ?
                                description :
                                "Preferred contact method for this case: " + ContactBy + Environment.NewLine + Environment.NewLine + description,
                        Entitlement_ID__c = Entitlement.Id,
                        Platform__c = Platform,
                        Platform_Version__c = PlatformVersion,
                        Severity__c = "Severity " + _Severity,
                        Product_ID__c = _ProductList[SelectedProduct].Product.Id,
                        Product_Version_ID__c = _VersionList[SelectedVersion].Version.Id,
                        Subject__c = "Created by SymDiag - " + Subject
                    },
                    Entitlement.CompanyName,
                    _ProductList[SelectedProduct].Name,
                    _VersionList[SelectedVersion].Name);

                    Parent.CurrentPage = SfdcUploadVM.Page.Upload;
                });
            }
        }

        #endregion // Commands

        public class ProductInfo : IComparable<ProductInfo>
        {
            public ProductInfo(Product prod)
            {
                Product = prod;
            }

            public Product Product { get; set; }

            public string Name { get { return (Product != null) ? Product.Name : ""; } }

            public override string ToString()
            {
                return Name;
            }

            public int CompareTo(ProductInfo that)
            {
                return Name.CompareTo(that.Name);
            }
        }

        public class VersionInfo : IComparable<VersionInfo>
        {
            public VersionInfo(ProductVersion prodver)
            {
                Version = prodver;
            }

            public ProductVersion Version { get; set; }

            public string Name { get { return (Version != null) ? Version.Name : ""; } }

            public override string ToString()
            {
                return Name;
            }

            public int CompareTo(VersionInfo that)
            {
                return Name.CompareTo(that.Name);
            }
        }

        /// <summary>
        /// Rebuilds the product list for an entitlement. The product list is sorted by name, so
        /// selected indexes refer to the sorted order, not the order the entitlement supplies. An
        /// empty entitlement leaves nothing selected and sets ProductError.
        /// </summary>
        internal void FillProductList(EntitlementWithProducts entitlement)
        {
            // Resetting the version first keeps SelectedVersionName from indexing into a list that
            // is about to be cleared.
            SelectedVersion = -1;
            SelectedProduct = -1;

            _VersionList.Clear();
            _ProductList.Clear();

            foreach (Product prod in entitlement.ProductDetails)
            {
                _ProductList.Add(new ProductInfo(prod));
            }

            _ProductList.Sort((a, b) => a.CompareTo(b));

            if (_ProductList.Count > 0)
            {
                ProductError = null;
                AutoselectProduct();
            }
            else
            {
                ProductError = "NoProductsForEntitlement_LT";
            }

            // Opening and then closing the product drop-down right after the list is refilled
            // makes the combo box build its items. The intent is that the selection made by
            // AutoselectProduct shows at once.
            View.Products.IsDropDownOpen = true;
            View.Products.IsDropDownOpen = false;

            OnPropertyChanged("HasProductChoice");
            OnPropertyChanged("HasVersionChoice");
        }

        // The code below auto-selects the most appropriate product or version for the
        // user from the dialog's combo box of available choices. The choice is based
        // in one of three criteria, applied in the given order of priority:
        // 1.- The product has been scanned by SymDiag, or the version is the same as that scan.
        // 2.- The product has been found installed for current OS, or the version it's the
        //     same found during test.
        // 3.- The product can be matched to one of the product names of the products
        //     installed for current OS, or the version can be matched to a version of the product
        //     found installed for current OS.
        // Matching of names and versions to products found installed is done in many ways:
        // -. Full match of same named products or versions.
        // -. Initial match of same named products or versions.
        // -. Any initial match of the products installed to the products entitled to the customer.

        /// <summary>
        /// Autoselects the product from the list of entitled products that best matches current installed products.
        /// </summary>
        private void AutoselectProduct()
        {
            var scanned = Parent.GetScannedProductVersions();
            var installed = GetInstalledButNotScannedProductVersions(scanned.Keys);
            var products = GetEntitledProducts();

            if (products.Count == 0)
            {
                return;
            }
            if (products.Count == 1)
            {
                SelectedProduct = 0; // If there's only one possibility, use it
                return;
            }

            // 1.- Find a product in the entitled products found scanned.
            var index = FindFirst(products, p => scanned.ContainsKey(p.Name));

            if (index == null)
            { // If no found scanned, then try with initials of those products.
                var initial_index = FindSingleInitial(products, scanned.Keys);
                if (initial_index == null)
                { // If no found scanned, then 2.- find a product in the installed ones.
                    var installed_index = FindFirst(products, p => installed.ContainsKey(p.Name));
                    if (installed_index == null)
                    { // If no found installed, then try with initials of those products.
                        var initial_installed_index = FindSingleInitial(products, installed.Keys);
                        index = initial_installed_index ?? -1; // Give up, no fitting product.
                    }
                    else
                    {
                        index = installed_index;
                    }
                }
                else
                {
                    index = initial_index;
                }
            }

            SelectedProduct = index.Value;
        }

        /// <summary>
        /// Picks the version with the shortest scanned or installed version that is a prefix of its
        /// name. If there is none, it takes the longest common prefix of more than one character.
        /// Failing both, it takes the last sorted version. Example: with preferred "12.1" and
        /// entries "12.0", "12.1.5", it picks "12.1.5".
        /// </summary>
        private void AutoselectVersion()
        {
            var scanned = Parent.GetScannedProductVersions();
            var installed = GetInstalledButNotScannedProductVersions(scanned.Keys);
            var versions = GetEntitledVersions();
            var product = _ProductList[SelectedProduct].Name;
            var preferred_versions = new Set<string>();
            AddVersions(preferred_versions, scanned, product);
            AddVersions(preferred_versions, installed, product);

            // Propose a version beginning with a scanned or installed version if possible.
            var prefix_index = FindFirstMin(versions, p => ShortestBeginsWith(preferred_versions, p.Name));

            if (prefix_index == null)
            { // Else propose the version with the longest initial match.
                var longest_match_index = FindFirstMax(versions, p => LongestInitialMatch(preferred_versions, p.Name, 1));
                SelectedVersion = longest_match_index ?? _VersionList.Count - 1;
            }
            else
            {
                SelectedVersion = prefix_index.Value;
            }
        }

        /// <summary>
        /// The keys are positions in the sorted list. Because a SortedDictionary enumerates keys in
        /// order, "first" in the Find helpers means the earliest in name order.
        /// </summary>
        private SortedDictionary<int, Product> GetEntitledProducts()
        {
            var products = new SortedDictionary<int, Product>();
            int i = 0;
            foreach (var value in _ProductList)
            {
                products[i] = value.Product;
                ++i;
            }
            return products;
        }

        private SortedDictionary<int, ProductVersion> GetEntitledVersions()
        {
            var versions = new SortedDictionary<int, ProductVersion>();
            int i = 0;
            foreach (var value in _VersionList)
            {
                versions[i] = value.Version;
                ++i;
            }
            return versions;
        }

        private void AddVersions(Set<string> to, SetDictionary<string, string> from, string productname)
        {
            if (from.TryGetValue(productname, out Set<string> activities))
            {
                activities.ForEach(value => to.Add(value));
            }
        }

        private SetDictionary<string, string> _InstalledProductVersions;

        /// <summary>
        /// Gets the products and versions from those products that are installed and available but not reported as scanned.
        /// </summary>
        /// <param name="scanned_products">Products reported as scanned.</param>
        /// <returns>Installed and available products with versions that were not reported as scanned.</returns>
        private SetDictionary<string, string> GetInstalledButNotScannedProductVersions(IEnumerable<string> scanned_products)
        {
            // The result is computed once and cached. Later calls return the first result whatever
            // scanned_products they pass, so the set of products to exclude is fixed on the first
            // call.
            if (_InstalledProductVersions == null)
            {
                var proddbs = new SetDictionary<string, string>();

                using (var db = App.Current.Sdb.OpenDb())
                {
                    foreach (var sdprod in SdProd.LookupList(db))
                    {
                        if (sdprod.Status == Database.ProductStatus.Available && scanned_products.TrueForAll(p => p != sdprod.ShortName))
                        {
                            string productname, productversion;
                            SfdcProduct.Result result = SfdcProduct.TryToConvert(new Alvovio.Diag.Product(sdprod), out productname, out productversion);

                            if (result != SfdcProduct.Result.CanNotConvert && !string.IsNullOrEmpty(productname) && !string.IsNullOrEmpty(productversion))
                            {
                                proddbs.Add(productname, productversion);
                            }
                        }
                    }
                }

                _InstalledProductVersions = proddbs;
            }

            return _InstalledProductVersions;
        }

        /// <summary>
        /// Finds first map's key whose value meets a condition.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="dictionary">Map to check.</param>
        /// <param name="condition">Condition to meet.</param>
        /// <returns>Method's return value.</returns>
        private int? FindFirst<T>(SortedDictionary<int, T> dictionary, Predicate<T> condition)
        {
            foreach (var kv in dictionary)
            {
                if (condition(kv.Value))
                {
                    return kv.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the key for the one and only value of a map whose initial matches some string in a collection, null if nothing matches, or -1 if no unique match exists.
        /// </summary>
        /// <param name="dictionary">Map keyed by value names string.</param>
        /// <param name="products">Collection of product names to check</param>
        /// <returns>Method's return value.</returns>
        private int? FindSingleInitial(SortedDictionary<int, Product> dictionary, IEnumerable<string> products)
        {
            var candidates = new Dictionary<string, int>();

            foreach (var x in products)
            {
                foreach (var kv in dictionary)
                {
                    if (kv.Value.Name.StartsWith(x))
                    {
                        if (candidates.ContainsKey(x))
                        { // Already has a match, so it's not a single match that we need
                            candidates[x] = -1;
                        }
                        else
                        {
                            candidates[x] = kv.Key;
                        }
                    }
                }
            }

            // Get pair keyed by the first key with index, which is the only found unique match
            if (candidates.Count == 0)
            {
                return null;
            }
            foreach (var c in candidates)
            {
                if (c.Value >= 0)
                {
                    return c.Value;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the key of the first map's value that's lowest in value according to the scale given by a function.
        /// </summary>
        /// <typeparam name="T">Map's value type.</typeparam>
        /// <param name="dictionary">Map to check.</param>
        /// <param name="fn">Function computing the scale value of a map's entry.</param>
        /// <returns>Key to the lowest value.</returns>
        private int? FindFirstMin<T>(SortedDictionary<int, T> dictionary, IntFn<T> fn)
        {
            var min = int.MaxValue;
            int? found = null;

            foreach (var kv in dictionary)
            {
                var score = fn(kv.Value);
                if (score < min)
                {
                    min = score;
                    found = kv.Key;
                }
            }

            return found;
        }

        /// <summary>
        /// Returns the key of the first map's value that's highest in value according to the scale given by a function.
        /// </summary>
        /// <typeparam name="T">Map's value type.</typeparam>
        /// <param name="dictionary">Map to check.</param>
        /// <param name="fn">Function computing the scale value of a map's entry.</param>
        /// <returns>Key to the highest value.</returns>
        private int? FindFirstMax<T>(SortedDictionary<int, T> dictionary, IntFn<T> fn)
        {
            var max = int.MinValue;
            int? found = null;

            foreach (var kv in dictionary)
            {
                var score = fn(kv.Value);
                if (score > max)
                {
                    max = score;
                    found = kv.Key;
                }
            }

            return found;
        }

        /// <summary>
        /// Returns the length of the first matching prefix in enumeration order, which is not
        /// always the shortest one. Empty prefixes are skipped so they cannot match everything.
        /// </summary>
        private int ShortestBeginsWith(IEnumerable<string> a, string b)
        {
            foreach (var x in a)
            {
                if (x.Length > 0 && b.StartsWith(x))
                {
                    return x.Length; // Length of the first value that b begins with
                }
            }
            return int.MaxValue;
        }

        /// <summary>
        /// A match must be longer than minimum_match. With 1, "12.0" and "13.0" share only "1", so
        /// they do not count. int.MinValue means no match.
        /// </summary>
        private int LongestInitialMatch(IEnumerable<string> a, string b, int minimum_match)
        {
            int r = int.MinValue;
            foreach (var x in a)
            {
                var match = MatchSize(x, b);
                if (match > minimum_match) // Require more than the minimum initial match, otherwise it's not match at all
                {
                    r = Math.Max(r, match); // Highest match means value with biggest initial match with b
                }
            }
            return r;
        }

        int MatchSize(string a, string b)
        {
            int i;
            for (i = 0; i < a.Length && i < b.Length; ++i)
            {
                if (a[i] != b[i]) break;
            }
            return i;
        }
    }
}
