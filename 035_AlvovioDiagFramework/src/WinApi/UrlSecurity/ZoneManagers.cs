namespace Alvovio.Diag.Framework.WinApi.UrlSecurity
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// The URL security manager of Windows (CLSID_InternetSecurityManager, urlmon) through
    /// IInternetSecurityManager.
    /// </summary>
    public static class InternetSecurityManager
    {
        static readonly Guid CLSID_InternetSecurityManager = new Guid("7b8a2d94-0ac9-11d1-896c-00c04fb6bfc4");

        /// <summary>The site patterns mapped to the zone, in the order Windows enumerates them.</summary>
        public static List<string> GetZoneMapping(UrlZone zone)
        {
            var mappings = new List<string>();
            var manager = (IInternetSecurityManager)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_InternetSecurityManager));
            try
            {
                IEnumString patterns;
                Marshal.ThrowExceptionForHR(manager.GetZoneMappings(zone, out patterns, 0));
                var one = new string[1];
                while (patterns.Next(1, one, IntPtr.Zero) == 0)
                    mappings.Add(one[0]);
            }
            finally
            {
                Marshal.ReleaseComObject(manager);
            }
            return mappings;
        }
    }

    /// <summary>
    /// The URL zone manager of Windows (CLSID_InternetZoneManager, urlmon) through IInternetZoneManager.
    /// </summary>
    public class InternetZoneManager
    {
        static readonly Guid CLSID_InternetZoneManager = new Guid("7b8a2d95-0ac9-11d1-896c-00c04fb6bfc4");

        /// <summary>The zone's logon policy (the URLACTION_CREDENTIALS_USE action).</summary>
        public CredentailUse GetZonePolicyCredentialUse(UrlZone zone)
        {
            var manager = (IInternetZoneManager)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_InternetZoneManager));
            IntPtr policy = Marshal.AllocCoTaskMem(sizeof(uint));
            try
            {
                Marshal.ThrowExceptionForHR(manager.GetZoneActionPolicy(zone, UrlAction.CredentialsUse, policy, sizeof(uint), UrlZoneReg.Default));
                return (CredentailUse)(uint)Marshal.ReadInt32(policy);
            }
            finally
            {
                Marshal.FreeCoTaskMem(policy);
                Marshal.ReleaseComObject(manager);
            }
        }
    }
}
