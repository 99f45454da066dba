/*
 * Last page that SaveStep adds in WizProd scan mode. It is always visible, hides Back and Cancel,
 * and offers a single Close button that closes the scan dialog, with the Next label also reading
 * Close.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	class WizProdFinishedPageVM : ScanStepPageVM<WizProdFinishedPage>
	{
		ButtonItem[] _Buttons;
		public WizProdFinishedPageVM()
		{
			_Buttons = new ButtonItem[] { new ButtonItem() { Label = "Close_LT", Command = new RelayCommand((o) => ScanDialog.Close(this)) } };
		}


		public override IEnumerable<ButtonItem> AddButtons
		{
			get { return _Buttons; }
		}

		public override bool IsVisible { get { return true; } }

		public override string NextButtonLabel
		{
			get
			{
				return "Close_LT";
			}
		}
		public override bool IsBackAllowed { get { return false; } }
		public override bool IsCancelShown { get { return false; } }
	}
}
