using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The PowerEraser entry of the tools list: opens the PowerEraser window (SPEUiViewModel), as
    /// the load-point entry opens LPAUiViewModel; it counts as run once its report is saved.
    /// </summary>
    [Localize]
    public class SPEToolModel : ToolModel
    {
        public SPEToolModel(UiScanGroup group)
            : base("AlvovioPowerEraser_LT", "SPEInfo_LT", typeof(SPEUiViewModel), () => App.HasSpeRun != null && App.HasSpeRun(), group)
        {
        }
    }
}
