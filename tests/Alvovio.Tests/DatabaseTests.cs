using System;
using System.IO;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The session database: template from the table classes, a session copied from it, rows
    /// through the table classes, the SQL builder and the log.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-db-" + Guid.NewGuid().ToString("N"));
        private readonly DbFile _Sdb;

        public DatabaseTests()
        {
            _Sdb = TestSession.Start(_Dir);
        }

        public void Dispose()
        {
            TestSession.End(_Sdb, _Dir);
        }

        private void AddVars(Db db)
        {
            new SdVar { Name = "Alpha", Value = "1", VarType = SdVarTbl.VarType.DbVar, Source = "a" }.Write(db);
            new SdVar { Name = "alphabet", Value = "2", VarType = SdVarTbl.VarType.SystemInformation, Source = "b" }.Write(db);
            new SdVar { Name = "Beta", Value = "3", VarType = SdVarTbl.VarType.CurrentCulture }.Write(db);
        }

        [Fact]
        public void SessionFromTemplateKeepsRowsVarsAndSettings()
        {
            _Sdb.Settings.Version = "4.1";
            _Sdb.Settings.Title = "Diag";
            _Sdb.Settings.Write(_Sdb);
            using (var db = UserSdb.Current.OpenDb())
            {
                // a table whose columns are each marked primary was made with one table key
                Assert.True(db.IsValidTable("BEDB_ChangerTbl"));
                AddVars(db);
                DbVar.Set(db, "Count.Sd", 7, new ObjectName());
                DbVar.Set(db, "Count.Sd", 8, new ObjectName());
            }

            var reopened = new DbFile();
            reopened.Write(_Sdb.FileNameInTemp);
            Assert.Equal("4.1", reopened.Settings.Version);
            Assert.Equal("Diag", reopened.Settings.Title);
            Assert.Equal(PlatformId.Unix, reopened.Settings.PlatformId);
            using (var db = reopened.OpenDb())
            {
                Assert.Equal(8, DbVar.Get<int>(db, "Count.Sd", 0));
                var rows = SdVar.LookupList(db, new SqlWhere().And(SdVarTbl.Name, SqlWhere.Operator.Equal, "Beta"));
                Assert.Equal("3", rows.Single().Value);
                Assert.Equal(SdVarTbl.VarType.CurrentCulture, rows.Single().VarType);
            }
        }

        /// <summary>A product the session holds no row for is not installed (the collectors of an absent product do not run).</summary>
        [Fact]
        public void OnlyAProductStoredAsInstalledIsInstalled()
        {
            using (var db = _Sdb.OpenDb())
            {
                new SdProd { ShortName = "EPClient", Name = "EPClient", Status = Alvovio.Diag.Database.ProductStatus.Installed }.Write(db);
                Assert.True(SdProd.IsInstalled(db, "EPClient"));
                Assert.False(SdProd.IsInstalled(db, "MsftIIS"));
            }
        }

        /// <summary>A right's account list names whole accounts: a name inside a longer one, or an empty name, holds no right.</summary>
        [Fact]
        public void AUserHoldsARightOnlyWhenTheListNamesThatAccount()
        {
            using (var db = _Sdb.OpenDb())
            {
                new LSAUserRights("SeServiceLogonRight", "", "Local", @"DOMAIN\bobby,NT AUTHORITY\NETWORK SERVICE").Write(db);
                Assert.True(LSAUserRights.CheckUserPrivilege(db, @"NT AUTHORITY\Network Service", "SeServiceLogonRight"));
                Assert.False(LSAUserRights.CheckUserPrivilege(db, "bob", "SeServiceLogonRight"));
                Assert.False(LSAUserRights.CheckUserPrivilege(db, @"DOMAIN\", "SeServiceLogonRight"));
            }
        }

        /// <summary>A top IIS directory (parent 0) without the property has none, also when its parents are searched.</summary>
        [Fact]
        public void ATopIISDirectoryWithoutThePropertyHasNone()
        {
            using (var db = _Sdb.OpenDb())
            {
                new IISDir { Name = "MACHINE", Path = "MACHINE" }.Write(db);
                Assert.Null(IISDir.LookupByPath(db, "MACHINE").LookupProperty(db, "LogFileDirectory", true));
            }
        }

        [Fact]
        public void WhereOperatorsSelectTheRightRows()
        {
            using (var db = _Sdb.OpenDb())
            {
                AddVars(db);
                Func<SqlWhere, string[]> names = where => SdVar.LookupList(db, where).Select(v => v.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();

                Assert.Equal(new[] { "Alpha" }, names(new SqlWhere().And(SdVarTbl.Name, SqlWhere.Operator.Eq, "Alpha")));
                Assert.Equal(new[] { "Beta", "alphabet" }, names(new SqlWhere().And(SdVarTbl.Name, SqlWhere.Operator.NotEqual, "Alpha").And(SdVarTbl.Name, SqlWhere.Operator.NotEquals, "x'y")));
                Assert.Equal(new[] { "Alpha", "alphabet" }, names(new SqlWhere().And(SdVarTbl.Name, SqlWhere.Operator.Like, "ALPHA%")));
                Assert.Equal(new[] { "Alpha", "Beta" }, names(new SqlWhere().And(SdVarTbl.Name, SqlWhere.Operator.In, SqlWhere.InString("Alpha", "Beta"))));
                Assert.Equal(new[] { "Beta", "alphabet" }, names(new SqlWhere().And(SdVarTbl.VarTypeI, SqlWhere.Operator.GreaterThanOrEqual, 1)));
                Assert.Equal(new[] { "Beta" }, names(new SqlWhere().And(SdVarTbl.Source, SqlWhere.Operator.IsNull, "")));
                Assert.Equal(new[] { "Alpha", "Beta" }, names(new SqlWhere().And(SdVarTbl.Source, SqlWhere.Operator.Eq, "a").Or(SdVarTbl.VarTypeI, SqlWhere.Operator.Gt, 1)));
            }
        }

        [Fact]
        public void LogEntryIsStoredWithItsKind()
        {
            using (var db = _Sdb.OpenDb())
            {
                DbLog.Entry(db, DbLog.EntryType.Success, new ObjectName(), "Collected");
                var dt = Sql.ExecuteRows(db, "select EntryTypeI, EntryType_LTH, Entry_LTH from SdCmdLogTbl");
                Assert.Equal(1, dt.Rows.Count);
                Assert.Equal((long)DbLog.EntryType.Success, Convert.ToInt64(dt.Rows[0][0]));
                Assert.Equal("Success", dt.Rows[0][1]);
                Assert.Equal("Collected", dt.Rows[0][2]);
            }
        }

        [Fact]
        public void FailingStatementThrowsOnlyWhenAsked()
        {
            using (var db = _Sdb.OpenDb())
            {
                Assert.Equal(0, Sql.ExecuteRows(db, "select * from NoSuchTbl", DbException.Throw.No).Rows.Count);
                Assert.Throws<DbException>(() => Sql.ExecuteRows(db, "select * from NoSuchTbl", DbException.Throw.Always));
                var insert = new Sql(db, "NoSuchTbl");
                insert.AddField("Name", "x");
                Assert.Equal(0, insert.Insert(DbException.Throw.No));
                Assert.Throws<DbException>(() => insert.Insert(DbException.Throw.Yes));
            }
        }

        /// <summary>A select list with a column no property maps still fills each property from its own column.</summary>
        [Fact]
        public void LookupWithAnUnmappedColumnFillsTheRightProperties()
        {
            using (var db = _Sdb.OpenDb())
            {
                AddVars(db);
                var sql = new Sql(db, "SdVarTbl");
                sql.AddField("rowid");
                sql.Where.And(SdVarTbl.Name, SqlWhere.Operator.Equal, "Beta");
                var row = TableRow<SdVar, SdVarTbl>.LookupList(sql).Single();
                Assert.Equal("Beta", row.Name);
                Assert.Equal("3", row.Value);
            }
        }

        /// <summary>A Db closed (or closed by a failed open) opens again on the same instance and closes again.</summary>
        [Fact]
        public void ClosedDbOpensAgainAndClosesAgain()
        {
            var db = _Sdb.OpenDb();
            string file = db.FileName;
            int opens = Db.NumberOfMultipleOpens(file);
            db.Close();
            db.Open(file);
            AddVars(db);
            Assert.Equal(opens, Db.NumberOfMultipleOpens(file));
            db.Close();
            Assert.Equal(opens - 1, Db.NumberOfMultipleOpens(file));
        }

        /// <summary>
        /// Short UTF-16LE text is stored as Unicode and read back as its text (under whichever of the
        /// encoding's names was stored); one accented ANSI byte before ASCII is not UTF-8.
        /// </summary>
        [Fact]
        public void BlobTextEncodingIsDetected()
        {
            using (var db = _Sdb.OpenDb())
            {
                Blob.EncodingType encoding;
                long id = Blob.InsertBlob(db, System.Text.Encoding.Unicode.GetBytes("Service started normally"), out encoding);
                Assert.Equal(Blob.EncodingType.Unicode, encoding);
                Assert.Equal("Service started normally", Blob.GetBlob(db, id).ToString());
                Blob.InsertBlob(db, new byte[] { 0x63, 0x61, 0x66, 0xE9, 0x20, 0x61, 0x75, 0x20, 0x6C, 0x61, 0x69, 0x74 }, out encoding);
                Assert.NotEqual(Blob.EncodingType.UTF8, encoding);
            }
        }

        /// <summary>A definition assembly that does not load makes no template: New reports an error.</summary>
        [Fact]
        public void NewTemplateFromAnUnloadableAssemblyIsAnError()
        {
            Assert.Equal(CreateDb.Status.Error, new CreateDb(Path.Combine(_Dir, "NoSuch.dll"), Path.Combine(_Dir, "NoSuch.SdDb")).New());
        }

        /// <summary>Only a database file that is not there counts as not present, not an SQL error.</summary>
        [Fact]
        public void OnlyAMissingFileIsNotPresent()
        {
            using (var missing = new Db(new ObjectName()))
                Assert.True(Assert.Throws<DbException>(() => missing.Open(Path.Combine(_Dir, "NoSuch.SdDb"))).IsFileNotPresent());
            using (var db = _Sdb.OpenDb())
                Assert.False(Assert.Throws<DbException>(() => Sql.ExecuteRows(db, "select * from NoSuchTbl")).IsFileNotPresent());
        }

        /// <summary>
        /// The missing directory cross references are the references whose directory has no row or
        /// recorded an error; a directory nothing refers to adds none.
        /// </summary>
        [Fact]
        public void MissingDirXRefsAreUnresolvedOrErroredReferences()
        {
            using (var db = _Sdb.OpenDb())
            {
                foreach (var dir in new[] { new[] { 1, 0 }, new[] { 4, 13 }, new[] { 6, 13 } })
                {
                    var row = new Sql<FsDirectories>(db);
                    row.AddField(FsDirectories.UID, (long)dir[0]);
                    row.AddField(FsDirectories.Error_LTHD, dir[1]);
                    row.Insert();
                }
                foreach (var reference in new[] { new { Guid = "resolved", Dir = 1L }, new { Guid = "unresolved", Dir = 9L }, new { Guid = "errored", Dir = 6L } })
                {
                    var row = new Sql<SyvenorDefDirTbl>(db);
                    row.AddField(SyvenorDefDirTbl.Guid, reference.Guid);
                    row.AddField(SyvenorDefDirTbl.DirUidFK, reference.Dir);
                    row.Insert();
                }
                Assert.Equal(new[] { "errored", "unresolved" }, new SyvenorDefDir().LookupMissingDirXRefList(db).Select(r => r.Guid).OrderBy(g => g, StringComparer.Ordinal).ToArray());
            }
        }
    }
}
