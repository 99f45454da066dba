using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    #region BrileRoLinksTbl_RowLayout
    #region BrileRoLinksTbl
    /// <summary>
    /// BrileRoLinks unique table definition.
    /// </summary>
    public class BrileRoLinksTbl : Table
    {
        #region table
        private const string _tableName = "BrileRoLinksTbl";

        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }
        #endregion

        #region columns
        public static Field Key_LTH { get { return new Field(_tableName, Fields.Key_LTH); } }
        public static Field ForProduct_LTHD { get { return new Field(_tableName, Fields.ForProduct_LTHD); } }
        public static Field CedId_LTH { get { return new Field(_tableName, Fields.CedId_LTH); } }
        public static Field BrandI { get { return new Field(_tableName, Fields.BrandI); } }
        #endregion

        #region fields
        /// <summary>
        /// Key_LTH is declared Integer despite its suffix and holds the BrileRoLink.Key value.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Integer)]
            Key_LTH,
            [FieldEnum(FieldType.Binary)]
            ForProduct_LTHD,
            [FieldEnum(FieldType.Binary)]
            CedId_LTH,
            [FieldEnum(FieldType.Integer)]
            BrandI
        }
        #endregion
    }
    #endregion

    #region BrileRoLink row
    public class BrileRoLink : TableRow<BrileRoLink, BrileRoLinksTbl>
    {
        #region fields
        [FieldProperty(typeof(BrileRoLinksTbl), BrileRoLinksTbl.Fields.Key_LTH)]
        public Key WhichLink { get; set; }

        [FieldProperty(typeof(BrileRoLinksTbl), BrileRoLinksTbl.Fields.ForProduct_LTHD)]
        public string ForProduct { get; set; }

        [FieldProperty(typeof(BrileRoLinksTbl), BrileRoLinksTbl.Fields.CedId_LTH)]
        public string CedId { get; set; }

        [FieldProperty(typeof(BrileRoLinksTbl), BrileRoLinksTbl.Fields.BrandI)]
        public int Brand { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Defaults give a SearchKb link with empty product and ID strings and Brand -1, so no
        /// string field starts null.
        /// </summary>
        public BrileRoLink()
        {
            WhichLink = Key.SearchKb;
            ForProduct = "";
            CedId = "";
            Brand = -1;
        }

        /// <summary>
        /// Arguments are stored as given; null strings are not replaced here.
        /// </summary>
        public BrileRoLink(Key key, string for_product, string ced_id, int brand)
        {
            WhichLink = key;
            ForProduct = for_product;
            CedId = ced_id;
            Brand = brand;
        }
        #endregion

        #region enums
        /// <summary>
        /// Stored by integer value in Key_LTH; keep existing numbers fixed when adding links.
        /// </summary>
        public enum Key
        {
            // the EPClient product's links: product id, support case product id, application type
            PROD_PRODID = 13, CASE_PRODID = 14, APPTYPE = 15,
            SearchKb = 0,
            BrowseForums = 1,
            MyAlvovio = 2,
            ContactTechSupport = 3,
            ContactCustomerCare = 4,
            ContactSelsarexSupport = 5,
            OpenUpdateCase = 6,
            CollectCustomFiles = 7,
            ProductLandingPage = 8,
            TrainingKbClicked = 9,
            // the DLP agent's resource links
            InstallGuide = 10,
            Manuals = 11,
            Tshoot = 12,
            // the EPMP and Selsarex products' links
            Menu = 16, None = 17, CorpSolutions = 18, CorpTools = 19, InstalledProductScreen = 20, ProductHelp = 21,
            // the product, upgrade and installation help links the DCS server writes
            Product,
            ProductUpgrade,
            Installation,
            // the VIP Access product's help links
            ProductsHelp, VersionsHelp,
            // the SSR product's links (its editions' and its name's)
            LaunchUrlBegin = 30, LaunchUrlEnd = 31,
            // the NBU products' link
            Website = 32,
            // the BackupExec media server's links
            first = 33, db0 = 34,
            // the application name, product name and help file links PELVEZO writes
            AppName = 27, ProductName = 28, HelpFile = 29,
        }
        #endregion
    }
    #endregion
    #endregion
}
