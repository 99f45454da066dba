namespace Alvovio.Diag.Products
{
    using System.Collections.Generic;
    using System.Reflection;
    using Framework;
    using Framework.Win;
    using Help;
    using SEE;
    using SEE.Client;

    internal class SeeClient : SeeProduct
    {
        private const string BaseKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Encryption Anywhere";

        internal const string ProductName = "SeeClient_LT";
        internal const string SeeClientNamespace = "Alvovio.Diag.Products.Client.";

        private static readonly List<string> _VersionFiles = new List<string>
        { "SEEMAUIApp.exe", "GECommunication.dll", "MEWrapper.dll", "SeemaAppUtilities.dll", "EAFFRCliDB.dll", "strtbl.dll"
        };

        private string _FrameworkInstallDir;

        internal static string ProductShortName = Tables.SdProd.ProductShortName.SeeClient.ToString();

        internal static string FrameworkPath = string.Concat(ProductShortName, ".FrameworkPath");

        internal static string HardDiskPath = string.Concat(ProductShortName, ".HardDiskPath");

        internal static string RemovableStoragePath = string.Concat(ProductShortName, ".RemovableStoragePath");

        internal static string EventLogDbDir = string.Concat(ProductShortName, ".EventLogDbDir");

        internal static string TechLogsDir = string.Concat(ProductShortName, ".TechLogsDir");

        public override string Name
        {
            get { return ProductName; }
            set { }
        }

        public override string ShortName
        {
            get { return ProductShortName; }
            set { }
        }

        public override List<string> ProductFileXml
        {
            get
            {
                return new List<string>
                {
                    "SeeClient.xml"
                };
            }
        }

        protected override ICollection<Tables.SdProdVersion> RecognizedVersions
        {
            get { return SEE.Version.List(ProductShortName, ProductName); }
        }

        protected override ICollection<Tables.SdSecurityAdvisory> SecurityAdvisories
        {
            get { return SEE.SecurityAdvisories.List(ShortName); }
        }

        public override void OnInit()
        {
            try
            {
                using (RegKey key = RegKey.Open(string.Format(@"{0}\Framework", BaseKey)))
                {
                    if (key == null)
                    {
                        Status = Database.ProductStatus.NotInstalled;
                        return;
                    }

                    Status = Database.ProductStatus.InstallComplete;
                    _FrameworkInstallDir = key.GetStringValue("installDir");
                    SetVersionInfo(_FrameworkInstallDir, _VersionFiles);
                }
            }
            catch (System.Exception e)
            {
                e.ReportToAlvovio(Db);
                Status = Database.ProductStatus.NotInstalled;
            }
        }

        public override void CollectProduct()
        {
            SetRidInfo(Status, ProductShortName, ProductName);
            Resources.Add(Db);

            if (Status != Database.ProductStatus.InstallComplete)
            {
                return;
            }

            Dictionary<Component, SeeLib.MapDirPath> map = new Dictionary<Component, SeeLib.MapDirPath>
            {
                { Component.Framework, new SeeLib.MapDirPath("Framework", FrameworkPath, "AgentInstallStatus") },
                { Component.HardDisk, new SeeLib.MapDirPath("Hard Disk", HardDiskPath, "HardDiskInstallStatus") },
                { Component.RemovableStorage, new SeeLib.MapDirPath("Removable Storage", RemovableStoragePath, "RemovableInstallStatus") }
            };

            SeeLib.SetComponentPaths(this, map, BaseKey, ProductShortName);

            SeeLib.SetLogPaths(this, BaseKey, "EventLogDbDir", EventLogDbDir);
            SeeLib.SetLogPaths(this, BaseKey, "TechLogsDir", TechLogsDir);
            new Tables.FlowDoc("SeeClientSummary",
                Framework.SdResource.GetString(Assembly.GetExecutingAssembly(), string.Format(@"{0}Reports.Information.INFO_SeeClient.xaml", SeeClientNamespace)),
                new ObjectName(), ProductShortName).Write(Db);
        }
    }
}
