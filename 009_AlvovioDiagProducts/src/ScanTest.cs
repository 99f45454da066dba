/*
 * A scan extension whose only behaviour is a translatable name: the constructor creates the
 * LtString, SetTranslation updates it, and DisplayName returns its current text.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products {
	public class ScanTest : ScanUiExt {
		LtString _DisplayName;
		public override string DisplayName { get { return _DisplayName.Text; } }

		public ScanTest() {
			_DisplayName = new LtString();
		}

		public override void CreateUi() {
		}

		public override void UiSettingsSave() {
		}
		public override void UiSettingsClear() {
		}
		public override void UiSettingsRestore() {
		}

		public override void SetTranslation( string iso, DbLang dbLang ) {
			_DisplayName.SetTranslation( iso, dbLang );
		}
	}
}
