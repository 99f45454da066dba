/*
 * Defines the scanning step with one ScanningVM page; the first constructor titles it from the
 * scan mode, and the second takes a ready view model and title.
 */
namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	public class ScanningStep : ScanStep
	{
		public ScanningStep(ScanOverlayVM dialog)
			:base(dialog)
		{
			SetTitle();
            AddPage(new ScanningVM() { Step = this });
		}

		public ScanningStep(ScanOverlayVM dialog, ScanningVM scanningVm, string title) : base(dialog)
		{
			Title = title;
			scanningVm.Step = this;
			AddPage(scanningVm);
		}

		private void SetTitle()
		{
			ScanOverlayVM.Mode ss = ScanDialog.ScanMode;
			switch (ss)
			{
				// CommonIssues and ThreatScan share one title; every other mode gets the other
				// one.
				case ScanOverlayVM.Mode.CommonIssues:
				case ScanOverlayVM.Mode.ThreatScan:
					Title = "Scan_LT";
					break;
				default:
					Title = "Collect_LT";
					break;
			}
		}
	}
}
