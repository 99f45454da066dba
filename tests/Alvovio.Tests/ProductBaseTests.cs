using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.ConfigFile;
using Alvovio.Help.Globals;
using Xunit;
using LicenseType = Alvovio.Diag.Database.LicenseType;

namespace Alvovio.Tests
{
    /// <summary>
    /// The product base: AppPlugins loads the plug-ins that plugins.config lists for this platform
    /// as the start-up calls it, and the rules of ProductWrite that the product jobs rest on.
    /// </summary>
    public class ProductBaseTests : IClassFixture<ProductBaseTests.Started>
    {
        private static readonly string _BinDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The tool started as the diagnostic UI starts it, once for these tests: register the products,
        /// then collect into a new session database.
        /// </summary>
        public class Started : IDisposable
        {
            public Started()
            {
                SdMessageBox.IsDisplayedByConsole = true;
                // the pings fail here, as the console's config makes them fail: no outside address is reached
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 9);
                // a start-up registers its types, UiProperties and product list once per process: drop an earlier test's
                ClearRegistrations();

                var cmdLine = new Alvovio.Help.DC.Nix.CmdLine(new[] { "-noupdate" });
                var start = new StartupBrileRo(cmdLine);
                var uiProperties = new UiProperties("Alvovio Diagnostic Tool", cmdLine, UiDotNet.None);
                // the program's folder is where it is built (the test host itself runs from the SDK's)
                typeof(UiProperties).GetProperty(nameof(UiProperties.ExecutionDir)).SetValue(uiProperties, _BinDir);
                start.Initialize(uiProperties);
                start.DetectInstalledProducts();
                start.DoInitialDataCollection(null);
                // BrileRo is made once per process and sets App.Current only then: an earlier start-up's Dispose cleared it
                if (App.Current == null)
                    typeof(App).GetProperty(nameof(App.Current)).SetValue(null, BrileRo.Current);
            }

            public void Dispose()
            {
                if (UserSdb.Current.Sdb != null && File.Exists(UserSdb.Current.Sdb.FileNameInTemp))
                {
                    UserSdb.Current.Sdb.Detach();
                    File.Delete(UserSdb.Current.Sdb.FileNameInTemp);
                }
                if (UiProperties.Current != null)
                    UiProperties.Current.Dispose();
                // the next test class starts without this start-up's registrations and App
                ClearRegistrations();
                typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
            }

            internal static void ClearRegistrations()
            {
                SdFactory.ClearTypes(TranslationContext.Sdb);
                SdFactory.ClearTypes(TranslationContext.Local);
                foreach (Type type in typeof(UiProperties).GetInterfaces().Concat(new[] { typeof(PelnoFenucts), typeof(ProxyProperties), typeof(UiSdb) }))
                    typeof(SdFactory).GetMethod(nameof(SdFactory.ClearInstance), new[] { typeof(string) }).MakeGenericMethod(type).Invoke(null, new object[] { null });
            }
        }

        [Fact]
        public void StartupLoadsThePlatformsPluginsAndWritesTheirProducts()
        {
            // the product types this platform's list names that its files hold
            var listed = new Config(_BinDir, PlatformId.Unix).Read()
                .SelectMany(p => p.PluginTypeList().Where(t => t.Interface == "IProductPlugin")
                    .Select(t => File.Exists(Path.Combine(_BinDir, p.Dll)) ? Assembly.LoadFrom(Path.Combine(_BinDir, p.Dll)).GetType(t.Type) : null))
                .Where(t => t != null).ToList();
            var plugins = PelnoFenucts.Current.Plugins.Values.ToList();
            Assert.Equal(listed.Select(t => t.FullName).OrderBy(n => n), plugins.Select(p => p.GetType().FullName).OrderBy(n => n));

            using (Db db = UserSdb.Current.OpenDb())
            {
                string log = string.Join("\n", Sql.ExecuteRows(db, "select Entry_LTH from SdCmdLogTbl").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
                foreach (var plugin in new Config(_BinDir, PlatformId.Unix).Read())
                    Assert.Contains("Plugin " + plugin.Dll + " processed", log);
                Assert.Contains("Loading as installed from DataCollector.dll, type Alvovio.Help.DC.BeforeProductPlugins running method Load", log);
                // each product found is written with the status it reported
                foreach (var plugin in plugins)
                    Assert.Equal(plugin.IsInstalled, SdProd.Lookup(db, plugin.ShortName).Status == ProductStatus.Installed);
            }
        }

        [Fact]
        public void TheUisLoaderLoadsEachFilePluginsXmlListsAndRegistersItsProducts()
        {
            var registered = new Dictionary<string, IProductPlugin>(PelnoFenucts.Current.Plugins);
            PelnoFenucts.Current.Plugins.Clear();
            try
            {
                // as the UI's plug-in loader calls it
                var loader = new Alvovio.Diag.Framework.AppPlugins(BrileRo.Current);
                int total = 0, loaded = 0;
                loader.NewMessage += (type, count) => { if (type == Alvovio.Diag.Framework.AppPlugins.MessageType.Total) total = count; else loaded = count; };
                loader.Load(false);

                // one step per listed file, and the last one
                var files = System.Xml.Linq.XDocument.Load(Path.Combine(_BinDir, "plugins.xml")).Descendants("Plugin").Select(e => e.Value).ToList();
                Assert.Equal(files.Count + 1, total);
                Assert.Equal(total, loaded);
                // the products of the files that are here, by their short names
                var products = files.Where(f => File.Exists(Path.Combine(_BinDir, f)))
                    .SelectMany(f => Assembly.LoadFrom(Path.Combine(_BinDir, f)).GetTypes())
                    .Where(t => !t.IsAbstract && typeof(IProductPlugin).IsAssignableFrom(t)).Select(t => t.FullName);
                Assert.Equal(products.OrderBy(n => n), BrileRo.Current.ProductPlugins.Values.Select(p => p.GetType().FullName).OrderBy(n => n));
            }
            finally
            {
                PelnoFenucts.Current.Plugins.Clear();
                foreach (var product in registered)
                    PelnoFenucts.Current.Plugins.Add(product.Key, product.Value);
            }
        }

        class Product : LicensedProductWrite
        {
            public override ProductType Type { get; set; }
            public override bool IsDisplayed { get; set; }
            public override string Name { get; set; }
            public override string ShortName { get; set; }
            public override ObjectName Source { get; set; }
            public override Assembly Assembly { get { return GetType().Assembly; } }
            public override List<string> ProductFileXml { get { return new List<string>(); } }
            public override Dictionary<string, SdVersion> LicenseFeatures { get { return new Dictionary<string, SdVersion>(); } }
            public override List<MeterCount> GetMeterCounts(List<License> licenses) { return new List<MeterCount>(); }
            // the key's name says what it is
            protected override LicenseType ClassifyKey(License license) { return (LicenseType)Enum.Parse(typeof(LicenseType), license.LicenseName); }
        }

        [Fact]
        public void LoadWritesTheProductRowThatTheScansHangOn()
        {
            // as AppPlugins starts and loads a product type
            var product = new Product { ShortName = "TestProd", Name = "TestProd_LT", IsDisplayed = true, Source = new ObjectName(), Status = ProductStatus.Installed, Version = "12.1.2" };
            product.Init(new ObjectName());
            product.Load(new ObjectName());

            using (Db db = UserSdb.Current.OpenDb())
            {
                SdProd row = SdProd.Lookup(db, "TestProd");
                Assert.Equal(ProductStatus.Installed, row.Status);
                Assert.Equal("12.1.2", row.Version);
                Assert.NotEqual(0, product.RowId);
                Assert.Equal(product.RowId, row.RowId);
            }
        }

        [Fact]
        public void AnInstalledProductCountsOnlyWithARecognisedVersion()
        {
            var product = new Product { Status = ProductStatus.Installed };
            Assert.False(product.IsInstalled);

            product.Version = "12.1.6867.6400";
            Assert.True(product.IsInstalled);
            Assert.Equal("12.1.6867.6400", product.InstalledVersion.ToString());

            product.Version = "";
            Assert.False(product.IsInstalled);
            product.Status = ProductStatus.NotInstalled;
            product.Version = "12.1";
            Assert.False(product.IsInstalled);
        }

        static License Key(LicenseType type, int days)
        {
            return new License { LicenseName = type.ToString(), SerialNumber = "S", StartDate = DateTime.Today, Expiry = DateTime.Today.AddDays(days) };
        }

        [Fact]
        public void TheStrongestNonMaintenanceKeyGivesTheLicenseType()
        {
            var product = new Product();
            int days;

            Assert.Equal(LicenseType.Eval, product.GetLicenseType(new[] { Key(LicenseType.DemoProd, 90), Key(LicenseType.Eval, 30), Key(LicenseType.Offline, 60), Key(LicenseType.Maintenance, 365) }, out days));
            Assert.Equal(30, days);
            Assert.Equal(LicenseType.Offline, product.GetLicenseType(new[] { Key(LicenseType.DemoProd, 90), Key(LicenseType.Offline, 60), Key(LicenseType.Offline, 45) }, out days));
            Assert.Equal(60, days);
            Assert.Equal(LicenseType.Maintenance, product.GetLicenseType(new[] { Key(LicenseType.Full, 365), Key(LicenseType.Trial, 10) }, out days));
            Assert.Equal(0, days);
            Assert.Equal(LicenseType.None, product.GetLicenseType(new[] { Key(LicenseType.Trial, 10) }, out days));
        }
    }
}
