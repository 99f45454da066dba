/*
 * Settings for the Endpoint Protection.cloud edition, created by ProductSettingsFactory when
 * PRODUCTNAME equals EPCloud_InstalledAppName; its "EPCloud" short name makes the base class
 * report NIS as service and process name.
 */
using Alvovio.Diag.Os;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// EPCloud prod 
    /// </summary>
    public class EPCloudProductSettings : AlvovioSecurityProductSettings
    {
        /// <summary>
        /// Static, so EPMP compares against it without an instance to pick the NIS summary in
        /// CollectProduct.
        /// </summary>
        public static string EPCloud_InstalledAppName = "Endpoint Protection.cloud";
        public override string Prod_InstalledAppName { 
            get{
                return EPCloud_InstalledAppName;
            }
        }
        public override string Prod_ShortName
        {
            get
            {
                return "EPCloud";
            }
        }
        public override string Prod_LongName
        {
            get
            {
                return "EPCloud_LT";
            }
        }

        public override List<ScService> Services
        {
            get
            {
               // Same service list as the SCS edition.
               return NISServices.CurrentServices;
            }
        }
    }
}
