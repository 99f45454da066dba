using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The PowerEraser settings panel: scan all user profiles (the users already chosen are
    /// listed) and the proxy; the settings change only on OK, which returns to the home panel.
    /// </summary>
    [Localize]
    public class SPESettingsViewModel : UserControlViewModel<SPESettings>
    {
        private SPEButSetting _SPEButSetting;
        private SMRUiProxyViewModel _SmrUiProxyViewModel;

        public SmrScan SmrScan { get { return _SPEButSetting.SmrScan; } }

        public SPESettingsViewModel(SPEButSetting sPEButSetting)
        {
            _SPEButSetting = sPEButSetting;
            if (View != null)
            {
                // SPESettings hands the proxy settings to this view model when it loads.
                _SmrUiProxyViewModel = new SMRUiProxyViewModel(View.ProxyUi);
                View.chkScanUserProfiles.IsChecked = SmrScan.ScanAllUserProfiles;
                View.userNamesListView.DisplayMemberPath = "Username";
                View.userNamesListView.ItemsSource = SmrScan.UserTokens;
                View.expUserProfiles.IsExpanded = SmrScan.UserTokens.Count > 0;
            }
        }

        internal void ClickOk()
        {
            SmrScan.ScanAllUserProfiles = View.chkScanUserProfiles.IsChecked == true;
            _SmrUiProxyViewModel.OkButton(SmrScan.SmrSetting.Proxy);
            _SPEButSetting.CloseButton();
        }
    }
}
