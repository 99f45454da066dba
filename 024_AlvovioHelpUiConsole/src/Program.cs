using System.Reflection;
using Alvovio.Help.UI;

namespace Alvovio.Help.UiConsole
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Create does nothing itself. Touching Current runs the static constructor, which
            // registers this instance as the base UiProperties.Current before Init runs.
            UiProperties.Current.Create();

            UiProperties.Current.Init("SdLang.SdDb", "Alvovio Help", "supporttool", new CmdLine(args), Assembly.GetEntryAssembly());

            // Program ends when this constructor returns after Enter.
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
