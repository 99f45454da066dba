namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// View model of a screen shown over the main window (AppUi3.QueueOverlay). Close(this) takes
    /// it off the window.
    /// </summary>
    public class OverlayViewModel<T> : UserControlViewModel<T>, IOverlayViewModel
        where T : System.Windows.Controls.Control
    {
        /// <summary>
        /// Whether the overlay may be left when the window closes.
        /// </summary>
        public virtual bool ConfirmExit()
        {
            return true;
        }
    }
}
