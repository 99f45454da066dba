/*
 * Detects the installed endpoint edition from PRODUCTNAME and PRODUCTVERSION under the product's
 * GUID key in the 32-bit Selsarex registry view, caching the matching settings object in static
 * fields. GetCurrentSCProductBuildSetting never returns null: when the key is missing or
 * unreadable or the name is unrecognised it returns an SCS settings object with IsInstalled false.
 */
using Alvovio.Diag.Framework.Win;
using System;
using System.Security.Policy;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// call to Get the Product version and setting
    /// </summary>
    public class ProductSettingsFactory
    {
        /// <summary>
        /// Set only when an installed edition is detected; otherwise stays null.
        /// </summary>
        public static AlvovioSecurityProductSettings CurrentAlvovioSecurityProdBuildSetting = null;
        /// <summary>
        /// Cache; after the first call, fallback included, the registry is not read again.
        /// </summary>
        private static AlvovioSecurityProductSettings CurrentSCProdBuildSetting = null;

        /// <summary>
        /// called to know whether its installed or not
        /// </summary>
        internal bool Installed(out AlvovioSecurityProductSettings product) {
            // Returns true only for a detected installation; product is assigned even when false.
            product = GetCurrentSCProductBuildSetting();
            return product != null &&  product.IsInstalled;
        }

        /// <summary>
        /// Called to get the Current Product Version details
        /// </summary>
        public static AlvovioSecurityProductSettings GetCurrentSCProductBuildSetting() {
            if (CurrentSCProdBuildSetting == null) {
                try {
                    //find installed by reg key
                    using (RegKey key = RegKey.Open(@"HKLM\Software\Selsarex\{0C55C096-0F1D-4F28-AAA2-85EF591126E7}", Framework.SystemView.Selsarex32)) {
                        if (key != null) {
                            var prodName = key.GetStringValue("PRODUCTNAME", "");
                            // Two names map to SCS settings; any other name leaves the setting
                            // null.
                            switch (prodName) {
                                case "Endpoint Protection.cloud":
                                    CurrentSCProdBuildSetting = new EPCloudProductSettings(){ IsInstalled=true };
                                    break;
                                case "Alvovio Unified Endpoint Protection":
                                case "Alvovio Endpoint Protection Cloud":
                                    CurrentSCProdBuildSetting = new SCSProductSettings(){ IsInstalled=true };
                                    break;
                                default:
                                    break;
                            }
                            // With an unrecognised name the setting is still null, so this throws
                            // and the catch leads to the fallback below; the Version setter parses
                            // each dot-separated part as an integer, so a non-numeric part throws
                            // here after the edition is chosen.
                            CurrentSCProdBuildSetting.Version = key.GetStringValue("PRODUCTVERSION", "");
                        }
                    }
                } catch {
                    //NOP
                }
                //if not selct the SCS by Default
                CurrentSCProdBuildSetting = CurrentSCProdBuildSetting ?? new SCSProductSettings() ;
                //setting it
                if (CurrentSCProdBuildSetting.IsInstalled) { 
                    CurrentAlvovioSecurityProdBuildSetting = CurrentSCProdBuildSetting;
                }
            }

            return CurrentSCProdBuildSetting;
        }
    }
}
