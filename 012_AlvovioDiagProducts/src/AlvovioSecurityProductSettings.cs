using Alvovio.Diag.Os;
using Alvovio.Diag.Products.Report.Selsarex;
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// All Alvovio products Version settings class
    /// </summary>
    public abstract class AlvovioSecurityProductSettings : IServiceSettings
    {
        /// <summary>
        /// NIS,ECJ,SAHST,EPCloud,SCS
        /// </summary>
        public abstract string Prod_ShortName { get; }

        /// <summary>
        /// NIS,ECJ,SAHST,EPCloud_LT,SCS_LT
        /// </summary>
        public abstract string Prod_LongName { get; }

        /// <summary>
        /// Endpoint Protection.cloud or Alvovio Endpoint protection Cloud
        /// Used in cmd line installers to trigger silent install
        /// </summary>
        public abstract string Prod_InstalledAppName { get; }

        /// <summary>
        /// {0C55C096-0F1D-4F28-AAA2-85EF591126E7}
        /// </summary>
        public string Prod_GUID { get; set; }

        /// <summary>
        /// SearchKBUrl
        /// </summary>
        public string Prod_SearchKbUrl { get; set; }

        /// <summary>
        /// Browse Forum Url
        /// </summary>
        public string Prod_BrowseForumUrl { get; set; }

        private string _Version;
        public int MajorVersion { get; internal set; }
        public int MinorVersion { get; internal set; }
        public int PatchVersion { get; internal set; }
        public int BuildVersion { get; internal set; }
        public string Version {
            get { return _Version; }
            set {
                if (_Version != value) {
                    _Version = value;
                    // A null value throws here, and a non-numeric part throws FormatException;
                    // parts beyond the fourth are ignored.
                    string[] parts = _Version.Split('.');
                    // Fields for parts that are missing keep their earlier values and are not
                    // reset to zero.
                    if (parts.Length >= 1) MajorVersion = Convert.ToInt32(parts[0]);
                    if (parts.Length >= 2) MinorVersion = Convert.ToInt32(parts[1]);
                    if (parts.Length >= 3) PatchVersion = Convert.ToInt32(parts[2]);
                    if (parts.Length >= 4) BuildVersion = Convert.ToInt32(parts[3]);
                }
            }
        }

        /// <summary>
        /// List of services of the product
        /// </summary>
        public abstract List<ScService> Services { get; }

        /// <summary>
        /// NIS,ECJ,SAHST,EPCloud,SCS
        /// </summary>
        public virtual string ServiceName {
            get {
                // EPCloud's service and process go by the name "NIS"; every other product uses its
                // short name.
                if (Prod_ShortName == "EPCloud") return "NIS";
                return Prod_ShortName;
            }
        }
        public virtual string ProcessName {
            get {
                if (Prod_ShortName == "EPCloud") return "NIS";
                return Prod_ShortName;
            }
        }
        public bool IsInstalled { get; set; }
    }
}
