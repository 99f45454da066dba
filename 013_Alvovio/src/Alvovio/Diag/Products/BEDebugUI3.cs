/*
 * Registers a scan UI extension whose debug view is built from BE_DebugViewModel. When scans are
 * enabled, it first saves the option list for the Be category to the database and then lets the
 * base class enable scans. The settings and translation hooks are empty overrides.
 */
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help.Database;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
    public class BEDebugUI3 : ScanUiExt
    {
        public override void CreateUi()
        {
            DebugUiExt = new BEDebugUiExt();
            DebugUiExt.UiViewModelType = typeof(BE_DebugViewModel);
            AppUi.Current.ScanUiExtList.Add(this);
        }

        public override bool EnableScans(Db db)
        {
            ProdScan.CategoryType[] categories = { ProdScan.CategoryType.Be };
            // Save opens its own database through App.Current.Sdb rather than using the db passed
            // in here.
            new GatherLogsDlgViewModel(new GatherLogsDlgUi3(), categories).Save();

            return base.EnableScans(db);
        }

        public override void UiSettingsClear()
        {
        }

        public override void UiSettingsSave()
        {
        }

        public override void UiSettingsRestore()
        {
        }

        public override void SetTranslation(string iso, DbLang dbLang)
        {
        }
    }
}
