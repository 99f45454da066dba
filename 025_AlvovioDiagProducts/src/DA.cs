/*
 * Describes a second server product with the same pattern as CA: constant identity values, a quick
 * install check, and a collection pass driven by the install registry key. CollectProduct marks
 * the product Ok only when InstallPath is non-empty. It then maps the install folder under two
 * view names and records the version and reference IDs when Version is present. The summary
 * document is written last. Unlike CA, the DA.InstallPath mapping uses the install path itself
 * with no subfolder appended.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Win = Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Products
{
    public class DA : ProductWrite
    {
        public const string ProductName = "DA_LT";
        public const string ProductShortName = "DA";
        public override Help.ProductBrand Brand
        {
            get
            {
                return Help.ProductBrand.Alvovio;
            }
        }
        public override string Name
        {
            get
            {
                return ProductName;
            }
            // The setter is empty, so assigning Name is ignored; ShortName, Type, IsDisplayed and
            // Source behave the same way.
            set { }
        }
        public override string ShortName
        {
            get { return ProductShortName; }
            set { }
        }
        public override  Diag.Database.ProductType Type 
        { 
            get { return Diag.Database.ProductType.Server; }
            set { }
        }
        public override bool IsDisplayed
        {
            get
            {
                return true;
            }
            set { }
        }
        public override List<string> ProductFileXml
        {
            // A new one-item list is built on each get, so changes by a caller are not seen by
            // later reads.
            get { return new List<string> { "DA.xml" }; }
        }
        public override System.Reflection.Assembly Assembly
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly(); }
        }
        public override Framework.ObjectName Source
        {
            get { return new Framework.ObjectName(this); }
            set
            {
            }
        }
        protected override ICollection<Tables.SdProdVersion> RecognizedVersions
        {
            get
            {
                // Uses the same version helper as CA, keyed by this product's short and full
                // names.
                return EVUtils.GetVersionsCADA(ProductShortName, ProductName);
            }
        }
        public override bool QuickIsInstalled()
        {
            // Any exception while opening or reading the key is swallowed and reported as not
            // installed.
            try
            {
                using (Win.RegKey regKeyInstall = Win.RegKey.Open(
                    full_path:    @"HKEY_LOCAL_MACHINE\SOFTWARE\ALRIDEX\Discovery Accelerator\Install",
                    view:       SystemView.Orig)
                )
                {
                    // With the empty default, a missing value and an empty value both mean not
                    // installed.
                    string installPath = regKeyInstall.GetStringValue("InstallPath", "");
                    if (string.IsNullOrEmpty(installPath) == false)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        public override void CollectProduct()
        {
            // Status becomes Ok only here; without InstallPath the status is untouched and no
            // summary is written.
            StRegValue installPathReg = StRegValue.CollectValueOf(this.Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\ALRIDEX\Discovery Accelerator\Install", "InstallPath", SystemView.Orig);
            if (string.IsNullOrEmpty(installPathReg.Value) == false)
            {
                this.Status = Diag.Database.ProductStatus.Ok;
                MapDir(SystemView.Orig, installPathReg.Value, "EV.InstallPath");
                // An empty Version still leaves the product Ok, but Version, _InstalledVersion and
                // the reference IDs stay unset.
                StRegValue installedVersionReg = StRegValue.CollectValueOf(this.Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\ALRIDEX\Discovery Accelerator\Install", "Version", SystemView.Orig);
                if (string.IsNullOrEmpty(installedVersionReg.Value) == false)
                {
                    this.Version = installedVersionReg.Value;
                    _InstalledVersion = new SdVersion(SdVersion.Type.Product, Version);
                    // SetRIDs reads Version, so it must follow the assignment above.
                    SetRIDs();
                }
            }
            StRegValue installPath = StRegValue.CollectValueOf(this.Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\ALRIDEX\Discovery Accelerator\Install", "InstallPath", SystemView.Orig);
            if (string.IsNullOrEmpty(installPath.Value) == false)
            {
                // DA.InstallPath maps the same folder as EV.InstallPath above, with no subfolder
                // added.
                MapDir(SystemView.Orig, installPath.Value, "DA.InstallPath");
            }
            // The summary document depends on the Ok status set only when InstallPath was found.
            if (this.Status == Diag.Database.ProductStatus.Ok)
            {
                new Tables.FlowDoc("DASummary", SdResource.GetString(System.Reflection.Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.Information.INFO_DA.xaml"),
                                   new Framework.ObjectName(),
                                   Tables.SdProd.ProductShortName.DA.ToString()).Write(this.Db);
            }
        }
        /// <summary>
        /// RId is always set; RVersion comes from the first matching prefix, checked newest first,
        /// and is left unchanged when none matches, e.g. 4.5. The prefix 10 has no minor part, so
        /// any 10.x version takes that branch.
        /// </summary>
        private void SetRIDs()
        {
            RId = 51022;
            if (Version.StartsWith("11.0"))
            {
                RVersion = 62945;
            }
            else if (Version.StartsWith("10"))
            {
                RVersion = 60275;
            }
            else if (Version.StartsWith("9.0"))
            {
                RVersion = 59550;
            }
            else if (Version.StartsWith("8.0"))
            {
                RVersion = 57120;
            }
            else if (Version.StartsWith("7.0"))
            {
                RVersion = 54158;
            }
            else if (Version.StartsWith("6.0"))
            {
                RVersion = 53861;
            }
            else if (Version.StartsWith("5.0"))
            {
                RVersion = 51023;
            }
        }
    }
}
