namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Where a page's button stands in the menu bar (MenuButton's order).
    /// </summary>
    public enum Order
    {
        Information,
        LoadPointEx,
    }
}
