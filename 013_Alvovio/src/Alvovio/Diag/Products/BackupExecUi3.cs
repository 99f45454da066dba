/*
 * Provides a log-gathering scan UI that builds a GatherLogsDlgViewModel for its UiCategories and
 * persists the checked options when settings are saved. Its display name is passed through
 * Translate.
 */
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using System.Windows.Forms;

namespace Alvovio.Diag.Products
{
    public class BackupExecUi3 : ScanUiExt
    {
        public override string DisplayName
        {
            get
            {
                return base.DisplayName.Translate();
            }
        }

        public BackupExecUi3()
        {
        }

        public override void CreateUi()
        {
            // TrueForAll is true on an empty list, so the first instance registers itself and
            // later instances of this type leave the list unchanged.
            bool notFound = AppUi.Current.ScanUiExtList.TrueForAll(s => !(s is BackupExecUi3));
            if (notFound)
            {
                UiViewModel = new GatherLogsDlgViewModel(new GatherLogsDlgUi3(), UiCategories);
                AppUi.Current.ScanUiExtList.Add(this);
            }
        }

        public override void UiSettingsClear()
        {
        }

        public override void UiSettingsSave()
        {
            (UiViewModel as GatherLogsDlgViewModel).Save();
        }

        public override void UiSettingsRestore()
        {
        }

        public override void SetTranslation(string iso, DbLang dbLang)
        {
        }
    }
}
