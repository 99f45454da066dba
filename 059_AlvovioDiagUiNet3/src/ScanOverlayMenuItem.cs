using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A product's menu item (Ui3MenuItem names it in the product's UI assembly) that sends the
    /// product's usage ping and opens its scan wizard T over the main window.
    /// </summary>
    public abstract class ScanOverlayMenuItem<T> : IAction<CustomMenuItem> where T : ScanOverlayVM, new()
    {
        protected abstract void SendPing();

        public void Run(CustomMenuItem item)
        {
            SendPing();
            AppUi3.Current.QueueOverlay(new T());
        }
    }
}
