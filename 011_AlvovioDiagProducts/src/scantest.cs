/*
 * A scan extension whose display name is a translatable LtString created empty and updated through
 * SetTranslation. Its settings hooks do nothing except that save reads the user name and password
 * from its view model.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
	public class ScanTest : ScanUiExt
	{
		private LtString _DisplayName;
		public override string DisplayName
		{
			get { return _DisplayName.Text; }
		}

		public ScanTest()
		{
			_DisplayName = new LtString();
		}

		public override void CreateUi()
		{
		}


		public override void UiSettingsSave()
		{
			// UiViewModel must be a ScanTestUiViewModel, because with any other type the cast
			// yields null and the next line throws.
			var info = base.UiViewModel as ScanTestUiViewModel;
			string userName = info.UserName;
			string password = info.Password;
		}

		public override void UiSettingsRestore()
		{
		}

		public override void UiSettingsClear()
		{
		}

		// Translation
		public override void SetTranslation(string iso, DbLang dbLang)
		{
			_DisplayName.SetTranslation(iso, dbLang);
		}
	}
}
