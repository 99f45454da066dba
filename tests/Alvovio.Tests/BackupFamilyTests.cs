using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The backup family's plug-in BackupExec.dll: each product's XML read by ProductFromXml gives
    /// its scans, and each script file loads from the product's assembly into the product's classes.
    /// </summary>
    public class BackupFamilyTests
    {
        /// <summary>Whether the product's XML gives scans of these categories, in this order, each script loading.</summary>
        static bool ScansAre(ProductWrite product, params string[] categories)
        {
            return ScansAndScripts(product).SequenceEqual(categories.Select(c => (ProdScan.CategoryType)Enum.Parse(typeof(ProdScan.CategoryType), c)));
        }

        static ProdScan.CategoryType[] ScansAndScripts(ProductWrite product)
        {
            ProductFromXml.Parse(product);
            foreach (var file in product.ScanList.SelectMany(s => s.ScriptFileList))
            {
                Assert.Equal(product.Assembly.GetName().Name + ".dll", file.ResourceFile);
                var script = (Script)XamlServices.Load(product.Assembly.GetManifestResourceStream(file.ResourceName));
                var items = script.Collectors.Cast<object>().Concat(script.Reporters).ToList();
                Assert.NotEmpty(items);
                Assert.All(items, item => Assert.Contains(item.GetType().Assembly, new[] { product.Assembly, typeof(Alvovio.Diag.Os.ScIIS).Assembly, typeof(Alvovio.Diag.Os.ScRegValues).Assembly })); // the OS and registry collectors its checks read
            }
            return product.ScanList.Select(s => s.Category).ToArray();
        }

        /// <summary>
        /// A common-issues scan (health checks and best practices) of the media server runs its checks'
        /// scripts with the collectors they read, and no data-collection scan; the master server's collects the TCP
        /// chimney value its status check (RptMasterServerStatus) reads.
        /// </summary>
        [Fact]
        public void ACommonIssuesScanOfTheMediaAndMasterServersRunsTheirChecksWithTheCollectorsTheyRead()
        {
            Assert.True(ScansAre(new BE_MEDIA_SERVER(), "BasicLogs", "ForSupport", "HealthCheck", "BestPractice", "PreInstallation"));
            Assert.True(ScansAre(new BE_REMOTE_AGENT(), "PreInstallation"));
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-be-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                // the server's schema version, as a server's registry holds it (this machine has none to collect)
                using (Db db = sdb.OpenDb())
                    TestSession.CollectedRegValue(db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Server", "DBVersion", "14.0.1798");
                var ran = TestSession.RunScans(sdb, new BE_MEDIA_SERVER(), ProdScan.CategoryType.HealthCheck, ProdScan.CategoryType.BestPractice);
                Assert.Equal(new[] { "HealthCheck_LT", "BestPractice_LT" }, ran.Where(s => s.Value).Select(s => s.Key));
                using (Db db = sdb.OpenDb())
                {
                    var cmds = Sql.ExecuteRows(db, "select Source_LTH from SdCmdTbl").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
                    // the catalogue collector ran once (the best practices' named copy is a duplicate), and the checks that read its tables
                    Assert.Single(cmds, c => c.EndsWith("ScBEDB.BEDB"));
                    Assert.Contains(cmds, c => c.Contains("RHC_MisMatchedDevices"));
                    Assert.Contains(cmds, c => c.Contains("RBP_DedupOnUSB"));
                    // the registry values the checks read are collected by their scripts
                    Assert.Contains("Alvovio.Diag.Os.ScRegValues.BE_HealthCheck", cmds);
                    Assert.Contains("Alvovio.Diag.Os.ScRegValues.BE_BestPractice", cmds);
                    // RHC_BEDBSchema compares the collected DBVersion with the catalogue, which holds no such version here (Fail)
                    var report = new Sql<SdRptTbl>(db);
                    report.AddField(SdRptTbl.StatusI);
                    report.Where.And(SdRptTbl.Source, SqlWhere.Operator.Like, "%RHC_BEDBSchema%");
                    Assert.Equal((int)SdRptTbl.StatusType.Fail, report.ExecuteScalar<int>());
                }
                TestSession.Scan(sdb, new MasterServer(), ProdScan.CategoryType.HealthCheck, ProdScan.CategoryType.BestPractice);
                using (Db db = sdb.OpenDb())
                    Assert.Contains(Sql.ExecuteRows(db, "select Source_LTH from SdCmdTbl").Rows.Cast<DataRow>(), r => r[0].ToString() == "Alvovio.Diag.Os.ScRegValues.MasterServer_HealthCheck");
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// The data partition check of a catalogue whose one partition record matches the registry's GUID alone (another
        /// name and ID) fails with the reset-name result, not a missing one.
        /// </summary>
        [Fact]
        public void TheDataPartitionCheckOfARecordMatchingOnlyTheGuidGivesTheResetNameResult()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-be-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Server";
                using (Db db = sdb.OpenDb())
                {
                    TestSession.CollectedRegValue(db, key, "DataPartitionID", "0");
                    TestSession.CollectedRegValue(db, key, "DataPartitionGUID", "01 02 03 04 05 06 07 08 09 0a 0b 0c 0d 0e 0f 10");
                    new BEDB_DataPartition { PartitionID = 3, PartitionName = "OtherServer", PartitionGUID = "04030201-0605-0807-090A-0B0C0D0E0F10" }.Write(db);
                }
                var check = new RHC_DataPartition { Name = "RHC_DataPartition" };
                check.DirectCmd(new ObjectName("BackupFamilyTests"));
                var tests = (System.Collections.Generic.List<RptTest>)typeof(Reporter).GetField("RptTestList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(check);
                var test = (RptTestSingleCol)Assert.Single(tests);
                Assert.Equal(SdRptTbl.StatusType.Fail, test.Status);
                Assert.Equal("RHC_DataPartition_RESET_NAME_LT", test.Col1.Id);
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// A catalogue as the migration check reads it (this machine has no BEDB server): tables made by sql in an SQLite
        /// database attached as dbo, the schema its queries name, on the connection of a BEDB_Common.
        /// </summary>
        static Alvovio.Diag.Products.BEDB.BEDB_Common Catalogue(Db file, params string[] sql)
        {
            Sql.ExecuteNonScalar(file, "attach database ':memory:' as dbo");
            foreach (string statement in sql)
                Sql.ExecuteNonScalar(file, statement);
            var bedb = new Alvovio.Diag.Products.BEDB.BEDB_Common();
            GC.SuppressFinalize(bedb); // the connection is file's, closed with it
            typeof(CommonDb).GetMethod("CopyFrom", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(bedb, new object[] { file, Db.DbFactory });
            return bedb;
        }

        /// <summary>
        /// The migration check's SharePoint farm entries of a script take the farm's ID from the farm servers (named as
        /// \\server) and the highest sequence of those entries, though the higher comes first.
        /// </summary>
        [Fact]
        public void AScriptsSharePointFarmEntriesTakeTheFarmsIdAndTheirHighestSequence()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-be-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                using (Db db = sdb.OpenDb())
                using (Db file = new Db(new ObjectName()) { IsFileCheckedOnOpen = false })
                {
                    file.Open(Path.Combine(dir, "BEDB.SdDb"));
                    var mig = new Alvovio.Diag.Products.BEDB.Sc_BEDbBEMig();
                    var type = mig.GetType();
                    const System.Reflection.BindingFlags member = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                    type.GetField("_BrileRoDb", member).SetValue(mig, db);
                    type.GetField("_BEDatabase", member).SetValue(mig, Catalogue(file,
                        "create table dbo.backupScriptEntries (ScriptID text, ResourceID text, Sequence int, ResourceTypeID int)",
                        "insert into dbo.backupScriptEntries values ('S1', 'R2', 2, 35), ('S1', 'R1', 1, 35)",
                        "create table dbo.resource (ResourceID text, ServerID text, ServerName text)",
                        "insert into dbo.resource values ('R1', 'V1', 'FARM1'), ('R2', 'V1', 'FARM1')",
                        "create table dbo.SharePointFarmServer (FarmID text, ServerName text)",
                        @"insert into dbo.SharePointFarmServer values ('F2', '\\FARM1'), ('F1', '\\FARM2')"));
                    type.GetMethod("InitLists", member).Invoke(mig, null);
                    type.GetMethod("IsScriptWithDistrResSplitNeeded", member).Invoke(mig, new object[] { "S1" });
                    object farm = Assert.Single((System.Collections.IList)type.GetField("mig_DistRes", member).GetValue(mig));
                    Assert.Equal("F2", farm.GetType().GetField("sFarmID", member).GetValue(farm));
                    Assert.Equal(2, farm.GetType().GetField("iSequence", member).GetValue(farm));
                }
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// The migration check lists a policy's incremental task as a run-once incremental or differential when a task
        /// of a method it does not list (a synthetic backup, 11) comes before it.
        /// </summary>
        [Fact]
        public void AnIncrementalTaskAfterASyntheticOneIsListedAsARunOnceIncremental()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-be-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                using (Db db = sdb.OpenDb())
                using (Db file = new Db(new ObjectName()) { IsFileCheckedOnOpen = false })
                {
                    file.Open(Path.Combine(dir, "BEDB.SdDb"));
                    new Alvovio.Diag.Products.BEDB.Sc_BEDbBEMig().Run(db, Catalogue(file,
                        "create table dbo.Policy (PolicyID text)",
                        "insert into dbo.Policy values ('P1')",
                        "create table dbo.TaskDefinition (TaskDefinitionID text, PolicyID text, DefinitionName text)",
                        "insert into dbo.TaskDefinition values ('T1', 'P1', 'Synthetic'), ('T2', 'P1', 'Incremental')",
                        "create table dbo.BackupJobDefinition (TaskDefinitionID text, JobDefinitionID text, SHAREBACKUPMETHOD int)",
                        "insert into dbo.BackupJobDefinition values ('T1', 'J1', 11), ('T2', 'J2', 4)",
                        "create table dbo.Jobs (JobDefinitionID text)"));
                    var listed = Sql.ExecuteRows(db, "select BE2012Mig_Old_Name from BEDB_BE2012MigTbl where BE2012Mig_Job_TypeInt = 702").Rows.Cast<DataRow>();
                    Assert.Equal(new[] { "Incremental" }, listed.Select(r => r[0].ToString()));
                }
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }
    }
}
