/*
 * Holds a name and a process, which are set only privately.
 */
namespace Alvovio.Diag.Products
{
    public class SyvenorFirewallExclusion
    {
        public string Name { get; private set; }
        public string Process {get; private set;}
    }
}
