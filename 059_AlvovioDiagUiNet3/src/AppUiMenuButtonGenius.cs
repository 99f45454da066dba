namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The menu-bar places of the home screen with widgets (Home2VM): its home button comes first,
    /// where the other home pages put theirs.
    /// </summary>
    public static class AppUiMenuButtonGenius
    {
        public enum Button
        {
            MenuButtonGenius = 0,
        }
    }
}
