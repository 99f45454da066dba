namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// NavBarPage that opens an Overlay Page on click.
    /// Use of this class keeps the Overlay implementation specific to this project.
    /// </summary>
    public abstract class NavBarOverlayPage : NavBarPage
    {
        /// <summary>
        /// Internal, so only this assembly can open overlays through a nav bar page.
        /// </summary>
        internal abstract void DisplayOverlay();
    }

    public abstract class NavBarOverlayPage<T> : NavBarOverlayPage
        where T : IOverlayViewModel
    {
        protected abstract T CreateOverlayPage();

        /// <summary>
        /// Sealed so derived pages only provide the overlay; queuing goes through the current
        /// application, which must exist.
        /// </summary>
        internal sealed override void DisplayOverlay()
        {
            AppUi3.Current.QueueOverlay(CreateOverlayPage());
        }
    }
}
