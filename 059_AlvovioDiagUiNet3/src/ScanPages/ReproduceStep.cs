/*
 * Builds the reproduce step from three pages in order: enable debugging, reproduce, then restore
 * debugging. IsCanceling and IsExiting carry a cancel request from the first page to the last.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using Alvovio.Help.Pings;
using WinForms = System.Windows.Forms;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    public class ReproduceStep : ScanStep
    {
        public ReproduceStep(ScanOverlayVM dialog) : 
            base(dialog)
        {
            Title = "ReproduceYourIssueTitle_LT";
            AddPage(new DebugActionsVM(this, true));
            AddPage(new ReproduceVM(this));
            AddPage(new DebugActionsVM(this, false));
        }

        internal bool IsCanceling { get; set; }
        internal bool IsExiting { get; set; }
    }
}
