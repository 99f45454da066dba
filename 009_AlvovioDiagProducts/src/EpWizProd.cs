/*
 * Registers an EP scan UI extension. CreateUi installs an EpDebugUiExt, gives it AdvDebugViewModel
 * as its view model type, and then adds this instance to the application's ScanUiExtList.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
  public class EPWizProd : ScanUiExt
  {
    public override void CreateUi()
    {
        base.DebugUiExt = new EpDebugUiExt();
        DebugUiExt.UiViewModelType = typeof(AdvDebugViewModel);
        AppUi.Current.ScanUiExtList.Add(this);
    }
    public override void UiSettingsClear()
    {
    }
    public override void UiSettingsSave()
    {
    }
    public override void UiSettingsRestore()
    {
        SdMessageBox.Show("EPWizProd.UiSettingsRestore()");

    }
    public override void SetTranslation(string iso, DbLang dbLang)
    {
    }
  }
}
