/*
 * Detects the Endpoint Encryption management server through its registry key and records what it
 * finds in the diagnostic database. OnInit must run first: it reads the install location and build
 * from the key, derives the log directories, reads file versions and sets Status. CollectProduct
 * then reads those fields. When the product is installed, it writes product variables, registry
 * values, directory mappings and a summary flow document, and it adds the shared SEE resources in
 * every case.
 */
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System;
using System.Reflection;
using System.IO;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    internal class SeeServer : SEE.SeeProduct
    {
        /// <summary>
        /// The short name is the text of the enum member, and it keys every product variable
        /// written below.
        /// </summary>
        internal static string ProductShortName = SdProd.ProductShortName.SeeServer.ToString();
        internal const string ProductName = "SeeServer_LT";

        /// <summary>
        /// SeeServerInfo opens the same key, so both classes read one source of registry values.
        /// </summary>
        private const string BaseKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Endpoint Encryption\managementserver";
        private const string BaseScriptsPath = "Alvovio.Diag.Products.Server.Scripts.";
        /// <summary>
        /// Prefix for embedded resource names; CollectProduct appends "INFO_SeeServer.xaml" to it
        /// to load the summary flow document.
        /// </summary>
        private const string BaseCollectorScriptsPath = "Alvovio.Diag.Products.Server.Collectors.Information.";

        public override string Name
        {
            get { return ProductName; }
            // Assignments are discarded, so the name always stays ProductName.
            set {}
        }

        /// <summary>
        /// Like Name, the short name is fixed and its setter ignores the value.
        /// </summary>
        public override string ShortName
        {
            get { return ProductShortName; }
            set {}
        }

        public override List<string> ProductFileXml
        {
            // A new list is built on every read, so callers may change it without affecting later
            // reads.
            get { return new List<string> { "SeeServer.xml" }; }
        }

        /// <summary>
        /// File names are relative to the Services folder under the install location, as passed to
        /// SetVersionInfo in OnInit.
        /// </summary>
        private static readonly List<string> _VersionFiles = new List<string>
        {
            "Alvovio.Endpoint.Encryption.Configuration.dll"
        };

        /// <summary>
        /// Filled only by a successful OnInit; until then these fields are null.
        /// </summary>
        private string InstallLocation;
        private string ServiceLogsDir;
        private string IISLogsDir;
        private string ProductBuild;

        /// <summary>
        /// SEE.Version.List builds a fresh table on every read, tagged with this product's short
        /// and long names.
        /// </summary>
        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get { return SEE.Version.List(ProductShortName, ProductName); }
        }

        protected override ICollection<SdSecurityAdvisory> SecurityAdvisories
        {
            get{ return SEE.SecurityAdvisories.List(ShortName); }
        }

        /// <summary>
        /// Decides Status from the registry alone. A missing key and any exception both give
        /// NotInstalled.
        /// </summary>
        public override void OnInit()
        {
            try
            {
                using (RegKey regKey = RegKey.Open(BaseKey, SystemView.CurrentSystem))
                {
                    // Open gives null here when the key does not exist, which counts as not
                    // installed rather than as an error.
                    if (regKey == null)
                    {
                        Status = ProductStatus.NotInstalled;
                        return;
                    }

                    // A missing value gives an empty string, and ServiceLogsDir is then just
                    // "\Services\Logs".
                    InstallLocation = regKey.GetStringValue("InstallLocation", string.Empty);
                    ServiceLogsDir = InstallLocation + @"\Services\Logs";
                    // Not tied to the install location. With SystemDrive "C:" this expands to
                    // "C:\Inetpub\logs".
                    IISLogsDir = Environment.ExpandEnvironmentVariables(@"%SystemDrive%\Inetpub\logs");
                    ProductBuild = regKey.GetStringValue("ProductBuild", "");

                    // Reads version details from the listed files in InstallLocation\Services.
                    SetVersionInfo(Path.Combine(InstallLocation, "Services"), _VersionFiles);

                    Status = ProductStatus.Installed;
                }
            }
            catch (Exception e)
            {
                // The exception is reported with the database handle, then detection falls back to
                // NotInstalled.
                e.ReportToAlvovio(Db);
                Status = ProductStatus.NotInstalled;   
            }
        }

        public override void CollectProduct()
        {
            // Runs before the install check, so the product's rid info is recorded even when it is
            // not installed.
            SetRidInfo(Status, ProductShortName, ProductName);

            if (IsInstalled)
            {
                // Product vars
                new SdProdVar(ProductShortName, "InstallLocation", SdProdVarTbl.ValueType.String, InstallLocation).Write(Db);
                new SdProdVar(ProductShortName, "ProductVersion", SdProdVarTbl.ValueType.String, Version).Write(Db);
                new SdProdVar(ProductShortName, "ProductBuild", SdProdVarTbl.ValueType.String, ProductBuild).Write(Db);

                // Register vars
                StRegValue installDir = StRegValue.CollectValueOf(Db, BaseKey, "InstallLocation", SystemView.CurrentSystem);
                // The two log directories are mapped only under this condition, even though they
                // come from the fields set in OnInit.
                if (installDir.IsPresent())
                {
                    // SeeServerInfo later looks up the path by this same name,
                    // "SeeServerInstallationDir".
                    MapDir(SystemView.CurrentSystem, installDir.Value, "SeeServerInstallationDir");
                    MapDir(SystemView.CurrentSystem, ServiceLogsDir, "SeeServerServicesLogsDir");
                    MapDir(SystemView.CurrentSystem, IISLogsDir, "IISLogsDir");
                }
                // Called only to record the registry values in the database; the returned objects
                // are not used.
                StRegValue.CollectValueOf(Db, BaseKey, "ProductBuild", SystemView.CurrentSystem);
                StRegValue.CollectValueOf(Db, BaseKey, "ProductVersion", SystemView.CurrentSystem);

                // Flow Doc
                new FlowDoc("SeeServerSummary", SdResource.GetString(Assembly.GetExecutingAssembly(), string.Concat(BaseCollectorScriptsPath, "INFO_SeeServer.xaml")), new ObjectName(), ProductShortName).Write(Db);
            }

            // Outside the install check, so the SEE resources are added on every call.
            SEE.Resources.Add(Db);
        }
    }
}
