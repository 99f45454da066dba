/*
 * Holds the NBU DLL file name constant and NbuService, a plain settings record describing one
 * service check. The record gives the service name, its acceptable start modes and exit codes, and
 * whether running state and installation should be checked.
 */
#region

using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;

#endregion

namespace Alvovio.Diag.Products
{
    internal class NBU
    {
        internal const string NBUDll = "NBU.dll";
    }

    class NbuService
    {
        internal string ServiceName { get; set; }


        internal ScService.StartMode AcceptableStartModes { get; set; }


        internal int[] AcceptableExitCodes { get; set; }


        internal bool CheckForRunningState { get; set; }


        internal bool CheckForInstalled { get; set; }


        /// <summary>
        /// The name-only form leaves the exit codes null, both flags false and the start mode at
        /// its default.
        /// </summary>
        internal NbuService(string serviceName)
        {
            ServiceName = serviceName;
        }
        internal NbuService(string serviceName, ScService.StartMode acceptableStartModes, int[] acceptableExitCodes,
            bool checkForRunningState = false, bool checkForInstalled = false)
        {
            ServiceName = serviceName;
            AcceptableStartModes = acceptableStartModes;
            AcceptableExitCodes = acceptableExitCodes;
            CheckForRunningState = checkForRunningState;
            CheckForInstalled = checkForInstalled;
        }
    }
}
