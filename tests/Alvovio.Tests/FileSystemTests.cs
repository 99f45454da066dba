using System;
using System.IO;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.DataCollector.FileSys;
using Alvovio.Help.DC;
using Alvovio.Help.DC.LinuxFileSystem;
using Mono.Unix;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The Linux file collection (036): a file's facts read from the file system, stored in the
    /// session and read back, and the collected files' archive.
    /// </summary>
    public class FileSystemTests : IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-fs-" + Guid.NewGuid().ToString("N"));

        public FileSystemTests()
        {
            Directory.CreateDirectory(_Dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
            SdFactory.ClearTypes(TranslationContext.Sdb); // the next test registers the file types again
        }

        /// <summary>A session with its platform stored and the types RegisterLinuxTypes names for IFileInfo and IDirectoryInfo.</summary>
        private DbFile StartSession()
        {
            var sdb = TestSession.Start(_Dir);
            sdb.Settings.Write(sdb);
            SdFactory.Register<IFileInfo, UnixFileInfoSd>();
            SdFactory.Register<IDirectoryInfo, UnixDirecoryInfoSd>();
            return sdb;
        }

        private string MakeFile(string name, string text, FileAccessPermissions mode)
        {
            string path = Path.Combine(_Dir, name);
            File.WriteAllText(path, text);
            new UnixFileInfo(path).FileAccessPermissions = mode;
            return path;
        }

        [Fact]
        public void FileInfoIsReadStoredAndLookedUp()
        {
            var sdb = StartSession();

            string tool = MakeFile("tool.sh", "#!/bin/sh\necho hi\n", FileAccessPermissions.UserReadWriteExecute | FileAccessPermissions.GroupRead | FileAccessPermissions.GroupExecute | FileAccessPermissions.OtherRead | FileAccessPermissions.OtherExecute);
            string text = MakeFile("notes.txt", "x", FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite | FileAccessPermissions.GroupRead | FileAccessPermissions.OtherRead);

            var modified = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(tool, modified);
            var info = new UnixFileInfoSd(tool, 7, 100);
            Assert.Equal(18UL, info.Size);
            Assert.Equal(ExecutableFileType.Linux, info.ExeFileType);
            Assert.Equal(modified, info.TimeModified);
            Assert.Equal(ExecutableFileType.NotExecutable, new UnixFileInfoSd(text, 8, 0).ExeFileType);

            using (var db = sdb.OpenDb())
            {
                info.Store(db);
                // the folder chain as the collector stores it, root first
                var chain = new System.Collections.Generic.List<string>();
                for (var d = new DirectoryInfo(_Dir); d != null; d = d.Parent)
                    chain.Insert(0, d.FullName);
                for (int i = 0; i < chain.Count; i++)
                    new UnixDirecoryInfoSd(100 - chain.Count + 1 + i, i == 0 ? 0 : 100 - chain.Count + i, chain[i]).Store(db);
                IDirectoryInfo dir = DirUtils.LookupByPath(db, _Dir, SystemView.Native);
                Assert.Equal(100, dir.UID);
                Assert.Equal(7, FileUtils.LookupByName(db, dir, "tool.sh", SystemView.Native).UID);
                IFileInfo read = FileUtils.Lookup(db, 7);
                Assert.Equal("tool.sh", read.Name);
                Assert.True(read.Exists);
                Assert.Equal(18UL, read.Size);
                Assert.Equal(ExecutableFileType.Linux, read.ExeFileType);
                Assert.Equal(modified, read.GetDate(FileDateType.LastModified));
                Assert.Null(FileUtils.Lookup(db, 9));
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void ArchiveTakesTheReadableFilesAndListsThem()
        {
            string a = MakeFile("a.conf", "alpha", FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite);
            IArchive files = new ZipArchive(Path.Combine(_Dir, "Files.7z"));
            Assert.True(files.AddFile(a, "Files/etc/a.conf"));
            // a file that went away is left out; the others still go in
            Assert.Equal(1UL, files.AddFiles(new[] { Path.Combine(_Dir, "gone"), a }, new[] { "Files/etc/gone", "Files/etc/a.conf(2)" }));
            Assert.True(files.ListPackedFiles(out var packed));
            Assert.Equal(new[] { "Files/etc/a.conf", "Files/etc/a.conf(2)" }, packed.Select(f => f.filename).OrderBy(n => n, StringComparer.Ordinal).ToArray());
            string back = Path.Combine(_Dir, "back");
            Assert.True(files.ExtractFile("Files/etc/a.conf(2)", back));
            Assert.Equal("alpha", File.ReadAllText(back));
        }

        [Fact]
        public void AFileUnderProcIsReadWhole()
        {
            var sdb = StartSession();
            using (var db = sdb.OpenDb())
            {
                // a file of the proc branch, which the kernel writes as it is read; its facts first, as ScTextFile does
                var collector = new LinuxFileInfoCollector(db);
                long uid = collector.CollectFileInfo("/proc/version", SystemView.Native);
                Assert.True(collector.CollectFileContents(uid));
                Assert.Equal(File.ReadAllBytes("/proc/version"), Blob.GetBlob(db, FileUtils.Lookup(db, uid).ContentsID).data);
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void AFileCollectedByPathKeepsItsContents()
        {
            var sdb = StartSession();
            string path = MakeFile("conf.properties", "port=8443", FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite);
            using (var db = sdb.OpenDb())
            {
                // a text file not collected before, its contents asked for by path
                long uid = new LinuxFileInfoCollector(db).CollectFileContents(path, SystemView.Native);
                Alvovio.Diag.Tables.TextFileTransform.Transform? failed;
                Assert.Equal(File.ReadAllBytes(path), Alvovio.Diag.Os.TextFileCollector.GetFileData(db, uid, out failed).data);
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void TheFirstTransformThatWorkedIsReadAndAllFailedIsReported()
        {
            var sdb = StartSession();
            string path = MakeFile("client.dat", "coded", FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite);
            using (var db = sdb.OpenDb())
            {
                var collector = new LinuxFileInfoCollector(db);
                long uid = collector.CollectFileInfo(path, SystemView.Native);
                Assert.True(collector.CollectFileContents(uid));
                long contents = FileUtils.Lookup(db, uid).ContentsID;
                // the decryption failed (its row holds no blob); the Unicode copy was made
                LinuxFileInfoCollector.AddTextFileTransform(db, contents, Alvovio.Diag.Tables.TextFileTransform.Transform.Decrypted, null);
                LinuxFileInfoCollector.AddTextFileTransform(db, contents, Alvovio.Diag.Tables.TextFileTransform.Transform.PortableUnicode, System.Text.Encoding.Unicode.GetBytes("plain"), Blob.EncodingType.Unicode);
                Alvovio.Diag.Tables.TextFileTransform.Transform? failed;
                Assert.Equal(System.Text.Encoding.Unicode.GetBytes("plain"), Alvovio.Diag.Os.TextFileCollector.GetFileData(db, uid, out failed, FormatType.Raw,
                    Alvovio.Diag.Tables.TextFileTransform.Transform.Decrypted, Alvovio.Diag.Tables.TextFileTransform.Transform.PortableUnicode).data);
                Assert.Null(failed);
                Assert.Throws<Alvovio.Diag.Os.TextFileTransformFailedException>(() => Alvovio.Diag.Os.TextFileCollector.GetFile(db, uid, FormatType.Raw,
                    Alvovio.Diag.Tables.TextFileTransform.Transform.Decrypted));
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void AFileInTheArchiveIsCollectedWholeByAnotherCollector()
        {
            var sdb = StartSession();
            string path = MakeFile("app.log", "started", FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite);
            using (var db = sdb.OpenDb())
            {
                long uid;
                Assert.Equal(CollectionResult.Success, new LinuxFileInfoCollector(db).CollectWholeFile(out uid, path, SystemView.Native));
                // a later script's collector finds the file's archive path recorded
                Assert.Equal(CollectionResult.Success, new LinuxFileInfoCollector(db).CollectWholeFile(uid));
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void FilesOfOneNameInABatchKeepTheirOwnArchivePaths()
        {
            var sdb = StartSession();
            Directory.CreateDirectory(Path.Combine(_Dir, "one"));
            Directory.CreateDirectory(Path.Combine(_Dir, "two"));
            string first = MakeFile("one/App.conf", "one", FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite);
            string second = MakeFile("two/App.conf", "two", FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite);
            using (var db = sdb.OpenDb())
            {
                var collector = new LinuxFileInfoCollector(db);
                long uid1 = collector.CollectFileInfo(first, SystemView.Native), uid2 = collector.CollectFileInfo(second, SystemView.Native);
                Assert.Equal(2, collector.CollectWholeFiles(new System.Collections.Generic.Dictionary<long, string> { { uid1, "Files/01" }, { uid2, "Files/01" } }));
                string back = Path.Combine(_Dir, "back");
                Assert.True(new ZipArchive(Path.Combine(Alvovio.Help.Globals.BrileRoProperties.Current.PrivateTempDir.Path, "Files.7z")).ExtractFile(FileUtils.Lookup(db, uid1).GetPathInArchive(), back));
                Assert.Equal("one", File.ReadAllText(back));
                // a new collector takes the archived file again under its recorded path
                Assert.Equal(1, new LinuxFileInfoCollector(db).CollectWholeFiles(new System.Collections.Generic.Dictionary<long, string> { { uid2, "Files/01" } }));
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void AFileWithProcInItsPathKeepsItsSizeLimit()
        {
            var sdb = StartSession();
            string path = MakeFile("process.log", "abcdef", FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite);
            using (var db = sdb.OpenDb())
            {
                long uid = new LinuxFileInfoCollector(db).CollectFileContents(path, SystemView.Native, 0, 3);
                Assert.Equal(System.Text.Encoding.ASCII.GetBytes("abc"), Blob.GetBlob(db, FileUtils.Lookup(db, uid).ContentsID).data);
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void AFolderNamedWithATrailingSlashIsTheSameFolder()
        {
            var sdb = StartSession();
            using (var db = sdb.OpenDb())
            {
                var collector = new LinuxFileInfoCollector(db);
                Assert.Equal(collector.CollectDirectoryInfo(_Dir, SystemView.Native), collector.CollectDirectoryInfo(_Dir + "/", SystemView.Native));
            }
            TestSession.End(sdb, _Dir);
        }

        /// <summary>A folder below the session's folder with the given files (a name may hold a subfolder).</summary>
        private string MakeTree(string name, params string[] files)
        {
            string root = Path.Combine(_Dir, name);
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
                File.WriteAllText(Path.Combine(root, file), "x");
            }
            return root;
        }

        [Fact]
        public void DirectoriesMatchingAWildcardSegmentAreCollected()
        {
            var sdb = StartSession();
            string root = MakeTree("dirs", "data/a.txt", "logs/b.txt");
            using (var db = sdb.OpenDb())
            {
                var collector = new LinuxFileInfoCollector(db);
                var roots = new System.Collections.Generic.List<long>();
                var uids = collector.CollectDirectoriesInfo(Path.Combine(root, "d*"), SystemView.Native, new System.Collections.Generic.List<string>(), CollectType.Dir, false, roots);
                Assert.Equal(new[] { collector.CollectDirectoryInfo(Path.Combine(root, "data"), SystemView.Native) }, uids);
                Assert.Equal(uids, roots);
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void StatsOfDirectoriesMatchingAWildcardSegmentAreCollected()
        {
            var sdb = StartSession();
            string root = MakeTree("stats", "data/a.txt", "data/b.txt");
            using (var db = sdb.OpenDb())
            {
                var collector = new LinuxFileInfoCollector(db);
                collector.CollectDirectoryStats(Path.Combine(root, "d*"), SystemView.Native, CollectType.Dir, new System.Collections.Generic.List<string>());
                Assert.Equal(2, Alvovio.Diag.Tables.FsDirectoryStats.Lookup(db, collector.CollectDirectoryInfo(Path.Combine(root, "data"), SystemView.Native), false).FileCount);
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void FilesMatchingAPathExpressionAreCollected()
        {
            var sdb = StartSession();
            string root = MakeTree("files", "a.txt", "b.log");
            using (var db = sdb.OpenDb())
            {
                var uids = new LinuxFileInfoCollector(db).CollectFilesInfo(Path.Combine(root, "*.txt"), SystemView.Native);
                Assert.Equal(new[] { "a.txt" }, uids.Select(uid => FileUtils.Lookup(db, uid).Name).ToArray());
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void ADirectoryTreeTakesTheFilesOfItsSubdirectories()
        {
            var sdb = StartSession();
            string root = MakeTree("tree", "a.txt", "sub/b.txt", "sub/deeper/c.txt");
            using (var db = sdb.OpenDb())
            {
                var uids = new System.Collections.Generic.List<long>();
                new LinuxFileInfoCollector(db).CollectDirectoryTree(root, SystemView.Native, uids);
                Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, uids.Select(uid => FileUtils.Lookup(db, uid).Name).OrderBy(n => n, StringComparer.Ordinal).ToArray());
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void AllFilesInDirectoryStoresItsSubdirectories()
        {
            var sdb = StartSession();
            string root = MakeTree("top", "a.txt", "sub/b.txt");
            using (var db = sdb.OpenDb())
            {
                var uids = new System.Collections.Generic.List<long>();
                new LinuxFileInfoCollector(db).CollectAllFilesInDirectory(root, SystemView.Native, uids);
                Assert.Equal(new[] { "a.txt" }, uids.Select(uid => FileUtils.Lookup(db, uid).Name).ToArray());
                Assert.NotNull(DirUtils.LookupByPath(db, Path.Combine(root, "sub"), SystemView.Native));
            }
            TestSession.End(sdb, _Dir);
        }

        [Fact]
        public void FilesFoundBelowTheBaseMapToTheirRelativeFolder()
        {
            var sdb = StartSession();
            string root = MakeTree("rel", "sub/b.txt");
            using (var db = sdb.OpenDb())
            {
                var collector = new LinuxFileInfoCollector(db);
                foreach (string expr in new[] { "**/*.txt", "s*/*.txt" })
                {
                    var map = new System.Collections.Generic.Dictionary<long, PathMap>();
                    var uids = collector.CollectFilesInfo(Path.Combine(root, expr), SystemView.Native, new System.Collections.Generic.List<string>(), map, "inst", null);
                    Assert.Equal("sub", map[uids.Single()].Path);
                }
            }
            TestSession.End(sdb, _Dir);
        }
    }
}
