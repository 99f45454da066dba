/*
 * Detects a DCS server installation from its registry key, then records its identity, install
 * details, summary document and help links into the diagnostic database. It also offers an
 * advanced scan options UI that is loaded from a separate assembly. OnInit must run before
 * CollectProduct or ReadProduct, because only OnInit fills ProductCode and Version. ProductCode
 * feeds the Uninstall key lookup, and Version drives SetRosettaIDs, which both later methods call.
 * The builds it recognizes come from DCSRecognizedVersions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.XPath;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using static Alvovio.Help.UiProperties;

namespace Alvovio.Diag.Products
{
    public class DCSServer : ProductWrite
    {

        #region Constants

        /// <summary>
        /// Also used by DCSRecognizedVersions, so every catalogue entry reports this same Sfdc
        /// product.
        /// </summary>
        internal const string SfdcName = "Data Center Security Server Advanced";
        internal const string ProductName = "DCSServer_LT";
        internal const string ProductShortName = "DCSServer";
        
        // Registry paths
        private const string ProductCodeValueName = "ProductCode";
        private const string VersionValueName = "Version";
        private const string InstallRootValueName = "InstallRoot";
        private const string InstallDateValueName = "InstallDate";

        #endregion

        #region Fields

        private string ProductCode;
        /// <summary>
        /// Static, so a single list is shared by all DCSServer instances, and the setter replaces
        /// that shared reference for all of them.
        /// </summary>
        private static List<ScService> _DCSServerServices = new List<ScService>();

        #endregion

        #region Properties

        public static List<Alvovio.Diag.Os.ScService> DCSServerServices
        {
            get { return _DCSServerServices; }
            set { _DCSServerServices = value; }
        }
        public override Alvovio.Help.ProductBrand Brand
        {
            get { return Help.ProductBrand.Enterprise; }
        }

        public override System.Reflection.Assembly Assembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }

        /// <summary>
        /// Each of these overrides has an empty setter, so any assignment is discarded and the
        /// getter keeps returning its fixed value.
        /// </summary>
        public override bool IsDisplayed
        {
            get { return true; }
            set { }
        }

        public override string Name
        {
            get { return ProductName; }
            set { }
        }

        public override List<string> ProductFileXml
        {
            get { return new List<string>() {"DCSServer.xml"}; }
        }

        public override string ShortName
        {
            get { return ProductShortName; }
            set { }
        }

        public override ObjectName Source
        {
            get { return new ObjectName(this); }
            set { }
        }

        public override ProductType Type
        {
            get { return ProductType.Enterprise; }
            set { }
        }

        /// <summary>
        /// Each read returns a freshly built catalogue, so a change made to the returned collection
        /// lasts only for that one read.
        /// </summary>
        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get { return DCSRecognizedVersions.DCSServerVersions; }
        }

        #endregion

        #region Event handlers

        public override void OnInit()
        {
            try
            {
                // The key is opened in the Wow64 registry view. A null result means the key is
                // absent, and that case leaves the product untouched.
                using (RegKey rkSymKey = RegKey.Open(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Intrusion Security\Manager", SystemView.Wow64))
                {
                    if (rkSymKey != null)
                    {
                        string productCode = rkSymKey.GetStringValue(ProductCodeValueName, "");
                        string productVersion = rkSymKey.GetStringValue(VersionValueName, "");
                        // Both values have to be non-empty. If either one is missing, ProductCode,
                        // Version and Status all keep their previous values.
                        if ((!string.IsNullOrEmpty(productCode)) && (!string.IsNullOrEmpty(productVersion)))
                        {
                            this.ProductCode = productCode;
                            this.Version = productVersion;
                            this.Status = ProductStatus.Standard;
                        }
                    }
                }
            }
            catch (Exception runThreadsExcpt)
            {
                // Any failure during the registry read is reported to the database, and the
                // product is then marked Failed.
                runThreadsExcpt.ReportToAlvovio(Db);
                Status = ProductStatus.Failed;
            }
        }

        public override void CollectProduct()
        {
            // Base class handles version collection in OnCollect(). Collect other non-version specific items here.
            if (IsInstalled)
            {
                // The registry ProductCode is recorded under the variable name ProductGuid.
                new SdProdVar(ShortName, "ProductGuid", SdProdVarTbl.ValueType.String, ProductCode).Write(Db);

                StRegValue dcsdir = StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Intrusion Security\Manager", InstallRootValueName, SystemView.Wow64);
                // The install directory is mapped only when the InstallRoot value exists.
                if (dcsdir.IsPresent()) MapDir(SystemView.Wow64, dcsdir.Value, "DCSServer_ServerDir");

                StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Intrusion Security\Manager", ProductCodeValueName, SystemView.Wow64);
                StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Intrusion Security\Manager", VersionValueName, SystemView.Wow64);

                // Builds the Uninstall key path by appending ProductCode. ProductCode was filled
                // in OnInit.
                StRegValue installDate = StRegValue.CollectValueOf(Db, @"HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductCode, InstallDateValueName, SystemView.Wow64);
                if (installDate.IsPresent()) new SdProdVar(ProductShortName, "DCSServer.InstallDate", SdProdVarTbl.ValueType.String, installDate.Value).Write(Db);

                // Summary Info
                new FlowDoc("DCSServerSummary", SdResource.GetString(Assembly.GetExecutingAssembly(),"Alvovio.Diag.Products.Scripts.INFO_DCSServer.xaml"), new ObjectName(), SdProd.ProductShortName.DCSServer.ToString()).Write(Db);

                SetRosettaIDs();
            }

                // Now generate help links
                new BrileRoLink(BrileRoLink.Key.Product, ProductName, ProductShortName + ".0", (int)this.Brand).Write(base.Db);
                // These three help links sit outside the IsInstalled block, so they are written on
                // every collect, whether or not the product is installed. Each one uses the short
                // name with ".0" appended and the brand cast to int.
                new BrileRoLink(BrileRoLink.Key.ProductUpgrade, ProductName, ProductShortName + ".0", (int)this.Brand).Write(base.Db);
                new BrileRoLink(BrileRoLink.Key.Installation, ProductName, ProductShortName + ".0", (int)this.Brand).Write(base.Db);
        }

        public override void ReadProduct()
        {
            if (IsInstalled)
            {
                SetRosettaIDs();
            }
        }

        #endregion

        #region Advanced scan options

        /// <summary>
        ///Implement Advanced scan Options method if the product need advanced scan options.
        ///Implement Scan Controllers if product support for advanced scan options single scan.
        /// </summary>

        public override IAdvancedScanOptionsUi CreateAdvancedScanOptionsUi()
        {
            try
            {
                // Loads DCSUi3.dll from the application's execution directory through
                // VerifiedAssembly. A load failure is caught below.
                System.Reflection.Assembly dllAssembly = VerifiedAssembly.LoadFrom(Path.Combine(Alvovio.Diag.Framework.App.Current.ExecutionDir, "DCSUi3.dll"));
                Type dllType = dllAssembly.GetType("Alvovio.Diag.Products.RESTApiAccessVM");
                // GetType returns null when the type is absent, and this method then returns null.
                // If the type lacks a usable constructor, or does not implement
                // IAdvancedScanOptionsUi, CreateInstance or the cast throws, which leads to the
                // catch.
                return dllType != null ? (IAdvancedScanOptionsUi)Activator.CreateInstance(dllType) : null;
            }
            catch (Exception advancedScanOptionsUiEx)
            {
                // The error is reported and null is returned, so the caller gets no UI and no
                // exception.
                advancedScanOptionsUiEx.ReportToAlvovio(Db);
                return null;
            }
        }

        public override IEnumerable<CategoryType> CategoriesWithAdvancedScanOptions
        {
            // Only the EnterpriseDeviceControl category offers advanced scan options.
            get { return new CategoryType[] { CategoryType.EnterpriseDeviceControl }; }
        }

        #endregion

        #region Private methods

        // This is only necessary while the SDP is not yet doing ui context
        private void Current_DisplayUiExt(UiDotNetType dotNet, UiProductScans uiProductScan)
        {
            // Only the Wpf case acts. For that case it loads the same RESTApiAccessVM type from
            // DCSUi3.dll with the checked categories, and every other value does nothing.
            switch (dotNet)
            {
                case UiDotNetType.Wpf:

                    {
                        ScanUiExt.Load("DCSUi3.dll", "Alvovio.Diag.Products.RESTApiAccessVM", this, new List<CategoryType>(uiProductScan.Checked));
                    }
                    break;
            }
        }

        private void SetRosettaIDs()
        {
            //Common thing for all versions
            RId = 63070;
            // When OnInit did not find an installation, Version can be null, and this check skips
            // all the comparisons in that case.
            if (this.Version != null)
            {
                if (Version.Equals("6.0.0.380"))
                    RVersion = 63071;
                else if (Version.Equals("6.0.0.604"))
                    RVersion = 63849;

                else if (Version.Equals("6.5.0.386"))
                    RVersion = 64210;
                else if (Version.Equals("6.5.0.470"))
                    RVersion = 64897;
                else if (Version.Equals("6.6.0.605"))
                    RVersion = 64679;
                else if (Version.Equals("6.6.0.772"))
                    RVersion = 65165;
                else if (Version.Equals("6.7.0.859"))
                    RVersion = 2113551;
           }
        }

        #endregion
    }
}
