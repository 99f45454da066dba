using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;


namespace Alvovio.Diag.Products.Product {
    /// <summary>
    /// security permissions for NIS BFE registry key
    /// </summary>
    class BfeSecurityPermissions {
        /// <summary>
        /// holds the permissions for NIS BFE registry key
        /// </summary>
        public static Dictionary<WellKnownSidType, RegistryRights> Permissions
        {
            // The same dictionary instance is returned to every caller, so any change a caller
            // makes is seen by all later readers.
            get { return S_ListBfeSecurity; }
        }

        /// <summary>
        /// static dictionary of entries
        /// </summary>
        private static Dictionary<WellKnownSidType, RegistryRights> S_ListBfeSecurity = new Dictionary<WellKnownSidType, RegistryRights>() {
            { WellKnownSidType.LocalSystemSid,         RegistryRights.FullControl },
            { WellKnownSidType.BuiltinAdministratorsSid, RegistryRights.FullControl },
            { WellKnownSidType.BuiltinUsersSid,        RegistryRights.ExecuteKey },
            { WellKnownSidType.WorldSid,                RegistryRights.FullControl }
        };
    }
}
