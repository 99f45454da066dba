namespace Alvovio.Diag.Products
{
    using System.Collections.Generic;
    using System.Reflection;
    using Framework;
    using Framework.Win;
    using Help;
    using SEE;
    using Tables;

    internal class SeeConsole : SeeProduct
    {
        private const string BaseKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Encryption Anywhere Management Console";

        internal const string ProductName = "SeeConsole_LT";
        internal const string SeeConsoleNamespace = "Alvovio.Diag.Products.Console.";

        internal static string ProductShortName = SdProd.ProductShortName.SeeConsole.ToString();

        internal static string AutologonPath = ProductShortName + ".AutologonPath";

        internal static string BitLockerPath = ProductShortName + ".BitLockerPath";

        internal static string FrameworkPath = ProductShortName + ".FrameworkPath";

        internal static string LoginPasswordPath = ProductShortName + ".LoginPasswordPath";

        internal static string HardDiskPath = ProductShortName + ".HardDiskPath";

        internal static string MacEncrPath = ProductShortName + ".MacEncrPath";

        internal static string OTPPath = ProductShortName + ".OTPPath";

        internal static string RemovableStoragePath = ProductShortName + ".RemovableStoragePath";

        internal static string EventLogDbDir = ProductShortName + ".EventLogDbDir";

        internal static string TechLogsDir = ProductShortName + ".TechLogsDir";

        private static readonly List<string> _VersionFiles = new List<string>
        { "EAECC.dll"
        };

        private string _FrameworkInstallDir;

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
                    "SeeConsole.xml"
                };
            }
        }

        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get { return SEE.Version.List(ProductShortName, ProductName); }
        }

        protected override ICollection<SdSecurityAdvisory> SecurityAdvisories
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
                { Component.Autologon, new SeeLib.MapDirPath("Autologon", AutologonPath, "AutologonInstallStatus") }
                , { Component.BitLocker, new SeeLib.MapDirPath("BitLocker", BitLockerPath, "BitLockerInstallStatus") }
                , { Component.Framework, new SeeLib.MapDirPath("Framework", FrameworkPath, "AgentInstallStatus") }
                , { Component.HardDisk, new SeeLib.MapDirPath("Hard Disk", HardDiskPath, "HardDiskInstallStatus") }
                , { Component.LoginPassword, new SeeLib.MapDirPath("Login Password", LoginPasswordPath, "LoginPasswordInstallStatus") }
                , { Component.MacEncr, new SeeLib.MapDirPath("MacEncr", MacEncrPath, "MacEncrInstallStatus") }
                , { Component.HelpDeskProgram, new SeeLib.MapDirPath("OTP", OTPPath, "OTPInstallStatus") }
                , { Component.RemovableStorage, new SeeLib.MapDirPath("Removable Storage", RemovableStoragePath, "RemovableInstallStatus") }
            };

            SeeLib.SetComponentPaths(this, map, BaseKey, ProductShortName);

            SeeLib.SetLogPaths(this, BaseKey, "EventLogDbDir", EventLogDbDir);
            SeeLib.SetLogPaths(this, BaseKey, "TechLogsDir", TechLogsDir);

            new FlowDoc("SeeConsoleSummary",
                Framework.SdResource.GetString(Assembly.GetExecutingAssembly(), string.Format(@"{0}Reports.Information.INFO_SeeConsole.xaml", SeeConsoleNamespace)),
                new ObjectName(), ProductShortName).Write(Db);
        }
    }
}
