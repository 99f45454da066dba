using System;
using System.IO;
using System.Linq;
using Alvovio.Help;
using Alvovio.Help.Cmds;
using Alvovio.Help.ConfigFile;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    public class StartupTests
    {
        static CmdLine Parse(params string[] args)
        {
            return new Alvovio.Help.DC.Nix.CmdLine(args);
        }

        [Fact]
        public void CmdLine_ReadsOptionsValuesAndData()
        {
            var cmdLine = Parse("-ISO:fr", "/Destination:/tmp/out", "-noupdate", "-ExtractFiles", "a.sdbz", "*.log");

            Assert.Equal("fr", cmdLine.GetCmdOption<string>(CmdLineOption.iso));
            Assert.Equal("/tmp/out", cmdLine.GetCmdOption<string>(CmdLineOption.Destination));
            Assert.True(cmdLine.IsCmdLineOption(CmdLineOption.NoUpdate));
            Assert.True(cmdLine.IsAnyCmdLineOption(CmdLineOption.Silent, CmdLineOption.ExtractFiles));
            Assert.False(cmdLine.IsCmdLineOption(CmdLineOption.Silent));
            Assert.Null(cmdLine.GetCmdOption<string>(CmdLineOption.Silent));
            Assert.Equal(new[] { "a.sdbz", "*.log" }, cmdLine.CommandData);
            // the relaunch form of the launcher: the value is the next argument
            Assert.Equal("/tmp/x.SdDb", Parse("-relaunch", "/tmp/x.SdDb").GetCmdOption<string>(CmdLineOption.Relaunch));
        }

        [Fact]
        public void CmdLine_MalformedOptionsAreNoOptions()
        {
            var cmdLine = Parse("-nosuchoption", "-", "-1", "-iso:", "-DbPassword", "secret");

            Assert.Equal("", cmdLine.GetCmdOption<string>(CmdLineOption.iso));
            Assert.Equal(0, cmdLine.GetCmdOption<int>(CmdLineOption.iso));
            Assert.Equal(new[] { "-nosuchoption", "-", "-1", "secret" }, cmdLine.CommandData);
            Assert.Equal("secret", cmdLine.GetCmdOption<string>(CmdLineOption.DbPassword));
            Assert.DoesNotContain("secret", cmdLine.SafeCommandLine);
        }

        [Fact]
        public void TypeLookup_PicksTheLinuxImplementation()
        {
            // on this (Unix) machine the OS lookup searches OsLinux.dll only
            Assert.Equal(typeof(Alvovio.Help.DC.Nix.CmdLine), new OsApiTypeLookup().Lookup(typeof(CmdLine)));
        }

        [Fact]
        public void DcCommand_IsCreatedFromDataCollectorByItsAttribute()
        {
            // ConsoleUi asks for BrileRoShared's command type and gets DataCollector's implementation
            var status = TypeLookupImpl<DcCmdTypeLookup, DcCommand>.Create<SdbStatus>(false);

            Assert.IsType<Alvovio.Help.DC.SdbStatus>(status);
        }

        [Fact]
        public void PluginsConfig_ListsThePluginsOfThePlatform()
        {
            string dir = Path.GetDirectoryName(new Uri(typeof(StartupTests).Assembly.CodeBase).LocalPath);

            var unix = new Config(dir, PlatformId.Unix).Read();
            var windows = new Config(dir, PlatformId.Windows).Read();

            Assert.Equal(new[] { "DataCollector.dll", "DLP.dll" }, unix.Select(p => p.Dll));
            Assert.Contains(windows, p => p.Dll == "EPClient.dll" && p.PluginTypeList().Single().Type == "Alvovio.Diag.Products.EPClient");
        }
    }
}
