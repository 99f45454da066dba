/*
 * Supplies the Linux set of diagnostic collectors through IMinimalOsCollectors. Each read of
 * MultiThreadCollectors builds a fresh list of ten new collector objects, so no collector state
 * carries over from one read to the next.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os.Linux
{
    // inside the namespace, so the Linux collectors win over the Windows ones of Alvovio.Diag.Os
    using Alvovio.Help.DC;

    public class MinimalOsCollectors : IMinimalOsCollectors
    {
        #region Interface Methods

        /// <summary>
        /// Each get constructs new instances, so whatever a collector gathers in OnPreCollect lives
        /// only in the list returned by that read.
        /// </summary>
        public System.Collections.Generic.List<MultiThreadCollector> MultiThreadCollectors
        {
            get
            {
                return new System.Collections.Generic.List<MultiThreadCollector>()
                {
                    new ScMemory(),
                    new OsLinuxEnvironment(),
                    new ScSystemInformation(true),
                    new ScSdSystem(),
                    new ScCpu(),
                    new ScKernelRoute(),
                    new ScNetworkInfo(),
                    new ScInstalledPackages(),
                    new ScLinuxProcesses(),
                    new ScServices(),
                };
            }
        }

        public void RunCollectors()
        {
        }

        #endregion

        #region Service Methods

        #endregion
    }
}
