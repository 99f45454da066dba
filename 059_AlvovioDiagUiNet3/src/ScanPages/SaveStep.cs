using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.UI;
using Alvovio.Help;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	public class SaveStep : ScanStep
	{
		public SaveStep(ScanOverlayVM dialog)	: base(dialog)
		{
			Title = "Save_LT";
			// When the Alvovio product is displayed, the attach-to-case page comes first, with the
			// save page hidden behind it until that page shows it.
			bool saveThenUpload = UiProperties.Current.IsUiProductDisplayed(ProductBrand.Alvovio);
            if (saveThenUpload)
            {                
				var save = new SaveVM() { Step = this };
                save.Hide();
				AddPage(new AttachToCaseVM() { Step = this, Save = save });
				AddPage(save);

                Title = "AttachToCase_LT";
			}
            else
            {
				AddPage(new SaveVM() { Step = this });
			}

			// The finish page with its Close button is added only in WizProd mode.
			if (ScanDialog.ScanMode == ScanOverlayVM.Mode.WizProd)
            {
				AddPage(new WizProdFinishedPageVM() { Step = this });
			}
		}
	}
}
