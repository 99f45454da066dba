namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The Help menu's About window (051's About, whose content is all in its markup).
    /// </summary>
    public class AboutViewModel : WindowViewModel<About>
    {
    }
}
