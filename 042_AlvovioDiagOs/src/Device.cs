namespace Alvovio.Diag.Os
    {
    /// <summary>
    /// Network adapter device
    /// </summary>
    public class Device
        {
        /// <summary>
        /// Nic Name
        /// </summary>
        public string Name
            {
            get;
            set;
            }
 
        /// <summary>
        /// Pnp Device Id
        /// </summary>
        public string PnpDeviceId
            {
            // PNPDeviceID from WMI, or empty when null; it is compared case-insensitively.
            get;
            set;
            }
 
        /// <summary>
        /// Interface Index
        /// </summary>
        public string InterfaceIndex
            {
            // WMI InterfaceIndex as text, or empty when it is null.
            get;
            set;
            }
        }
    }
