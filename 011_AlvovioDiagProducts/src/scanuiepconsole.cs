/*
 * A scan extension whose display name and short name both come from ProductWrite. _DisplayName is
 * only set in CreateUi, so DisplayName and SetTranslation depend on CreateUi having run first.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
	public class ScanUiEPConsole : ScanUiExt
	{
		private LtString _DisplayName;
		public override string DisplayName
		{
			get { return _DisplayName.Text; }
		}

		public override string ShortName
		{
			get { return base.ProductWrite.ShortName; }
		}

		internal ScanUiEPConsole(bool isSpc)
		{
		}

		public override void CreateUi()
		{
			// The constructor leaves _DisplayName unset, so this is the only place it gets a
			// value.
			_DisplayName = new LtString(base.ProductWrite.Name);
		}

		// No settings UI is created, so there is nothing to save, restore or clear.
		public override void UiSettingsSave()
		{
		}

		public override void UiSettingsRestore()
		{
		}

		public override void UiSettingsClear()
		{
		}

		// Translation
		public override void SetTranslation(string iso ,DbLang dbLang)
		{
			_DisplayName.SetTranslation(iso, dbLang);
		}
	}
}
