/*
 * Scan step for product selection that holds one SelectProductVM page; Show passes the call to
 * each page so a hidden selection page becomes visible again.
 */
namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    public class SelectProductStep : ScanStep
    {
        public SelectProductStep(ScanOverlayVM dialog)
            : base(dialog)
        {
            Title = "SelectProducts_LT";

            this.AddPage(new SelectProductVM(this));
        }

        internal void Show()
        {
            foreach (var page in Pages)
            {
                ((SelectProductVM)page).Show();
            }
        }
    }
}
