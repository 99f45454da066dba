/*
 * Defines the detection-server product for the diagnostic framework: fixed identity properties, a
 * platform-specific helper, detection during init, and collection into the product database. The
 * constructor picks a Windows or Linux helper once, and both OnInit and CollectProduct pass it the
 * same version file name and install-path map name. CollectProduct writes product variables first,
 * re-runs detection, and only on success collects product data and writes a summary document built
 * from an embedded script. SetRIDs turns the stored Version into RId and RVersion, so it depends
 * on a detection having set Version beforehand.
 */
using System.Collections.Generic;
using System.Reflection;
using Alvovio.Diag.Database;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Most identity properties return constants and ignore their setters, so framework code that
    /// assigns them cannot change how the product is reported.
    /// </summary>
    public class Detection : Alvovio.Diag.ProductWrite, Alvovio.Diag.Database.ISfdcProduct
    {
        internal const string SfdcNameStr = "Data Loss Prevention Network Protect";
        internal const string VersionFileStr = "monitor.ver";

        public const string ProductName = "Detection_LT";
        public const string ProductShortName = "Detection";

        // Interface to the product
        private readonly IDetectionProduct _DetectionProduct;

        #region Product - This product
        public override Help.ProductBrand Brand => Help.ProductBrand.Dlp;

        public override string Name
        {
            get => ProductName;
            set { }
        }

        public override string ShortName
        {
            get => ProductShortName;
            set { }
        }

        public override string FamilyName => "DataLossPrev_LT";
        public override string ShortDisplayName => "Detection_Short_LT";
        public override ProductType Type
        {
            get => ProductType.ThreatProtect;
            set { }
        }

        public override bool IsDisplayed
        {
            get => true;
            set { }
        }

        public string SfdcName => SfdcNameStr;

        public string SfdcFamily => "SCT";

        public string SfdcFamilyLTID => SfdcFamily;

        /// <summary>
        /// Recognized versions come from the shared version table, keyed by this product's short
        /// name, name and SFDC name.
        /// </summary>
        protected override ICollection<SdProdVersion> RecognizedVersions => DlpVersions.Versions(ProductShortName, ProductName, SfdcNameStr);

        public override List<string> ProductFileXml => new List<string> { "Detection.xml" };

        public override Assembly Assembly => Assembly.GetExecutingAssembly();

        public override ObjectName Source
        {
            get => new ObjectName(this);
            set { }
        }
        #endregion

        public Detection()
        {
            // Any platform other than Windows gets the Linux helper.
            if (Globals.OsProperties.Current.CodePlatform == Globals.PlatformId.Windows)
                _DetectionProduct = new DetectionWin(this);
            else
                _DetectionProduct = new DetectionLinux(this);
        }

        public override void OnInit()
        {
            // Detect receives only the file name and the map name; the helper decides the
            // directory the file lives in.
            Status = _DetectionProduct.Detect(VersionFileStr, "Detection.InstallPath");
        }

        public override void ReadProduct()
        {
            SetRIDs();
        }

        public override void CollectProduct()
        {
            // The product variable and DbVar are written before detection, so they exist in Db
            // even when the product turns out not to be installed.
            var sdprodvar = new SdProdVar(ShortName, ShortName, SdProdVarTbl.ValueType.String, "Alvovio DLP Detection Server");
            sdprodvar.Write(Db);
            DbVar.Set(Db, ShortName, "Alvovio DLP Detection Server", new ObjectName(this));

            // This runs before the re-detection below, so it uses whatever Version an earlier
            // detection stored.
            SetRIDs();

            // Detection is repeated here because on the Linux path it also records the version
            // file and maps the install directory when Db is set; any non-Ok status skips product
            // collection and the summary.
            if (_DetectionProduct.Detect(VersionFileStr, "Detection.InstallPath") != ProductStatus.Ok)
                return;

            _DetectionProduct.OnCollectProduct();

            // Reads the embedded XAML script as text by its manifest resource name; the FlowDoc
            // written below carries it.
            var filepath = SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.INFO_Detection.xaml");

            new FlowDoc("DetectionSummary", filepath, new ObjectName(), SdProd.ProductShortName.Detection.ToString()).Write(Db);
        }

        private void SetRIDs()
        {
            // RId is set on every call, while RVersion is only assigned when Version is known and
            // matches a prefix.
            RId = 56535;

            if (Version == null)
                return;

            // The first matching prefix wins: "11.0.2" gives 59713, while "13.0" or "11.5" match
            // nothing and leave RVersion at its previous value.
            if (Version.StartsWith("12.0"))
                RVersion = 62532;
            else if (Version.StartsWith("11.0"))
                RVersion = 59713;
            else if (Version.StartsWith("10.0"))
                RVersion = 58585;
            else if (Version.StartsWith("9.0"))
                RVersion = 57595;
            else if (Version.StartsWith("8.0"))
                RVersion = 56540;
            else if (Version.StartsWith("7.0"))
                RVersion = 56537;
            else if (Version.StartsWith("6.0"))
                RVersion = 56536;
        }
    }
}
