namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Where a page's button stands in the menu bar (MenuButton's order), in the places the fixed
    /// orders leave: Home 0, ThreatAnalysisReport 3, the report tabs 5 and 6 (TabType), Save 7.
    /// </summary>
    public enum Order
    {
        Information = 1,
        LoadPointEx = 4,
    }
}
