/*
 * Defines the data-type selection step, which holds one SelectDataVM page.
 */
namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	public class SelectDataStep : ScanStep
	{
		public SelectDataStep(ScanOverlayVM dialog): base(dialog)
		{
			Title = "SelectDataType_LT";
            AddPage(new SelectDataVM() { Step = this });
		}
	}
}
