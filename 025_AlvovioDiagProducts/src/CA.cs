/*
 * Describes one server product to the diagnostics framework through fixed identity values, a quick
 * registry check for whether it is installed, and a fuller collection pass. QuickIsInstalled and
 * CollectProduct both read the InstallPath value of the same install key, so they agree on what
 * counts as installed. In CollectProduct, only a non-empty InstallPath does four things: it marks
 * the product Ok, maps the install folder and its product subfolder, and writes the summary
 * document. A non-empty Version value also records the installed version and sets the reference
 * IDs through SetRIDs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Win = Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Products
{
    public class CA : ProductWrite
    {
        public const string ProductName = "CA_LT";
        public const string ProductShortName = "CA";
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
            // The setter is empty, so assigning Name is ignored and the constant is always
            // returned; ShortName, Type, IsDisplayed and Source behave the same way.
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
            // A new one-item list is built on each get, so a caller changing it does not affect
            // later reads.
            get { return new List<string> { "CA.xml" }; }
        }
        public override System.Reflection.Assembly Assembly
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly(); }
        }
        public override Framework.ObjectName Source
        {
            // Each get returns a new ObjectName built from this instance, and assignments are
            // ignored.
            get { return new Framework.ObjectName(this); }
            set
            {
            }
        }
        protected override ICollection<Tables.SdProdVersion> RecognizedVersions
        {
            get
            {
                // Recognized versions come from the same helper DA uses, keyed by this product's
                // short and full names.
                return EVUtils.GetVersionsCADA(ProductShortName, ProductName);
            }
        }
        public override bool QuickIsInstalled()
        {
            // Any exception while opening or reading the key is swallowed, and the product is then
            // reported as not installed.
            try
            {
                using (Win.RegKey regKeyInstall = Win.RegKey.Open(full_path: @"HKEY_LOCAL_MACHINE\SOFTWARE\ALRIDEX\Compliance Accelerator\Install",
                    view: SystemView.Orig)
                )
                {
                    // The empty default means a missing InstallPath value and an empty one are
                    // treated alike.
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
            // Status is set to Ok only here; if InstallPath is absent or empty the status is left
            // as it was and no summary is written below.
            StRegValue installPathReg = StRegValue.CollectValueOf(this.Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\ALRIDEX\Compliance Accelerator\Install", "InstallPath", SystemView.Orig);
            if (string.IsNullOrEmpty(installPathReg.Value) == false)
            {
                this.Status = Diag.Database.ProductStatus.Ok;
                MapDir(SystemView.Orig, installPathReg.Value, "EV.InstallPath");
                // Version is read only after InstallPath is found; an empty Version leaves
                // Version, _InstalledVersion and the reference IDs unset while the product still
                // counts as Ok.
                StRegValue installedVersionReg = StRegValue.CollectValueOf(this.Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\ALRIDEX\Compliance Accelerator\Install", "Version", SystemView.Orig);
                if (string.IsNullOrEmpty(installedVersionReg.Value) == false)
                {
                    this.Version = installedVersionReg.Value;
                    _InstalledVersion = new SdVersion(SdVersion.Type.Product, Version);
                    // SetRIDs must run after Version is assigned, because it branches on the
                    // Version prefix.
                    SetRIDs();
                }
            }
            StRegValue installPath = StRegValue.CollectValueOf(this.Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\ALRIDEX\Compliance Accelerator\Install", "InstallPath", SystemView.Orig);
            if (string.IsNullOrEmpty(installPath.Value) == false)
            {
                // CA.InstallPath maps the product subfolder under the install path, e.g. C:\Inst
                // becomes C:\Inst\Business Accelerator - Compliance.
                string SMPath = installPath.Value;
                // The subfolder is always appended. A separator is added only when the path lacks
                // a trailing backslash.
                if (SMPath.EndsWith(@"\") == false)
                    SMPath += @"\Business Accelerator - Compliance";
                else
                    SMPath += @"Business Accelerator - Compliance";
                MapDir(SystemView.Orig, SMPath, "CA.InstallPath");
            }
            // The summary flow document is written only when the install path was found above.
            if (this.Status == Diag.Database.ProductStatus.Ok)
            {
                new Tables.FlowDoc("CASummary", SdResource.GetString(System.Reflection.Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.Information.INFO_CA.xaml"),
                                   new Framework.ObjectName(),
                                   Tables.SdProd.ProductShortName.CA.ToString()).Write(this.Db);
            }
        }
        /// <summary>
        /// RId is always set; RVersion takes the value of the first prefix that matches, checked
        /// newest first, e.g. 11.0.2 takes the first branch. It is left unchanged when none
        /// matches, e.g. 4.5 or 11.1. The prefix 10 has no minor part, so both 10.0 and 10.1 take
        /// that branch.
        /// </summary>
        private void SetRIDs()
        {
            RId = 51025;
            if (Version.StartsWith("11.0"))
            {
                RVersion = 62943;
            }
            else if (Version.StartsWith("10"))
            {
                RVersion = 60274;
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
                RVersion = 54157;
            }
            else if (Version.StartsWith("6.0"))
            {
                RVersion = 52278;
            }
            else if (Version.StartsWith("5.0"))
            {
                RVersion = 51026;
            }
        }
    }
}
