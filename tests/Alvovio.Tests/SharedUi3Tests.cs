using System;
using Alvovio.Diag.Framework;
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
    }
}
