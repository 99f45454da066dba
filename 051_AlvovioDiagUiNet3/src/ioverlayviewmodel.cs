namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interface for the various view models of the screens 
    /// containd in the SOverlayHostControl
    /// </summary>
    public interface IOverlayViewModel
    {
        object Control { get; }

        /// <summary>
        /// Returns whether the screen may be left.
        /// </summary>
        bool ConfirmExit();
    }
}
