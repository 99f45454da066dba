/*
 * When run silently, it calls RunSilent on a threat-scan ScanOptions2 view model and then closes
 * itself.
 */
using Alvovio.Diag.Framework.Language;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    public class SilentModeVM : WindowViewModel<SilentMode>
    {
        public override void RunningSilent(object sender, object eventArgs)
        {
            new ScanOptions2(ScanOptions2.Mode.ThreatScan).ViewModel.RunSilent();

            Close(this);
        }

    }
}
