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
    }
}
