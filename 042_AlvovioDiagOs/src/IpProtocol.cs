/*
 * IP protocol numbers; Any is 256, above every one-byte protocol number.
 */
namespace Alvovio.Diag.Os
{
    public enum IpProtocol : int
    {
        TCP =     6,
        UDP =    17,
        GRE =    47,
        ESP =    50,
        Any =   256
    }
}
