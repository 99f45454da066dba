using System.Collections.Generic;

namespace Alvovio.Diag.Os
    {
    /// <summary>
    /// Network adapter driver details
    /// </summary>
    public class DeviceDetails
        {
        /// <summary>
        /// Driver Name
        /// </summary>
        public string Name
            {
            // Set from the matching Win32_NetworkAdapter name.
            get;
            set;
            }
 
        /// <summary>
        /// Driver Pnp Signed
        /// </summary>
        public string PnPSignedDriver
            {
            // The PNP device id left after the WMI path prefix and quotes are removed.
            get;
            set;
            }
 
        /// <summary>
        /// Cim Data File
        /// </summary>
        public string CIMDataFile
            {
            // The raw WMI CIM_DataFile reference.
            get;
            set;
            }
 
        /// <summary>
        /// Valid Inf Path
        /// </summary>
        public string ValidInfPath
            {
            // The INF path with the CIM prefix and quotes removed.
            get;
            set;
            }
 
        /// <summary>
        /// File Names
        /// </summary>
        public List<string> DriverFiles
            {
            // Full paths of the files listed in the INF SourceDisksFiles section.
            get;
            set;
            }
 
        /// <summary>
        /// Interface Index is used as fk to Nic collector
        /// </summary>
        public string InterfaceIndex
            {
            // Kept as text from WMI; an empty value parses to 0.
            get;
            set;
            }
        }
    }
