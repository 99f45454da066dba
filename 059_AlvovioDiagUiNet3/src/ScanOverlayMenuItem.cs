using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A product's proactive-service menu entry, made by name through its Ui3MenuItem: it sends the
    /// product's usage ping and opens the product's scan overlay at once.
    /// </summary>
    public abstract class ScanOverlayMenuItem<T> : IAction<CustomMenuItem> where T : IOverlayViewModel, new()
    {
        public void Run(CustomMenuItem menuItem)
        {
            SendPing();
            AppUi3.Current.QueueOverlay(new T(), false);
        }

        protected abstract void SendPing();
    }
}
