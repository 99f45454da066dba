/*
 * Supplies the minimal OS collectors. The property builds a new list of six multi-thread
 * collectors on every read, and RunCollectors runs the CPU, .NET and page-file collectors
 * directly.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    public class MinimalOsCollectors : IMinimalOsCollectors
    {
        public List<MultiThreadCollector> MultiThreadCollectors
        {
            get
            {
                // A new list is built on each get, so each caller receives its own collector
                // instances.
                var list = new List<MultiThreadCollector>();
                list.Add(new ScMemory());
                list.Add(new ScSystemInformation(false));
                list.Add(new OsDosEnvironment());
                list.Add(new WinFolders());
                list.Add(new ScCurrentCulture());
                list.Add(new ScSdSystem());
                return list;
            }
        }

        public void RunCollectors()
        {
            var ns = new ObjectName();
            CpuInfo.Collect();
            // Both direct collectors share one new ObjectName and receive null as the second
            // argument.
            new ScDotNet().DirectCmd(ns, null);
            new ScPageFile().DirectCmd(ns, null);
        }
    }
}
