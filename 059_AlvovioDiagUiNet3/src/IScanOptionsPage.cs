using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A page of the scan-options window (ScanOptions2): it says whether it is shown, is told when
    /// it is shown and hidden (OnHide false keeps the page from closing on Cancel), and adds its
    /// choices before the scan.
    /// </summary>
    public interface IScanOptionsPage
    {
        bool NeedsShown { get; }
        UserControl Page { get; }
        void OnShow();
        void AfterShow();
        bool OnHide(bool canceling);
        void FinalizeForScan();
    }
}
