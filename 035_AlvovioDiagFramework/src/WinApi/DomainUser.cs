using System.Security.Principal;

namespace Alvovio.Diag.Framework.WinApi
{
    public static class DomainUser
    {
        /// <summary>
        /// The domain (NetBIOS name) of a user given as user@domain: the name Windows gives the
        /// account's SID. When the account cannot be resolved, the part after the @.
        /// </summary>
        public static string ResolveDomainFromUPN(string upn)
        {
            try
            {
                var sid = (SecurityIdentifier) new NTAccount(upn).Translate(typeof(SecurityIdentifier));
                string account = ((NTAccount) sid.Translate(typeof(NTAccount))).Value;
                int slash = account.IndexOf('\\');
                if (slash > 0)
                    return account.Substring(0, slash);
            }
            catch (IdentityNotMappedException)
            {
            }
            catch (System.SystemException)
            {
            }
            return upn.Substring(upn.IndexOf('@') + 1);
        }
    }
}
