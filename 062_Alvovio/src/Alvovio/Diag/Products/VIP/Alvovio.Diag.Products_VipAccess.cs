/*
 * Describes one desktop product to the diagnostics framework. OnInit reads the install folder from
 * the registry and sets Version and Status from the service executable's file version.
 * CollectProduct writes product variables, install info, file info, a summary document and help
 * links to Db. ReadProduct later reads the stored install info back from Db. The VIP namespace
 * holds the version classes used to rate builds, and GetVipServices names the one Windows service
 * the collector checks.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;

using Alvovio.Help.DC;

using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products.VIP;
using Alvovio.Diag.Tables;
using Alvovio.Help;


namespace Alvovio.Diag.Products.VIP
{
    /// <summary>
    /// Each subclass only fixes the version status, so a build is rated current, supported or end
    /// of life by the class used in RecognizedVersions.
    /// </summary>
    internal abstract class VipVersion : SdProdVersion
    {
        protected VipVersion(string version, string sfdcVersion, SdProdVersionTbl.VersionStatus status)
            : base(VipAccess.ProductShortName, version, VipAccess.ProductName, status)
        {
            SfdcProduct = "VIP Access for Desktop";
            SfdcVersion = sfdcVersion;
        }

    }
    internal sealed class VipCurrent : VipVersion
    {
        public VipCurrent(string version, string sfdcVersion)
            : base(version, sfdcVersion, SdProdVersionTbl.VersionStatus.Current)
        {
        }
    }
    internal sealed class VipSupported : VipVersion
    {
        public VipSupported(string version, string sfdcVersion)
            : base(version, sfdcVersion, SdProdVersionTbl.VersionStatus.Supported)
        {
        }
    }
    internal sealed class VipEol : VipVersion
    {
        public VipEol(string version, string sfdcVersion)
            : base(version, sfdcVersion, SdProdVersionTbl.VersionStatus.EndOfLife)
        {
        }
    }
}

namespace Alvovio.Diag.Products
{
    public class VipAccess : ProductWrite
    {
        public const string ProductName = "VIP Access Desktop";
        public const string LatestMajorVersion = "2.1";

        public override ProductBrand Brand
        {
            get
            {
                return ProductBrand.Valmebex;
            }
        }
        /// <summary>
        /// This is the enum member's name as a string, "VipAccessDesktop", and it is shared as the
        /// short name by the reports and by VipAccessCommonInfo.
        /// </summary>
        public static string ProductShortName { get { return Tables.SdProd.ProductShortName.VipAccessDesktop.ToString(); } }
        public override string Name { get { return ProductName; } set { } }
        public override string ShortName { get { return ProductShortName; } set { } }
        public override ProductType Type { get { return ProductType.local; } set { } }
        public override bool IsDisplayed { get { return true; } set { } }
        public override List<string> ProductFileXml { get { return new List<string>() { "VipAccess.xml" }; } }
        public override Assembly Assembly { get { return Assembly.GetExecutingAssembly(); } }
        public override ObjectName Source { get { return new ObjectName (); } set { } }
        /// <summary>
        /// Each get builds a new list with one current build and the rest supported. The second
        /// argument groups builds under a shorter version: the 2.1.x builds use LatestMajorVersion
        /// ("2.1"), and all 2.0.x builds map to "2.0.6".
        /// </summary>
        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get
            {
                return new List<SdProdVersion>()
                {
                    new VipCurrent("2.2.1.13", @"2.2.1"),
                    new VipSupported("2.2.0.46", @"2.2"),
		    new VipSupported("2.1.1.34", LatestMajorVersion),
		    new VipSupported("2.1.0.139", LatestMajorVersion),
		    new VipSupported("2.0.5.13", "2.0.6"),
		    new VipSupported("2.0.5.11", "2.0.6"),
		    new VipSupported("2.0.4.34", "2.0.6"),
		    new VipSupported("2.0.3.64", "2.0.6"),
		    new VipSupported("2.0.2.141", "2.0.6"),
		    new VipSupported("2.0.2.140", "2.0.6"),
		    new VipSupported("2.0.2.139", "2.0.6"),
		    new VipSupported("2.0.2.138", "2.0.6"),
		    new VipSupported("2.0.1.91", "2.0.6"),
                };
            }
        }

        /// <summary>
        /// Set by CollectProductInfo during collection or by ReadProduct from stored data. It stays
        /// null if neither one succeeds.
        /// </summary>
        VipAccessCommonInfo _VipAccessCommonInfo;
        /// <summary>
        /// Only OnInit uses this field, and it is read straight from the registry and unquoted
        /// there.
        /// </summary>
        private string _installed_path;

        public override void OnInit()
        {
            try
            {
                using (RegKey regKey = RegKey.Open(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\VIP Access Client", SystemView.Field32))
                {
                    _installed_path = regKey.GetStringValue("InstalledPath", "");

                    if (!string.IsNullOrEmpty(_installed_path))
                    {
                        _installed_path = Framework.WinApi.Path.UnquoteSpaces(_installed_path);

                        // A length of 3 or less rules out empty values and bare drive roots such
                        // as "C:\". When the path or the executable is missing, Status is left as
                        // it was.
                        if (_installed_path.Length > 3 &&
                            Directory.Exists(_installed_path))
                        {
                            string filePath = Path.Combine(_installed_path, "VIPAppService.exe");
                            if (File.Exists(filePath))
                            {
                                FileVersionInfo systemFileVersionInfo = FileVersionInfo.GetVersionInfo(filePath);

                                Version = systemFileVersionInfo.FileVersion;
                                Status = ProductStatus.Known;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any registry or file error, such as a missing key, marks the product as a
                // problem and does not stop the scan.
                Status = ProductStatus.Problem;
            }
        }

        /// <summary>
        /// The order matters: CollectProductInfo must run before SetVersion, because SetVersion
        /// builds its file path from _VipAccessCommonInfo.ProductPath.
        /// </summary>
        public override void CollectProduct()
        {
            new SdProdVar(ShortName, ShortName, SdProdVarTbl.ValueType.Class, VipAccess.ProductName).Write(Db);

            DbVar.Set(Db, ShortName, ShortName, new ObjectName(this));

            CollectProductInfo();

            SetRIDs();

            // Version, install info and the summary document are written only when the product is
            // installed. The help links below are written either way.
            if (IsInstalled)
            {
                SetVersion();
                SetFlowDoc();

                _VipAccessCommonInfo.Write(Db);

                new FlowDoc(
                    "VipAccessSummary",
                    SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.InfoVipAccess.xaml"), new ObjectName(), ProductShortName).Write(Db);
            }

            // Both links use the short name plus ".0" and the brand's numeric value, and differ
            // only in their key.
            new BrileRoLink(BrileRoLink.Key.ProductsHelp,
                VipAccess.ProductName, ProductShortName + ".0", (int)this.Brand).Write(Db);
            new BrileRoLink(BrileRoLink.Key.VersionsHelp,
                VipAccess.ProductName, ProductShortName + ".0", (int)this.Brand).Write(Db);
        }

        void SetRIDs()
        {
            RId = 64812;
            RVersion = 62479;
        }

        /// <summary>
        /// Errors from the lookup are swallowed, so reading an incomplete database still reaches
        /// SetRIDs.
        /// </summary>
        public override void ReadProduct()
        {
            try
            {
                _VipAccessCommonInfo = VipAccessCommonInfo.Lookup(Db, App.Current.ExecutionDir);
            }
            catch
            {
            }

            SetRIDs();
        }
        #region CollectProductInfo
        /// <summary>
        /// Install info is created only when the registry path points to a folder that is present.
        /// MapDir records that folder under the name built by GetMapStringName. Any exception
        /// leaves _VipAccessCommonInfo unset.
        /// </summary>
        private void CollectProductInfo()
        {
            try
            {
                IDirectoryInfo oVipAccessPath = Os.DirectoryInfo.LookupFromRegistryValue(Db,
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\VIP Access Client",
                    @"InstalledPath", SystemView.Field32);

                if (FsObject.IsPresent(oVipAccessPath))
                {
                    _VipAccessCommonInfo = new VipAccessCommonInfo();
                    _VipAccessCommonInfo.ProductPath = oVipAccessPath.NativePath;
                    MapDir(SystemView.Field32, oVipAccessPath.NativePath, VipAccessCommonInfo.GetMapStringName(VipAccessCommonInfo.MapNames.RegProductPath));
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Records file details of the service executable inside the collected product folder into
        /// Db.
        /// </summary>
        void SetVersion()
        {
            FileInfoCollector fileInfoCollector = new FileInfoCollector(Db);
            fileInfoCollector.CollectFileInfo(Path.Combine(_VipAccessCommonInfo.ProductPath, "VIPAppService.exe"), SystemView.Field32);
        }

        void SetFlowDoc()
        {
            ProductStatus productStatus = Status;
        }
    }

    #region Services
    /// <summary>
    /// Run passes the service list to ScServices under the name "VipServices" and always returns
    /// Success, whatever the service check finds.
    /// </summary>
    public class GetVipServices : Framework.Collector
    {
        public override SdCmdTbl.Status Run()
        {
            ScServices scServices = new ScServices(Services);
            scServices.DirectCmd(new ObjectName(), "VipServices", null);

            return SdCmdTbl.Status.Success;
        }
        /// <summary>
        /// Builds a new list on every access, holding one entry for the auto-start service
        /// "VIPAppService".
        /// </summary>
        internal static List<ScService> Services
        {
            get
            {
                List<ScService> _services = new List<ScService>();
                _services.Add(new ScService("VIPAppService", ScService.StartMode.Auto, ScService.ExitCodes.Ok, true, true, true, null));
                return _services;
            }
        }
    }
    #endregion
}
