using System;

namespace Alvovio.Diag.Framework
{
    public class CmdLine : Alvovio.Help.CmdLine
    {
        public CmdLine(String[] commandLine) : base(AsHandedOn(commandLine))
        {
        }

        /// <summary>
        /// The launcher (046 Program.LaunchGui) hands on its whole command line: its own path
        /// first, as it was typed (with or without .exe), then its arguments, with its switches
        /// -net2, -net3 and -net4 (which pick the interface build). The interface reads the
        /// arguments without them.
        /// </summary>
        static String[] AsHandedOn(String[] commandLine)
        {
            var args = new System.Collections.Generic.List<String>(commandLine ?? new String[0]);
            if (args.Count > 0 && (args[0].EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || args[0].EndsWith("RunSymDiag", StringComparison.OrdinalIgnoreCase)))
                args.RemoveAt(0);
            args.RemoveAll(a => a.Equals("-net2", StringComparison.OrdinalIgnoreCase) || a.Equals("-net3", StringComparison.OrdinalIgnoreCase) || a.Equals("-net4", StringComparison.OrdinalIgnoreCase));
            return args.ToArray();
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
