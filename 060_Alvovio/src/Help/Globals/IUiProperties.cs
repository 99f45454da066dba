namespace Alvovio.Help.Globals
{
    /// <summary>
    /// UI state shared with code that cannot reach the forms directly.
    /// </summary>
    public interface IUiProperties
    {
        string Iso { get; }
        bool IsClosing { get; set; }
        string Title { get; }
        string LogCmds { get; set; }
        ProductBrand UiProductDisplayMode { get; set; }
        UiDotNet UiDotNet { get; }
        /// <summary>
        /// Runs fn on the UI thread; wait says whether to block until it is done.
        /// </summary>
        bool InvokeUiThread (Alvovio.Diag.SdAction fn, bool wait = false);

        // The NGS app can create this scheduled filename name so that the NGS product can do an AV
        //  collection after the reboot has been performed
        // If there is no filename configured for the product, the UI will be prompted. This string will be null
        //   if the user cancels
        string GetScheduledRelaunchFilename (bool ask);
    }
}
