/*
 * Holds IIS metabase bit values for access and authentication settings, which are combined with
 * bitwise OR, and numeric codes for application pool identities.
 */
using System;

namespace Alvovio.Diag.Products
{
    #region IIS variables

    [Flags]
    public enum IISAccessFlags
    {
        /// <summary>
        /// These are powers of two, so they combine without overlap. For example, AccessRead |
        /// AccessScript = 1 + 512 = 513.
        /// </summary>
        AccessRead                      = 1, //pass to Access()
        AccessWrite                     = 2, //pass to Access()
        AccessExecute                   = 4, //pass to Access()
        AccessSource                    = 16, //pass to Access()
        AccessScript                    = 512, //pass to Access()
        AccessNoRemoteWrite             = 1024,
        AccessNoRemoteScript            = 16384,
        AccessNoRemoteRead              = 4096,
        AccessNoRemoteExecute           = 8192
    }

    [Flags]
    public enum IISAuthFlags
    {
        AuthAnonymous                   = 1,
        AuthBasic                       = 2,
        AuthNTLM                        = 4,
        AuthMD5                         = 16,
        AuthPassport                    = 64
    }

    /// <summary>
    /// Each member has an explicit value, so LocalSystem is 0 even though it is listed second.
    /// </summary>
    public enum IISAppPoolIdentity
    {
        LocalService    = 1,
        LocalSystem     = 0,
        NetworkSystem   = 2,
        SpecificUser    = 3
    }
    #endregion IIS variables

}
