/*
 * Declares SdAction, a delegate with no parameters and no return value.
 */
namespace Alvovio.Diag
{
    public delegate void SdAction();
}
