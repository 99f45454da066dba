namespace Alvovio.Diag.Os
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Alvovio.Help.DC;

    /// <summary>
    /// Linux OS specific collectors.
    /// </summary>
    public class MinimalOsCollectors : Alvovio.Help.DC.MinimalOsCollectors
    {
        /// <summary>
        /// Gets the list of multi-thread collectors that need to be run during the MINIMAL run.
        /// <list type="Bullet">
        /// <item>SC_Memory</item>
        /// <item>OS_Env (Our own environment variables)</item>
        /// <item>SC_SystemInformation</item>
        /// </list>
        /// </summary>
        public override List<MultiThreadCollector> MultiThreadCollectors
        {
            // The suppression sits on the getter, which contains no loop or string concatenation.
            [SuppressMessage("Microsoft.Performance", "CA1818:DoNotConcatenateStringsInsideLoops", Justification = "Reviewed")]
            get
            {
                // A new list is built on every read, so callers may add or remove entries without
                // affecting later reads or other callers; this override replaces the base list
                // rather than extending it.
                return new List<MultiThreadCollector>() 
                {
                    new Alvovio.Help.DC.ScMemory(), 
                    new Alvovio.Help.DC.OsLinuxEnvironment(), 
                    new Alvovio.Help.DC.ScSystemInformation()                    
                };
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the MinimalOSCollectors class.
        /// </summary>
        public MinimalOsCollectors()
        {
        }
    }
}
