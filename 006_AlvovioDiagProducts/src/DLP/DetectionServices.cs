/*
 * Supplies the fixed list of Data Loss Detection services to check, choosing the Linux or Windows
 * variant from the host file system. Both the report and the collector in this folder read it
 * through List.
 */
namespace Alvovio.Diag.Products.DLP
{
    using System.Collections.Generic;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Os;
    using Alvovio.Help.DataCollector.FileSys;

    class DetectionServices
    {
        /// <summary>
        /// The Linux service names contain a space and the Windows names below do not. Both entries
        /// share the same start mode, expected status and flags.
        /// </summary>
        private static readonly List<ScService> _LinuxServices = new List<ScService>
                                                                     {
                                                                         new ScService("Evsalor Monitor", ScService.StartMode.AnyEnabled,  RptServices.StatusOk, true, true, true),
                                                                         new ScService("Evsalor Update", ScService.StartMode.AnyEnabled, RptServices.StatusOk, true, true, true)
                                                                     };

        private static readonly List<ScService> _WinServices = new List<ScService>
                                                                   {
                                                                       new ScService("EvsalorMonitor", ScService.StartMode.AnyEnabled, RptServices.StatusOk, true, true, true),
                                                                       new ScService("EvsalorUpdate", ScService.StartMode.AnyEnabled, RptServices.StatusOk, true, true, true)
                                                                   };


        internal List<ScService> List
        {
            // Returns the shared static list itself, not a copy, so every caller sees the same
            // instance.
            get { return FileUtils.IsLinuxFileSystem ? _LinuxServices : _WinServices; }
        }
    }
}
