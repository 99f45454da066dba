/*
 * Holds the product model used by the diagnostics views and reports. Product carries the columns
 * of a product row, two display names backed by LtString, a status, and check and enable flags
 * that raise change notifications. A Product is built empty, from a short name, or from an SdProd
 * row, and SetTranslation later switches its display strings to a chosen language. ProdDebug wraps
 * a three-value state, and its factory methods give ready lists of choices.
 */
namespace Alvovio.Diag
{
    using System;
    using System.Collections.Generic;
    using Alvovio.Diag.Database;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using Alvovio.Diag.Reporting;
    using Alvovio.Diag.Tables;
    using ProductStatus = Alvovio.Diag.Database.ProductStatus;

    /// <summary>
    /// Wraps one StateType so a list of states can be bound and shown by name, e.g. Advanced shows
    /// as "Advanced".
    /// </summary>
    public class ProdDebug
    {
        public enum StateType
        {
            Disabled = 0,
            Enabled = 1,
            Advanced = 2
        }

        public string Name
        {
            get
            {
                return State.ToString();
            }
        }
        public StateType State { get; set; }

        public ProdDebug(StateType state)
        {
            State = state;
        }

        /// <summary>
        /// Builds a new list on each call, in the order Disabled, Enabled, Advanced; the two
        /// methods below give one-element lists holding only Disabled or only Enabled.
        /// </summary>
        public static List<ProdDebug> Create()
        {
            List<ProdDebug> enabled = new List<ProdDebug>();
            enabled.Add(new ProdDebug(ProdDebug.StateType.Disabled));
            enabled.Add(new ProdDebug(ProdDebug.StateType.Enabled));
            enabled.Add(new ProdDebug(ProdDebug.StateType.Advanced));
            return enabled;
        }

        public static List<ProdDebug> CreateDisabledOnly()
        {
            List<ProdDebug> enabled = new List<ProdDebug>();
            enabled.Add(new ProdDebug(ProdDebug.StateType.Disabled));
            return enabled;
        }

        public static List<ProdDebug> CreateEnabledOnly()
        {
            List<ProdDebug> enabled = new List<ProdDebug>();
            enabled.Add(new ProdDebug(ProdDebug.StateType.Enabled));
            return enabled;
        }
    }

    [Localize]
    public class Product : NotifyPropertyChanged, IComparable, IProductReporting, IProduct
    {
        public enum WhereType
        {
            InstalledProduct = 0,
            SelectProduct = 1
        }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.RowId)]       public long RowId { get; set; }

        private LtString _DisplayName;

        public string DisplayName
        {
            get
            {
                // Never returns null: an unset name reads as an empty string, so CompareTo never
                // sees a null name.
                return _DisplayName == null ? "" : _DisplayName.Text;
            }
            set
            {
                // The string becomes an LtString through a conversion on that type; the same field
                // also feeds DisplayNameLTID and SetTranslation.
                _DisplayName = value;
            }
        }

        public string DisplayNameLTID
        {
            get
            {
                return _DisplayName == null ? "" : _DisplayName.Id;
            }
        }

        private ProductType _ProductType;

        public ProductType ProdType
        {
            get
            {
                return _ProductType;
            }
            set
            {
                _ProductType = value;
            }
        }

        public string Version { get; set; }

        private LtString _DisplayNameWithVersion;

        public string DisplayNameWithVersion
        {
            get
            {
                return (_DisplayNameWithVersion == null) ? "" : _DisplayNameWithVersion.Text;
            }
            set
            {
                _DisplayNameWithVersion = value;
            }
        }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.StatusI)]       public ProductStatus Status { get; set; }

        public LtString StatusStr
        {
            get
            {
                // Builds a key from the status name, e.g. Newest gives "Newest_LT", and converts
                // it to LtString on return.
                return Status.ToString() + "_LT";
            }
        }

        private bool _IsChecked;

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                _IsChecked = value;
                // Raised on every set, even when the value is unchanged, so bound views refresh
                // each time.
                OnPropertyChanged("IsChecked");
            }
        }

        private bool _IsEnabled;

        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public Product()
        {
            // Only this constructor, and the short-name one that chains to it, set Debug; the
            // SdProd constructor below does not chain here, so it leaves Debug null.
            Debug = new ProdDebug(ProdDebug.StateType.Disabled);
            _IsEnabled = false;
            _IsChecked = false;
        }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.ShortName)]       public string ShortName { get; set; }

        public Product(string shortName)
            : this()
        {
            ShortName = shortName;
        }

        public ProdDebug Debug { get; set; }


        public Product(Tables.SdProd sdProd)
        {
            ShortName = sdProd.ShortName;
            DisplayName = sdProd.Name;
            Status = sdProd.Status;
            RowId = sdProd.RowId;
            RVersion = sdProd.RVersion;
            RId = sdProd.RId;
            // Version is filled only for the newest status, e.g. name "Foo" and version "2.0" give
            // "Foo 2.0"; for any other status Version stays null and the versioned name is just
            // the plain name.
            if (Status == ProductStatus.Newest)
            {
                Version = sdProd.Version;
                DisplayNameWithVersion = sdProd.Name + " " + sdProd.Version;
            } else {
                DisplayNameWithVersion = sdProd.Name;
            }
            ProdType = sdProd.ProductType;
        }

        /// <summary>
        /// Needs _DisplayName to be set, since it is used without a check; the versioned name is
        /// created from it when missing and then translated with the same iso code and language
        /// data.
        /// </summary>
        public void SetTranslation(DbLang dbLang, string iso)
        {
            _DisplayName.SetTranslation(iso, dbLang);
            if (_DisplayNameWithVersion == null) _DisplayNameWithVersion = new LtString(_DisplayName);
            _DisplayNameWithVersion.SetTranslation(iso, dbLang);
        }

        int IComparable.CompareTo(object obj)
        {
            // Orders products by DisplayName with String.Compare; an argument that is not a
            // Product becomes null in the as-cast, and reading its name then throws.
            return String.Compare(DisplayName, (obj as Product).DisplayName);
        }

        /// <summary>
        /// RVersion and RId are nullable, and their mappings carry a minimum database version; both
        /// are copied straight from the SdProd row in its constructor.
        /// </summary>
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.RVersion, MinDbVersion = "2.1.22")]
        public int? RVersion { get; set; }


        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.RId, MinDbVersion = "2.1.22")]
        public int? RId { get; set; }
    }
}
