/*
 * Console entry point. It sets up the shared UI properties with a command-line wrapper, registers
 * the OS-specific types and runs any optional background initialization. It then hands control to
 * ConsoleUi. Init runs before registration, which receives the initialized properties.
 */
using System.Reflection;
using Alvovio.Diag;
using Alvovio.Help.Globals;
using Alvovio.Help.Startup;
using Alvovio.Help.UI;

namespace Alvovio.Help.UiConsole
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Reading Current runs the static constructor, which also sets the base
            // Help.UiProperties.Current; Create itself does nothing.
            UiProperties.Current.Create();

            UiProperties.Current.Init("SdLang.SdDb", "Alvovio Help", "supporttool", new CmdLine(args), Assembly.GetEntryAssembly());

            // The types of this OS (collectors, file system) are registered as the UI's start-up
            // does it (StartupManager.Initialize, StartupBrileRo); nothing else registers them here.
            SdFactory.RegisterAllInterfaces(UiProperties.Current);
            var registerTypes = OsApi.Create<RegisterTypes>(true);
            registerTypes.InitialRegister(true);
            registerTypes.BackgroundRegister(true);
            IStartupForOs startupForOs;
            // When TryCreate returns false, no implementation was found and background
            // initialization is skipped.
            if (SdFactory.TryCreate(out startupForOs))
                startupForOs.BackgroundInit();

            new ConsoleUi();
        }

        private class CmdLine: Alvovio.Help.CmdLine
        {
            public CmdLine(string[] args) : base(args)
            {
            }

            public override string QuoteForCommandLine(params string[] args)
            {
                return "";
            }

            public override string[] UnquoteCommandLine(string cmdline)
            {
                return new string[] {};
            }
        }
    }
}
