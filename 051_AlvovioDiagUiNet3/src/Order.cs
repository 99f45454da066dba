namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Places of the menu bar's buttons that their pages name (MenuButton's order); the other
    /// pages give theirs as numbers: home 0, threat analysis report 3, report 5, best practices 6.
    /// </summary>
    public enum Order
    {
        Information = 1,
        LoadPointEx = 4,
    }
}
