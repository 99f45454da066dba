/*
 * Icon sizes; casting a member to int yields 16, 24 or 32.
 */
namespace Alvovio.Diag.Ui.Net3
{
    public enum IconSize
    {
        Size16 = 16,
        Size24 = 24,
        Size32 = 32,
    }
}
