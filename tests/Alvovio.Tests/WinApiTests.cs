using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>The parts of the Windows wrappers that are plain logic: command-line quoting and path checks.</summary>
    public class WinApiTests
    {
        [Fact]
        public void CommandLineQuotingRoundTrips()
        {
            string[] args = { "-Install", @"C:\Program Files\App\", "say \"hi\"", "", @"a\\b" };
            string line = FileSystem.QuoteForCommandLine(args, 0);
            Assert.Equal(args, FileSystem.UnquoteCommandLine(line));
            Assert.Equal(new[] { "say \"hi\"", "", @"a\\b" }, FileSystem.UnquoteCommandLine(FileSystem.QuoteForCommandLine(args, 2)));
        }

        [Fact]
        public void UnquoteReadsWindowsCommandLines()
        {
            Assert.Equal(new[] { @"C:\Program Files\svc.exe", "-k", "netsvcs" },
                FileSystem.UnquoteCommandLine("\"C:\\Program Files\\svc.exe\" -k  netsvcs"));
            Assert.Equal(new[] { "a\\\"b", "c" }, FileSystem.UnquoteCommandLine("a\\\\\\\"b c"));
        }

        [Fact]
        public void PathChecksFollowTheOptions()
        {
            var all = FileSystem.PathOptions.AllowUncPath | FileSystem.PathOptions.AllowEnvironmentVariables | FileSystem.PathOptions.AllowWildcards;
            Assert.True(FileSystem.IsPathValid(@"C:\Logs\*.log", all));
            Assert.True(FileSystem.IsPathValid(@"%ProgramData%\Vendor\", all));
            Assert.True(FileSystem.IsPathValid(@"\\server\share\dir", all));
            Assert.False(FileSystem.IsPathValid(@"C:\", all));
            Assert.False(FileSystem.IsPathValid(@"Logs\a.log", all));
            Assert.False(FileSystem.IsPathValid(@"C:\a|b", all));
            Assert.False(FileSystem.IsPathValid(@"C:\a\\b", all));
            Assert.False(FileSystem.IsPathValid(@"C:\Logs\*.log", FileSystem.PathOptions.None));
            Assert.False(FileSystem.IsPathValid(@"\\server\share\dir", FileSystem.PathOptions.None));
        }

        [Fact]
        public void ServiceCommandLinesSplitIntoFileAndArguments()
        {
            string dir = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Alvovio Tests " + System.Guid.NewGuid())).FullName;
            try
            {
                string exe = System.IO.Path.Combine(dir, "svc host.exe");
                File.WriteAllText(exe, "");
                string file, args;
                Assert.True(Alvovio.Diag.Framework.WinApi.Path.SplitFileCmdLine("\"C:\\Program Files\\svc.exe\" -k  netsvcs", out file, out args));
                Assert.Equal("\"C:\\Program Files\\svc.exe\"", file);
                Assert.Equal("-k  netsvcs", args);
                Assert.Equal(@"C:\Program Files\svc.exe", Alvovio.Diag.Framework.WinApi.Path.UnquoteSpaces(file));
                Assert.True(Alvovio.Diag.Framework.WinApi.Path.SplitFileCmdLine(exe + " -k netsvcs", out file, out args));
                Assert.Equal(exe, file);
                Assert.Equal("-k netsvcs", args);
                Assert.True(Alvovio.Diag.Framework.WinApi.Path.SplitFileCmdLine(System.IO.Path.Combine(dir, "svc host") + " /run", out file, out args));
                Assert.Equal(System.IO.Path.Combine(dir, "svc host"), file);
                Assert.True(Alvovio.Diag.Framework.WinApi.Path.SplitFileCmdLine(@"C:\Missing\a.exe -x", out file, out args));
                Assert.Equal(@"C:\Missing\a.exe", file);
                Assert.False(Alvovio.Diag.Framework.WinApi.Path.SplitFileCmdLine("\"C:\\open -x", out file, out args));
                Assert.False(Alvovio.Diag.Framework.WinApi.Path.SplitFileCmdLine("  ", out file, out args));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ExecutableTypeIsReadFromTheHeader()
        {
            string dir = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AlvovioExe" + System.Guid.NewGuid())).FullName;
            try
            {
                byte[] pe = new byte[0x90];
                pe[0] = (byte)'M'; pe[1] = (byte)'Z'; pe[0x3C] = 0x80;
                pe[0x80] = (byte)'P'; pe[0x81] = (byte)'E';
                byte[] dos = (byte[])pe.Clone();
                dos[0x80] = (byte)'X';
                File.WriteAllBytes(System.IO.Path.Combine(dir, "a.exe"), pe);
                File.WriteAllBytes(System.IO.Path.Combine(dir, "b.com"), dos);
                File.WriteAllBytes(System.IO.Path.Combine(dir, "c"), new byte[] { 0x7F, (byte)'E', (byte)'L', (byte)'F', 2, 1, 1 });
                File.WriteAllText(System.IO.Path.Combine(dir, "d.txt"), "hello");
                File.WriteAllText(System.IO.Path.Combine(dir, "e.cmd"), "@echo off");
                Assert.Equal(ExecutableFileType.WindowsExecutablePE, Executable.ExecutableFileType(System.IO.Path.Combine(dir, "a.exe"), false));
                Assert.Equal(ExecutableFileType.DosExecutableMZ, Executable.ExecutableFileType(System.IO.Path.Combine(dir, "b.com"), false));
                Assert.Equal(ExecutableFileType.Linux, Executable.ExecutableFileType(System.IO.Path.Combine(dir, "c"), false));
                Assert.Equal(ExecutableFileType.NotExecutable, Executable.ExecutableFileType(System.IO.Path.Combine(dir, "d.txt"), false));
                Assert.Equal(ExecutableFileType.WindowsConsoleOrBatch, Executable.ExecutableFileType(System.IO.Path.Combine(dir, "e.cmd"), false));
                Assert.Equal(ExecutableFileType.Unknown, Executable.ExecutableFileType(System.IO.Path.Combine(dir, "none.exe"), false));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
