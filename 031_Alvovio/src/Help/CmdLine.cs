/*
 * Nix command-line helper whose quoting override always returns an empty string and whose
 * unquoting override always returns an empty array.
 */
namespace Alvovio.Help
{
namespace DC
{
namespace Nix
{
    public class CmdLine : Help.CmdLine
    {
        public CmdLine(string[] args) : base(args)
        {
        }

        public override string QuoteForCommandLine(params string[] args)
        {
            return @"";
        }

        public override string[] UnquoteCommandLine(string cmdline)
        {
            return new string[0];
        }
    }
}
}
}
