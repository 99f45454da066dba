using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The UI's scripts: a plug-in's condition (usersettings.RunPlugin) is C# compiled in memory and run
    /// through ScriptSharp; only a boxed true adds the plug-in's views.
    /// </summary>
    public class SharedUi3Tests
    {
        [Fact]
        public void PluginConditionScriptRuns()
        {
            var ss = new ScriptSharp();
            ss.Code = "public class Condition { public object Run(params object[] list) { return list.Length == 0 && System.IO.Path.DirectorySeparatorChar != 'x'; } }";
            Assert.Equal(true, ss.Run());
        }

        [Fact]
        public void PluginConditionThatDoesNotCompileThrows()
        {
            var ss = new ScriptSharp { Code = "public class Condition { public object Run(params object[] list) { return undefined; } }" };
            Assert.ThrowsAny<Exception>(() => ss.Run());
        }

        /// <summary>
        /// The merge wizard takes a saved report in only when this program reads its version (a
        /// 2.1 session database), without opening it as the session.
        /// </summary>
        [Fact]
        public void MergeTakesOnlyReportsOfThisVersion()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-merge-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Db.DbFactory = DbFactory.Init(bin, PlatformId.Unix);
                SdMessageBox.IsDisplayedByConsole = true;
                string template = Path.Combine(dir, "ValreFen.SdDb");
                Assert.Equal(CreateDb.Status.Ok, new CreateDb(Path.Combine(bin, "ValreFen.dll"), template).New());

                string current = Path.Combine(dir, "current.sddb"), older = Path.Combine(dir, "older.sddb");
                File.Copy(template, current);
                File.Copy(template, older);
                using (var db = new Db(current, new ObjectName(), false)) DbVar.Set(db, "Version.Sd", "2.1.7");
                using (var db = new Db(older, new ObjectName(), false)) DbVar.Set(db, "Version.Sd", "2.0.3");

                Assert.True(new ReportFile(current, false).TryOpenFile());
                Assert.False(new ReportFile(older, false).TryOpenFile());
                Assert.False(new ReportFile(Path.Combine(dir, "missing.sdbz"), false).TryOpenFile());
            }
            finally
            {
                Db.ForceClose(Path.Combine(dir, "current.sddb"));
                Db.ForceClose(Path.Combine(dir, "older.sddb"));
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }
    }
}
