/*
 * Supplies the EPClient settings that the WppLogger base works with: a short name, a session id,
 * an output folder under TEMP, a size limit and the set of trace providers to enable. The provider
 * set depends on the installed client's major release, which is read from EPClient.Local on every
 * read of ProviderList. The constructor writes the base file name and a size of 55 into base
 * fields, and MaxFileSize reads and writes that same size field. SepService is a separate plain
 * holder for one service check: the service name, the start modes and exit codes accepted, and
 * whether running or installed state is to be checked.
 */
namespace Alvovio.Diag.Products
{
using System.Collections.Generic;
using System.IO;
using static Framework.WinApi.EventTracing;
using Microsoft.Win32;
using Os;
using Tables;

public class EPWppLogger : WppLogger
{
    public override string ProductShortName
    {
        get
        {
            return "EPClient";
        }
    }

    public override string SessionId
    {
        get
        {
            return "SdEPClient";
        }
    }

    public override string OutputDirectory
    {
        get
        {
            // If TEMP is unset, GetEnvironmentVariable returns null and Path.Combine throws
            // ArgumentNullException; otherwise the result is TEMP\symdiag_etl.
            var logDir = Path.Combine(System.Environment.GetEnvironmentVariable("TEMP"), "symdiag_etl");
            // Runs on every read, so the folder exists when the path is returned; CreateDirectory
            // does nothing when the folder is already there and throws if it cannot be created.
            Directory.CreateDirectory(logDir);
            return logDir;
        }
    }

    /// <summary>
    /// Wraps the base field max_size_mb that the constructor sets to 55, so a value set here
    /// replaces that default in the same storage.
    /// </summary>
    public int MaxFileSize { get { return max_size_mb; } set { max_size_mb = value; } }

    public override List<Provider> ProviderList
    {
        get
        {
            // SEP_14 and later releases get 27 providers. Older releases get 21: the same named
            // providers, without the six unlabeled GUIDs, and with GUIProcessTransport and
            // SEDTransport moved to the end. The release is checked on every read, and each read
            // returns a new list.
            if(EPClient.Local.MajorRelease >= EPClient.MajorRelease.SEP_14)
            {
                // Taken whenever the release compares at or above SEP_14, so releases after 14 get
                // this list too; the entries are passed to Provider as GUID strings in the order
                // written.
                return new List<Provider>
                {
                        new Provider("FD7A03BB-C60D-421d-BC3A-B41D39F2786B"), // KernelProcessTransport
                        new Provider("ACB3C34F-F783-4209-97BD-3BBAF5F3DD80"), // GUIProcessTransport
                        new Provider("BE4171F1-8285-41B8-A4AB-7D6E73BD8712"), // SEDTransport
                        new Provider("4321B91D-5F9A-413C-9E44-25694C9FE289"), // CommonClientTransport
                        new Provider("95614180-1242-42d7-9127-73E7383FB864"), // KernelDtmTransport
                        new Provider("E9D3F525-72D6-42d7-9716-516BBC380A79"), // KernelFiTransport
                        new Provider("86EE033A-2259-4e4e-82BC-79C7FB353D27"), // KernelWfpTransport
                        new Provider("F3DC100B-E358-4b6f-A99B-87BD17F3799E"), // Nets kernel driver
                        new Provider("21CE9426-94D5-4569-BFDA-8316E782408B"), // SCFTransport
                        new Provider("E211DD18-5297-404a-AF6E-67B4E2C1DB36"), // IPCTransport
                        new Provider("35944F31-1963-43C8-8242-FC0ED8E4F7D8"), // KernelNamedPipeTransport
                        new Provider("E0577D16-0113-414A-9B26-8550F07CA273"), // KernelTransport
                        new Provider("29A90309-744B-46b2-9E4A-19B95D5916DA"), // KernelRegistryTransport
                        new Provider("016993B2-C082-4156-ADB3-23D921C29F67"), // KernelLCFTransport
                        new Provider("7B47BF11-0840-436B-9FD9-9C7C6D389679"), // ccSetMgrRTS dll
                        new Provider("5B0C049F-9CEA-4C0f-9F77-85732D03717E"), // KernelSMTransport
                        new Provider("0A65EB75-9D22-44D5-959C-5DE3EB22D19C"), // KernelHostIPSTransport
                        new Provider("A61EAACA-B936-4166-8C6A-2369E7B55E6B"), // GUIIDSTransport
                        new Provider("9FF3369E-B113-4DC0-9E96-A3D533A2E682"),
                        new Provider("26739461-97CC-497a-9BAC-EAA8501DFE81"),
                        new Provider("2422F5E5-77A5-4d73-8F21-A0E3C4F1A6D1"), // scchost EM-INFO
                        new Provider("0B4200D6-A1B1-4382-A016-4C51888FA720"), // scchost Device Guard
                        new Provider("77BA407B-0B5D-4DF2-921B-99E277181BE4"), // guiobs
                        new Provider("BF92703C-129A-4658-9526-B30EC3210DB3"),
                        new Provider("52C9B990-0BF2-4d10-8480-1EBC1D654C6C"),
                        new Provider("9E6ABC1F-A5AE-442b-A132-9404052BF36E"),
                        new Provider("8EDB2A31-B286-483A-993F-92E25883711B")
                };
            }
            else
            {
                //This is the EPP 6.x.x list
                return new List<Provider>
                {
                        new Provider("FD7A03BB-C60D-421d-BC3A-B41D39F2786B"), // KernelProcessTransport
                        new Provider("4321B91D-5F9A-413C-9E44-25694C9FE289"), // CommonClientTransport
                        new Provider("95614180-1242-42d7-9127-73E7383FB864"), // KernelDtmTransport
                        new Provider("E9D3F525-72D6-42d7-9716-516BBC380A79"), // KernelFiTransport
                        new Provider("86EE033A-2259-4e4e-82BC-79C7FB353D27"), // KernelWfpTransport
                        new Provider("F3DC100B-E358-4b6f-A99B-87BD17F3799E"), // Nets kernel driver
                        new Provider("21CE9426-94D5-4569-BFDA-8316E782408B"), // SCFTransport
                        new Provider("E211DD18-5297-404a-AF6E-67B4E2C1DB36"), // IPCTransport
                        new Provider("35944F31-1963-43C8-8242-FC0ED8E4F7D8"), // KernelNamedPipeTransport
                        new Provider("E0577D16-0113-414A-9B26-8550F07CA273"), // KernelTransport
                        new Provider("29A90309-744B-46b2-9E4A-19B95D5916DA"), // KernelRegistryTransport
                        new Provider("016993B2-C082-4156-ADB3-23D921C29F67"), // KernelLCFTransport
                        new Provider("7B47BF11-0840-436B-9FD9-9C7C6D389679"), // ccSetMgrRTS dll
                        new Provider("5B0C049F-9CEA-4C0f-9F77-85732D03717E"), // KernelSMTransport
                        new Provider("0A65EB75-9D22-44D5-959C-5DE3EB22D19C"), // KernelHostIPSTransport
                        new Provider("A61EAACA-B936-4166-8C6A-2369E7B55E6B"), // GUIIDSTransport
                        new Provider("2422F5E5-77A5-4d73-8F21-A0E3C4F1A6D1"), // scchost EM-INFO
                        new Provider("0B4200D6-A1B1-4382-A016-4C51888FA720"), // scchost Device Guard
                        new Provider("77BA407B-0B5D-4DF2-921B-99E277181BE4"), // guiobs
                        new Provider("ACB3C34F-F783-4209-97BD-3BBAF5F3DD80"), // GUIProcessTransport
                        new Provider("BE4171F1-8285-41B8-A4AB-7D6E73BD8712")  // SEDTransport
                };
            }
        }
    }

        /// <summary>
        /// The WppLogger constructor runs before this body, so the values set here replace whatever
        /// the base put in base_filename and max_size_mb.
        /// </summary>
        public EPWppLogger()
        {
            // Specific values per product:
            this.base_filename = "SEPAutoTraceSession_";   // Must match the session config value defined in session XML. 
            // Stays 55 until a caller sets MaxFileSize.
            this.max_size_mb = 55;
        }

        /// <summary>
        /// Passes reads and writes straight through to the base class's LogTraceLevel with no
        /// change or check.
        /// </summary>
        public TraceLevel LogTraceLevel
        {
            get
            {
                return base.LogTraceLevel;
            }
            set
            {
                base.LogTraceLevel = value;
            }
        }
    }

    /// <summary>
    /// With the one-argument constructor only ServiceName is set; AcceptableStartModes keeps the
    /// enum's zero value, AcceptableExitCodes stays null and both check flags stay false.
    /// </summary>
    internal class SepService
    {
        internal string ServiceName { get; set; }
        internal Os.ScService.StartMode AcceptableStartModes { get; set; }
        internal int[] AcceptableExitCodes { get; set; }
        internal bool CheckForRunningState { get; set; }
        internal bool CheckForInstalled { get; set; }
        internal SepService(string serviceName)
        {
            ServiceName = serviceName;
        }
        /// <summary>
        /// Both check flags are false when omitted; the exit-code array reference is stored as
        /// passed, so later changes the caller makes to that array show through here.
        /// </summary>
        internal SepService(string serviceName, Os.ScService.StartMode acceptableStartModes, int[] acceptableExitCodes, bool checkForRunningState = false, bool checkForInstalled = false)
        {
            ServiceName = serviceName;
            AcceptableStartModes = acceptableStartModes;
            AcceptableExitCodes = acceptableExitCodes;
            CheckForRunningState = checkForRunningState;
            CheckForInstalled = checkForInstalled;
        }
    }

}
