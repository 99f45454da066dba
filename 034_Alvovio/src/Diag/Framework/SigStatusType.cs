using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// NotChecked comes first, so it is the default value of an uninitialized field.
    /// </summary>
    public enum SigStatusType
    {
        NotChecked,
        Unknown = NotChecked,
        ErrorDuringCheck,
        NotPresent,
        NotSigned = NotPresent,
        Invalid,
        Valid,
        NotSupported,
        // Names the SMR code uses: None and NOP where no signature is kept or checked.
        SigGood = Valid,
        Signed = Valid,
        VerifyFailed = ErrorDuringCheck,
        None = NotChecked,
        NOP = NotChecked,
    }
}
