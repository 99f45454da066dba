using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The server product plug-in EPConsole.dll: its product XML and scan scripts.
    /// </summary>
    public class EPConsoleTests : IDisposable
    {
        class ConsoleUiProperties : UiProperties
        {
            public ConsoleUiProperties() { Current = this; }
        }

        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-epconsole-" + Guid.NewGuid().ToString("N"));
        private DbFile _Sdb;

        public void Dispose()
        {
            if (_Sdb != null)
                TestSession.End(_Sdb, _Dir);
            else if (UiProperties.Current != null)
                UiProperties.Current.Dispose();
            typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null); // the next test runs without this App
            SdFactory.ClearTypes(TranslationContext.Sdb); // nor the collectors a test registered
        }

        [Fact]
        public void AnInstalledConsoleIsListedForDebugLoggingAsItOffersItsDebugOptions()
        {
            // the scan wizard lists a product for debug logging, and -DebugLogging* sets it, only when it says HasDebugLogging
            IProductPlugin installed = new EPConsole { Status = ProductStatus.Installed, Version = "14.3.558.0000" };
            Assert.True(installed.HasAdvancedDebugOptions);
            Assert.True(installed.HasDebugLogging);
            IProductPlugin absent = new EPConsole { Status = ProductStatus.NotInstalled, Version = "14.3.558.0000" };
            Assert.False(absent.HasDebugLogging);
        }

        [Fact]
        public void AClickOnTheConsolesProactiveServiceEntryShowsItsFailureToTheUser()
        {
            new ConsoleUiProperties();
            // the entry EpConsoleToolsMenu adds to the Proactive Service menu; EPConsoleUi3.dll holds no EpConsolePsMenuItem
            var entry = new Ui3MenuItem(EPConsole.ProductShortName, "EPConsoleUi3.dll", "Alvovio.Diag.Products.EpConsolePsMenuItem",
                new CustomMenuItem { LTID = EPConsole.ProductName });
            SdMessageBox.IsDisplayedByConsole = true; // the user's message box, written to the console
            var shown = new StringWriter();
            var console = Console.Out;
            Console.SetOut(shown);
            try { entry.RunAction(EPConsole.ProductName); }
            finally { Console.SetOut(console); }
            Assert.NotEqual("", shown.ToString().Trim());
        }

        /// <summary>
        /// A standard data collection runs the console's support data and no check; common issues runs its health
        /// checks (no installation check) with the web server collector its IIS checks read, and the console services
        /// report is critical where its services are missing.
        /// </summary>
        [Fact]
        public void EachModeRunsItsScansAndCommonIssuesChecksTheConsolesServices()
        {
            _Sdb = TestSession.Start(_Dir);
            var product = new EPConsole();
            Assert.Equal(new[] { ProdScan.CategoryType.ForSupport }, TestSession.Scan(_Sdb, product, ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport));
            Assert.Equal(new[] { ProdScan.CategoryType.ForSupport, ProdScan.CategoryType.HealthCheck }, TestSession.Scan(_Sdb, product, ProdScan.CategoryType.HealthCheck, ProdScan.CategoryType.BestPractice));
            using (var db = _Sdb.OpenDb())
                Assert.Equal(Alvovio.Diag.Tables.SdRptTbl.StatusType.Critical, TableRow<Alvovio.Diag.Tables.SdRpt, Alvovio.Diag.Tables.SdRptTbl>.LookupList(db, new SqlWhere())
                    .Single(r => r.Title.Contains("EPConsole_Report_ConsoleServices_Title_Error_LT")).Status);
            using (var db = _Sdb.OpenDb()) // its three scripts run it once
                Assert.Single(Sql.ExecuteRows(db, "select RunStatusI from SdCmdTbl where Source_LTH like '%.ScIIS'").Rows.Cast<DataRow>());
            using (var db = _Sdb.OpenDb()) // the registry values RHC_IEESC and RHC_ConsoleSecurityAdvisories read
                Assert.Equal(new[] { "Alvovio.Diag.Os.ScRegValues.EPConsole_Health", "Alvovio.Diag.Os.ScRegValues.EPConsole_ProductStatus" },
                    Sql.ExecuteRows(db, "select Source_LTH from SdCmdTbl where Source_LTH like '%.ScRegValues.%' order by Source_LTH").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            using (var db = _Sdb.OpenDb()) // the service permissions check's file items
                Assert.Single(Sql.ExecuteRows(db, "select RunStatusI from SdCmdTbl where Source_LTH like '%.ScFilePermissions.EPConsole_Health'").Rows.Cast<DataRow>());
            using (var db = _Sdb.OpenDb()) // the accounts holding each right, which RHC_ServicePermissions and RHC_IISStatus read
                Assert.Single(Sql.ExecuteRows(db, "select RunStatusI from SdCmdTbl where Source_LTH like '%.ScLsaUserRights'").Rows.Cast<DataRow>());
        }

        /// <summary>
        /// The health script's service permissions check reads each installed service's image file item
        /// (&lt;service&gt;_info) as a collected file and the accounts its permissions name: semsrv stored, with an image
        /// file whose permissions do not name NT SERVICE\semsrv, gives its error result. The script is EPConsole.dll's
        /// own, run from a file (as the engine reads a script the assembly lacks) with the image file named where
        /// Windows reads it from the service's ImagePath in the registry.
        /// </summary>
        [Fact]
        public void HealthScanJudgesTheAccountsOnAStoredServicesImageFile()
        {
            _Sdb = TestSession.Start(_Dir);
            _Sdb.Settings.Write(_Sdb); // as SdbFile.CreateNew stores a new session's platform
            SdFactory.RegisterAllInterfaces(UiProperties.Current); // as the console's start
            new RegisterLinuxTypes().BackgroundRegister();
            new MinimalApp(); // the check reads the stored system from beside the program
            typeof(UiProperties).GetProperty(nameof(UiProperties.ExecutionDir)).SetValue(UiProperties.Current, AppDomain.CurrentDomain.BaseDirectory);
            string image = Path.Combine(_Dir, "semsvc.exe");
            File.WriteAllText(image, "");
            string script = Path.Combine(_Dir, "EPConsole_Health.xaml");
            using (var resource = new StreamReader(typeof(EPConsole).Assembly.GetManifestResourceStream("Alvovio.Diag.Products.Scripts.EPConsole_Health.xaml")))
                File.WriteAllText(script, resource.ReadToEnd().Replace(@"%HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\semsrv\ImagePath%"" ExpandBy=""RegForFile""", image + @""" ExpandBy=""None"""));
            using (var db = _Sdb.OpenDb())
            {
                new Alvovio.Diag.Tables.Service { ServiceName = "semsrv" }.Write(db);
                new Alvovio.Diag.Os.SdSystem { OsType = SdOs.OsType.Wi10_64, Architecture = SdOs.OsArchitecture.x64 }.Write(db);
            }
            TestSession.RunScript(_Sdb, "Missing.dll", script, ProdScan.CategoryType.HealthCheck);
            using (var db = _Sdb.OpenDb())
                Assert.Equal("EPConsole_RHC_ServicePermissions_Title_Error_LT", TableRow<Alvovio.Diag.Tables.SdRpt, Alvovio.Diag.Tables.SdRptTbl>.LookupList(db, new SqlWhere())
                    .Single(r => r.Title.StartsWith("EPConsole_RHC_ServicePermissions_")).Title);
        }

        /// <summary>
        /// The manager database as the queries see it: rows of basic_metadata (id, name, content XML).
        /// </summary>
        class ManagerDb : IEpSql
        {
            public string Sql;
            public bool IsSqlServer { get { return true; } }
            public bool IsCredentialsValid { get { return true; } }
            public bool IsTrustedAuth { get { return true; } }
            public DataTable ExecuteRows(string sql)
            {
                Sql = sql;
                var rows = new DataTable();
                rows.Columns.Add("id"); rows.Columns.Add("name"); rows.Columns.Add("xmlschema");
                rows.Rows.Add("P1", "Default", "<AgentPolicy><Settings Enabled=\"1\" /></AgentPolicy>");
                rows.Rows.Add("P2", "Broken", "<AgentPolicy>");
                return rows;
            }
        }

        /// <summary>
        /// The site metadata collection: its embedded query list loads, and a BasicMetadataQuery run by a
        /// DbQueryList writes one row per live object (DELETED = 0) whose XML parses, with the columns its paths
        /// name and the count of columns that differ from their LockedIf value.
        /// </summary>
        [Fact]
        public void MetadataQueriesWriteEachObjectsXmlValuesIntoTheSession()
        {
            Assert.Empty(DbQueryList.LoadFromXaml("EPConsole", "Alvovio.Diag.Products.Scripts.PSQueries.EPConsolePS_SEPM_XmlObjects.xaml").Queries);

            var query = new BasicMetadataQuery { ObjectType = "SemAgentPolicy", DestTableName = "SEPM_AgentPolicy", AddUnlockCountColumn = "Unlocked" };
            query.DataColumns.Add(new XmlDataColumn { Path = "/AgentPolicy/Settings", Attribute = "Enabled", LockedIf = "1" });
            var list = new DbQueryList();
            list.Queries.Add(query);
            var source = new ManagerDb();
            _Sdb = TestSession.Start(_Dir);
            using (var db = _Sdb.OpenDb())
            {
                list.RunQueries(source, db);
                list.RunQueries(source, db); // a second run replaces the rows
                DataTable rows = Sql.ExecuteRows(db, "SELECT ID, Name, Enabled FROM SEPM_AgentPolicy");
                DataRow row = Assert.Single(rows.Rows.Cast<DataRow>());
                Assert.Equal(new object[] { "P1", "Default", "1" }, row.ItemArray);
                // the one column holds its LockedIf value, so none is unlocked
                Assert.Equal(0L, Convert.ToInt64(Sql.ExecuteRows(db, "SELECT Unlocked FROM SEPM_AgentPolicy").Rows[0][0]));
            }
            Assert.Contains("[type] = 'SemAgentPolicy'", source.Sql);
            Assert.Contains("DELETED = 0", source.Sql); // the live objects
        }

        /// <summary>
        /// A saved report of a 12.1 small business console opens with its edition, which picks the small business RId.
        /// </summary>
        [Fact]
        public void ASavedSmallBusinessConsoleReopensWithItsEdition()
        {
            _Sdb = TestSession.Start(_Dir);
            try
            {
                using (var db = _Sdb.OpenDb())
                {
                    DbVar.Set<int>(db, "EPConsole.MajorRelease", (int)EPConsole.MajorRelease.SEP_12_1, new ObjectName());
                    DbVar.Set<string>(db, "EPConsole.Edition", "EPConsole_SmallBusinessEdition_LT");
                    EPConsole.Local.Read(new EPConsole { Db = db, Status = ProductStatus.Installed }); // as ReadProduct, before it picks the RId
                    Assert.Equal(EPConsole.Edition.SMALL_BUSINESS, EPConsole.Local.Edition);
                }
            }
            finally { EPConsole.Local = new EPConsole.EPConsoleInfo(); }
        }

        /// <summary>
        /// On Windows 2000 the port check counts the sockets on each configured port: one listening on 8443 is right,
        /// none on 9090 is an error.
        /// </summary>
        [Fact]
        public void AWindows2000PortCheckCountsTheSocketsOnEachPort()
        {
            Assert.Equal(Alvovio.Diag.Tables.SdRptTbl.StatusType.Error, RunPortCheck(db =>
            {
                new Alvovio.Diag.Os.SdSystem { OsType = SdOs.OsType.Windows2000, Architecture = SdOs.OsArchitecture.x86 }.Write(db);
                new Alvovio.Diag.Tables.SdProd { ShortName = "EPConsole", Name = "EPConsole", Version = "12.1.1000.157", Status = ProductStatus.Installed }.Write(db);
                new Alvovio.Diag.Tables.NetworkRow { Protocol = Alvovio.Diag.Tables.NetworkRowTbl.NetworkProtocol.TCP, TcpState = System.Net.NetworkInformation.TcpState.Listen, LocalPort = 8443, ProcessId = 7 }.Write(db);
                foreach (int port in new[] { 8443, 9090 })
                    new Alvovio.Diag.Tables.SEPMConfigPort { Product = "SEPM", PortName = "EPCCP_Console" + port, PortType = "TCP", PortSide = "LocalPort_LT",
                        PortState = "Listen_LT", OwningExe = "SemSvc.exe", Port = port }.Write(db);
            }));
        }

        /// <summary>
        /// Runs the console's port check (RHC_ConfigPorts) through a health check script on a session holding what
        /// store writes; gives the report's status.
        /// </summary>
        private Alvovio.Diag.Tables.SdRptTbl.StatusType RunPortCheck(Action<Db> store)
        {
            _Sdb = TestSession.Start(_Dir);
            SdFactory.ClearInstance<IUiProperties>(null); // not an earlier test's
            SdFactory.Register<IUiProperties>(UiProperties.Current);
            new MinimalApp();
            typeof(UiProperties).GetProperty(nameof(UiProperties.ExecutionDir)).SetValue(UiProperties.Current, AppDomain.CurrentDomain.BaseDirectory);
            string script = Path.Combine(_Dir, "EPConsole_Config.xaml");
            File.WriteAllText(script, @"<Script xmlns=""clr-namespace:Alvovio.Diag.Framework;assembly=ScriptEngine"" xmlns:p=""clr-namespace:Alvovio.Diag.Products;assembly=EPConsole"">
  <Script.Reporters><p:RHC_ConfigPorts /></Script.Reporters></Script>");
            using (var db = _Sdb.OpenDb())
                store(db);
            try { TestSession.RunScript(_Sdb, "Missing.dll", script, ProdScan.CategoryType.HealthCheck); }
            finally { SdFactory.ClearInstance<IUiProperties>(null); }
            using (var db = _Sdb.OpenDb())
                return TableRow<Alvovio.Diag.Tables.SdRpt, Alvovio.Diag.Tables.SdRptTbl>.LookupList(db, new SqlWhere()).Single(r => r.Title.Contains("RHC_ConfigPorts")).Status;
        }

        /// <summary>
        /// Runs the console's port check on a console of the given version whose web server port (8014, System's, as
        /// EPConsoleConfigPort.SEPM11MR3 lists it) System listens on, after what fill stores; gives the report's status.
        /// </summary>
        private Alvovio.Diag.Tables.SdRptTbl.StatusType CheckPorts(string version, Action<Db> fill)
        {
            return RunPortCheck(db =>
            {
                new Alvovio.Diag.Os.SdSystem { OsType = SdOs.OsType.Wi10_64, Architecture = SdOs.OsArchitecture.x64 }.Write(db);
                new Alvovio.Diag.Tables.SdProd { ShortName = "EPConsole", Name = "EPConsole", Version = version, Status = ProductStatus.Installed }.Write(db);
                new Alvovio.Diag.Tables.SEPMConfigPort { Product = "SEPM", PortName = "IIS", PortType = "TCP", PortSide = "LocalPort_LT",
                    PortState = "Listen_LT", OwningExe = "System", Port = 8014, UseType = Alvovio.Diag.Tables.SEPMConfigPortsTbl.UseType.Used }.Write(db);
                new Alvovio.Diag.Tables.Process { ProcessId = 4, Name = "System" }.Write(db);
                new Alvovio.Diag.Tables.NetworkRow { Protocol = Alvovio.Diag.Tables.NetworkRowTbl.NetworkProtocol.TCP, TcpState = System.Net.NetworkInformation.TcpState.Listen, LocalPort = 8014, ProcessId = 4 }.Write(db);
                fill(db);
            });
        }

        /// <summary>
        /// A console port that System owns (the web server's) is right when System listens on it.
        /// </summary>
        [Fact]
        public void APortThatSystemOwnsIsRightWhenSystemListensOnIt()
        {
            Assert.Equal(Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok, CheckPorts("12.1.1000.157", db => { }));
        }

        /// <summary>
        /// An 11.x console's web server port is checked against the web site in its Inetpub folder as well: a site
        /// bound to port 80 while the console is configured for 8014 is an error.
        /// </summary>
        [Fact]
        public void AWebSiteBoundToAnotherPortThanTheConsolesIsAnError()
        {
            Assert.Equal(Alvovio.Diag.Tables.SdRptTbl.StatusType.Error, CheckPorts("11.0.6005.562", db =>
            {
                var dir = new Sql<Alvovio.Diag.Tables.FsDirectories>(db);
                dir.AddField(Alvovio.Diag.Tables.FsDirectories.UID, 5L);
                dir.AddField(Alvovio.Diag.Tables.FsDirectories.Path_LTH, @"C:\Program Files\SEPM");
                dir.Insert();
                new Alvovio.Diag.Tables.FsRegMap("EPConsole.Folder.TargetDir", 5L, Alvovio.Diag.Tables.FsRegMapTbl.LinkType.Dir, SystemView.WOW, "EPConsole").Write(db);
                var site = new Alvovio.Diag.Tables.IISDir { Path = "/W3SVC/1/ROOT" };
                site.Write(db);
                // as the IIS 6 collector stores each value: followed by "; "
                new Alvovio.Diag.Tables.IISProperty(site.RowId, "Path", Alvovio.Diag.Tables.IISPropertyTbl.ValueType.SZ, @"C:\Program Files\SEPM\Inetpub\; ").Write(db);
                new Alvovio.Diag.Tables.IISProperty(site.RowId, "ServerBindings", Alvovio.Diag.Tables.IISPropertyTbl.ValueType.SZ, ":80:; ").Write(db);
            }));
        }

        /// <summary>
        /// The console's database credential decides what the manager database is: SQL Server, with
        /// Windows authentication when no user name is given.
        /// </summary>
        [Fact]
        public void ManagerDatabaseFollowsTheSavedCredential()
        {
            var credential = EpCredential.Credential as EpCredentialMsSql; // no embedded database service here
            Assert.NotNull(credential);
            credential.GetItemAs<CredFieldString>("Server").Value = @"db1\SEPM";
            credential.GetItemAs<CredFieldString>("DatabaseName").Value = "sem5";
            credential.Save();
            Assert.True(EpSqlFactory.Create().IsSqlServer);
            Assert.True(EpSqlFactory.Create().IsTrustedAuth);
            Assert.Contains("Integrated Security=True", credential.ConnectionString);

            credential.GetItemAs<CredFieldString>("Username").Value = "sa";
            credential.GetItemAs<CredFieldSecureString>("Password").Value = new SdSecureString("pw");
            Assert.False(EpSqlFactory.Create().IsTrustedAuth);
            Assert.Contains("User ID=sa", credential.ConnectionString);
            Assert.False(EpSqlFactory.Create().IsCredentialsValid); // never tested
        }
    }
}
