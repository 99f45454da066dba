/*
 * Repairs the BFE service registry configuration from a fixed set of expected keys and values,
 * then adds allow rules to the BFE key's access control. DoFix needs ProductSettings set and
 * chooses the NSB_ or NS_ entry set by hasBackupComponent for the stored OS type and architecture.
 * It writes every value under the machine Services key and then calls SetKeySecurity. It reports
 * success with a reboot request, and registry exceptions propagate to the caller.
 */
using System.Collections.Generic;

using System.Security.AccessControl;
using System.Security.Principal;

using static Alvovio.Diag.Framework.SdOs;
using Microsoft.Win32;
using Alvovio.Diag.Products.Product;
using Alvovio.Diag.Reporting;

namespace Alvovio.Diag.Products
{
    public class RHC_BfeAutofix
    {

        public OsType osType { get; set; }

        public OsArchitecture osArch { get; set; }

        public bool hasBackupComponent { get; set; }
        public AlvovioSecurityProductSettings ProductSettings { get; set; }

        public AutofixResult DoFix()
        {
            // Without settings nothing in the registry is touched and an error result is returned.
            if (ProductSettings == null)
            {
                return new AutofixResult().Error();
            }

            SortedDictionary<string, List<RegEntry>> BFERegistryEntries;

            if (hasBackupComponent)
            {
                // initialize your reg key and values with given os type and arch.
                var BFERegistriesOld = new NSB_BfeRegistryEntries(osType, osArch);
                BFERegistryEntries = BFERegistriesOld.BFERegistryEntries;

            }
            else
            {
                var BFERegistriesNew = new NS_BfeRegistryEntries(osType, osArch);
                BFERegistryEntries = BFERegistriesNew.BFERegistryEntries;
            }

                #region Fix registry
            // create missing regkey and values
            var regkeys = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Services", true);

            // Each dictionary key is a path under Services; CreateSubKey opens or creates it, and
            // SetValue overwrites any existing value of the same name.
            foreach (var k in BFERegistryEntries)
            {
                var regitem = regkeys.CreateSubKey(k.Key);

                foreach (var v in k.Value)
                {
                    regitem.SetValue(v.Name, v.Value, v.RegType);
                }
            }
            #endregion
            #region CreateSecurity

            SetKeySecurity(regkeys);

            #endregion

            return new AutofixResult().SucceededReboot(true);
        }

        /// <summary>
        /// set the registry acl
        /// </summary>
        /// <param name="regKey"></param>
        private void SetKeySecurity(RegistryKey regKey)
        {
            // The descriptor is read from the Services key, not from BFE, and each expected SID
            // gets an inheriting allow rule added to it.
            RegistrySecurity rs = regKey.GetAccessControl();
            foreach (System.Collections.Generic.KeyValuePair<  WellKnownSidType, RegistryRights > p in BfeSecurityPermissions.Permissions)
            {
                var accessrule =
                    new RegistryAccessRule(
                        new SecurityIdentifier(p.Key, null),
                        p.Value,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow);
                rs.AddAccessRule(accessrule);
            }

            // The combined descriptor, holding the Services key's rules plus the added ones, is
            // applied to the BFE key.
            using (RegistryKey sub= regKey.OpenSubKey("BFE", true))
            {
                sub.SetAccessControl(rs);
            }
        }
    }
}
