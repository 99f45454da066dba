using Alvovio.Diag.Os;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// AlvovioEndpointProtection.Cloud
    /// </summary>
    public class SCSProductSettings : AlvovioSecurityProductSettings
    {
        /// <summary>
        /// Matches only one of the two PRODUCTNAME values the factory maps to SCS, so an install
        /// named "Alvovio Unified Endpoint Protection" does not match this in CollectProduct.
        /// </summary>
        public static string SCS_InstalledAppName = "Alvovio Endpoint Protection Cloud";
        public override string Prod_InstalledAppName { 
            get{
                return SCS_InstalledAppName;
            }
        }

        public override string Prod_ShortName
        {
            get
            {
                return "SCS";
            }
        }
        public override string Prod_LongName
        {
            get
            {
                return "SCS_LT";
            }
        }

        public override List<ScService> Services
        {
            get
            {
               // The same NIS service list that EPCloud uses.
               return NISServices.CurrentServices;
            }
        }

    }
}
