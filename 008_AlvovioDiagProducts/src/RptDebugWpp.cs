namespace Alvovio.Diag.Products
{
    using System;

    using Alvovio.Diag.Framework;

    /// <summary>
    /// Debug status checks that read the "VpDebugLogCfg" registry value with an empty expected value.
    /// </summary>
    class Vpdebug : RptDebugStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Vpdebug" /> class.
        /// </summary>
        /// <param name="reporter">The reporter using thsi class.</param>
        /// <param name="loggingName">Name of the logging.</param>
        public Vpdebug(Reporter reporter, String loggingName)
            : base(reporter, loggingName)
        {
            RegistryConfiguration("VpDebugLogCfg", String.Empty);
            Boolean debugLogPresent = DebugLogPresent("VpDebugLogInfo");

            // The age and free-space checks run only when the log exists. The running-time check
            // runs only when the log was modified recently and is using free space.
            if (debugLogPresent)
            {
                Boolean modifiedRecently = DebugLogModifiedRecently();
                Boolean usingFreeSpace = DebugLogUsingFreeSpace();

                if (modifiedRecently && usingFreeSpace)
                {
                    DebugLogTotalRunningTime();
                }
            }

            // Runs on every path, so the tests are updated even when no log was found.
            UpdateTests();
        }
    }

    /// <summary>
    /// Same check sequence as Vpdebug, but it reads "WPPLogCfg" with an expected value of "0".
    /// </summary>
    class Wpp_etl : RptDebugStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Wpp_etl" /> class.
        /// </summary>
        /// <param name="reporter">The reporter using thsi class.</param>
        /// <param name="loggingName">Name of the logging.</param>
        public Wpp_etl(Reporter reporter, String loggingName)
            : base(reporter, loggingName)
        {
            RegistryConfiguration("WPPLogCfg", "0");
            Boolean debugLogPresent = DebugLogPresent("VpDebugLogInfo");

            if (debugLogPresent)
            {
                Boolean modifiedRecently = DebugLogModifiedRecently();
                Boolean usingFreeSpace = DebugLogUsingFreeSpace();

                if (modifiedRecently && usingFreeSpace)
                {
                    DebugLogTotalRunningTime();
                }
            }

            UpdateTests();
        }
    }    
}
