using Alvovio.Diag;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui
{
    /// <summary>What every part of the UI needs done as the application shuts down.</summary>
    public static class CommonEvents
    {
        /// <summary>Marks the UI as closing, so background work (plug-in loading) stops.</summary>
        public static void DoDuringAppShutdown()
        {
            SdFactory.Return<IUiProperties>().IsClosing = true;
        }
    }
}
