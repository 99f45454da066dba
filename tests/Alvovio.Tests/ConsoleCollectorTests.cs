using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.DC;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The console collector (UiConsole.exe, built beside the tests) run as a user runs it: it
    /// collects, prints "Sdb: file" and ends on Enter.
    /// </summary>
    public class ConsoleCollectorTests
    {
        static string RunConsole(string toolsDir, out string output)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var psi = new ProcessStartInfo("mono", "UiConsole.exe")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if (toolsDir != null)
                psi.EnvironmentVariables["PATH"] = toolsDir + ":" + psi.EnvironmentVariables["PATH"];
            using (var p = Process.Start(psi))
            {
                p.StandardInput.WriteLine();
                var error = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(180000), "UiConsole did not end after Enter");
                output += error.Result;
            }
            string line = output.Split('\n').FirstOrDefault(l => l.StartsWith("Sdb: "));
            Assert.True(line != null, output);
            string sdb = line.Substring(5).Trim();
            Assert.True(File.Exists(sdb), output);
            return sdb;
        }

        static object[][] Rows(string sdb, string sql)
        {
            using (var c = new SQLiteConnection { ConnectionString = "Data Source=" + sdb })
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = sql;
                using (var r = cmd.ExecuteReader())
                {
                    var rows = new System.Collections.Generic.List<object[]>();
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row);
                    }
                    return rows.ToArray();
                }
            }
        }

        static long Count(string sdb, string table)
        {
            return Convert.ToInt64(Rows(sdb, "SELECT COUNT(*) FROM " + table)[0][0]);
        }

        [Fact]
        public void CollectsThisMachineIntoTheSessionDatabase()
        {
            string output;
            string sdb = RunConsole(null, out output);

            string memory = string.Join("", Rows(sdb, "SELECT XmlObject FROM SdVarClassTbl WHERE Source LIKE '%Memory%'").Select(r => r[0].ToString()));
            Assert.DoesNotContain("<TotalPhys>0</TotalPhys>", memory);
            Assert.Contains("<TotalPhys>", memory);
            Assert.True(Count(sdb, "NixProcesses") > 0, output);
            Assert.True(Count(sdb, "NixCpuInfo") > 0, output);
            Assert.True(Count(sdb, "NicIpTbl") > 0, output);
            Assert.True(Count(sdb, "FsDriveTbl") > 0, output);
            // ScNetworkInfo's text files, each its own named command: none a duplicate of another
            var network = Rows(sdb, "SELECT Source_LTH, RunStatusI FROM SdCmdTbl WHERE Source_LTH LIKE 'Alvovio.Diag.Os.ScTextFiles.%'");
            Assert.True(network.Length >= 5, output);
            Assert.All(network, r => Assert.Equal((long)Alvovio.Diag.Tables.SdCmdTbl.Status.RanOk, Convert.ToInt64(r[1])));
            Assert.True(Count(sdb, "TextFiles WHERE Groups_LTH = 'Network'") > 0, output);
        }

        /// <summary>
        /// The system collector stores the zone's offset from UTC in whole seconds: UTC+5:30 is 19800.
        /// </summary>
        [Fact]
        public void StoresTheLocalOffsetFromUtc()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            string output, sdb;
            try { sdb = RunConsole(null, out output); }
            finally { Environment.SetEnvironmentVariable("TZ", zone); }
            Assert.Equal("19800", Rows(sdb, "SELECT Value FROM SdVarTbl WHERE Name = 'LocalTimeSecondsOffsetFromUtc'").Single()[0].ToString());
        }

        /// <summary>
        /// A tool that writes more to standard error than its pipe holds before its output still ends,
        /// and its output is read.
        /// </summary>
        [Fact]
        public void ReadsAToolsOutputPastAFullErrorStream()
        {
            var run = System.Threading.Tasks.Task.Run(() => NixCmd.StringsOut("sh", "-c \"head -c 200000 /dev/zero >&2; echo done\""));
            Assert.True(run.Wait(60000), "the tool did not end");
            Assert.Equal(new[] { "done" }, run.Result);
        }

        static void Tool(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "#!/bin/sh\ncat <<'EOF'\n" + text + "EOF\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        /// <summary>
        /// The Linux collectors as BeforeProductPlugins runs them (every PreCollect, then every
        /// Collect) over the output of the tools they run, found first on PATH.
        /// </summary>
        [Fact]
        public void ParsesTheOutputOfTheLinuxTools()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tools" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Tool(dir, "free",
                "              total        used        free      shared  buff/cache   available\n" +
                "Mem:         1048576      524288      262144        1024      262144      500000\n" +
                "Swap:         2097152           0     2097152\n");
            Tool(dir, "ps",
                "F   UID   PID  PPID PRI  NI    VSZ   RSS WCHAN  STAT TTY        TIME COMMAND\n" +
                "4     0     1     0  20   0  42476  3816 -      Ss   ?         10:51 /usr/lib/systemd/systemd --switched-root --system\n" +
                "1     0    12     2 -100  -      0     0 -      S    ?          0:00 [migration/0]\n");
            Tool(dir, "route",
                "Kernel IP routing table\n" +
                "Destination     Gateway         Genmask         Flags Metric Ref    Use Iface\n" +
                "0.0.0.0         172.17.72.1     0.0.0.0         UG    0      0        0 em1\n");
            Tool(dir, "lscpu",
                "Architecture:          x86_64\n" +
                "CPU(s):                6\n" +
                "CPU MHz:               2394.454\n");
            Tool(dir, "rpm", "bash#5.1.8#6.el9#7738634#Mon 01 Jan 2024 10:00:00 AM UTC\n");

            // the console's start-up: its UiProperties (progress texts are translated through its language database)
            var file = TestSession.Start(dir);
            string sdb = file.FileNameInTemp;

            var collectors = new[] { typeof(ScMemory), typeof(ScLinuxProcesses), typeof(ScKernelRoute), typeof(ScInstalledPackages),
                                     typeof(ScMemory).Assembly.GetType("Alvovio.Help.DC.ScCpu") }
                .Select(t => (MultiThreadCollector)Activator.CreateInstance(t, true)).ToList();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                collectors.ForEach(c => c.PreCollect());
                collectors.ForEach(c => c.Collect(new ObjectName()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                file.Dispose();
            }

            string memory = string.Join("", Rows(sdb, "SELECT XmlObject FROM SdVarClassTbl WHERE Source LIKE '%Memory%'").Select(r => r[0].ToString()));
            Assert.Contains("<TotalPhys>1048576</TotalPhys>", memory);
            Assert.Contains("<AvailPhys>262144</AvailPhys>", memory);
            Assert.Contains("<MemoryLoad>75</MemoryLoad>", memory);
            Assert.Contains("<TotalPageFile>2097152</TotalPageFile>", memory);

            var processes = Rows(sdb, "SELECT PID_LTH, NiceValue_LTH, Command_LTH, VSZ_LTH FROM NixProcesses ORDER BY PID_LTH");
            Assert.Equal(2, processes.Length);
            Assert.Equal("/usr/lib/systemd/systemd --switched-root --system", processes[0][2]);
            Assert.Equal("-", processes[1][1]);

            var routes = Rows(sdb, "SELECT Gateway_LTH, Interface_LTH FROM NixKernelRoute");
            Assert.Equal("172.17.72.1", routes.Single()[0]);

            Assert.Equal("6", Rows(sdb, "SELECT CpuCounts_LTH FROM NixCpuInfo").Single()[0].ToString());
            var model = Rows(sdb, "SELECT LogicalCPUCount_LTH, MHz_LTH FROM CpuModel").Single();
            Assert.Equal(6L, Convert.ToInt64(model[0]));
            Assert.Equal(2394L, Convert.ToInt64(model[1]));

            var package = Rows(sdb, "SELECT PkgName_LTH, PkgVersion_LTH, PkgRelease_LTH, PkgSize_LTH FROM NixInstalledPkg").Single();
            Assert.Equal("bash", package[0]);
            Assert.Equal(7738634L, Convert.ToInt64(package[3]));
            TestSession.End(file, dir);
        }
    }
}
