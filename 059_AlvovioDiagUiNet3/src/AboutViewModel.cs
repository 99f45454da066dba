namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The Help menu's About window (051's About): the tool's name and version.
    /// </summary>
    public class AboutViewModel : WindowViewModel<About>
    {
        public string AppName { get { return Alvovio.Help.UiNames.ThisApp; } }

        public string Version { get { return Alvovio.Help.Globals.BrileRoProperties.Current.Version; } }
    }
}
