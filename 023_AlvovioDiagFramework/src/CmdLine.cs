using System;

namespace Alvovio.Diag.Framework
{
    public class CmdLine : Alvovio.Help.CmdLine
    {
        public CmdLine(String[] commandLine) : base(commandLine)
        {
        }

        /// <summary>
        /// Delegates quoting and splitting to the Windows file-system helpers so they follow the
        /// platform's command-line rules.
        /// </summary>
        public override string QuoteForCommandLine(params string[] args)
        {
            return Alvovio.Diag.Framework.WinApi.FileSystem.QuoteForCommandLine(args, 0);
        }

        public override string[] UnquoteCommandLine(string cmdline)
        {
            return Alvovio.Diag.Framework.WinApi.FileSystem.UnquoteCommandLine(cmdline);
        }
    }
}
