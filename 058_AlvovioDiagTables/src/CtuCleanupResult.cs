/*
 * Three cleanup outcomes, numbered implicitly from zero: Error 0, Success 1, Warning 2.
 */
namespace Alvovio.Diag.Tables
{
    public enum CtuCleanupResult
    {
        Error,
        Success,
        Warning,
    }
}
