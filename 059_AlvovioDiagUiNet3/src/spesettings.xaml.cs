using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for SPESettings.xaml
    /// </summary>
    public partial class SPESettings : UserControl
    {
        internal SPESettingsViewModel ViewModel
        {
            get { return DataContext as SPESettingsViewModel; }
        }

        public SPESettings()
        {
            InitializeComponent();
        }

        private void Button_ClickOk(object sender, RoutedEventArgs e)
        {
            (DataContext as SPESettingsViewModel).ClickOk();
        }


        // General UI settings are done here
        private void SPESettings_Loaded(object sender, RoutedEventArgs e)
        {
            // Passes the saved proxy settings to the embedded proxy control when it loads.
            if (DataContext != null) // In XAML design mode, DataContext will be null
            {
                (ProxyUi.DataContext as SMRUiProxyViewModel).SetSMRSettings((DataContext as SPESettingsViewModel).SmrScan.SmrSetting.Proxy);
            }
        }
    }
}
