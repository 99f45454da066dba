/*
 * A WPF user control and its view model for a scan-options page that holds connection settings for
 * a DCS server and a UMC endpoint. OnCreated loads the settings from the application's VarList
 * into the view model, and Apply writes them back under the same keys.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for RESTApiAccess.xaml
    /// </summary>
    public partial class RESTApiAccess : System.Windows.Controls.UserControl
    {
        public RESTApiAccess()
        {
            InitializeComponent();
        }
    }


    public class RESTApiAccessVM : UserControlViewModel<RESTApiAccess>, IAdvancedScanOptionsUi
    {
        bool _EnableUMCAPIQueries;
        public string Key { get { return "RESTApiAccess"; } }
        public string TitleLTID { get { return "DCSServer_LT"; } }
        public new bool IsVisible { get { return true; } }
        public IScanPageUi ScanDialog { get; set; }

        protected override void OnCreated()
        {
            // Queries default to on when no setting has been saved yet; the flag is only
            // written back to VarList when Apply runs.
            EnableUMCAPIQueries = App.Current.VarList.Get<bool>("DCSServer.RunUMCAPIs", true);

            // These string properties don't raise change notification themselves, so each load is
            // followed by an explicit OnPropertyChanged so that bound fields show the loaded
            // value.
            UMCUsername = App.Current.VarList.Get<String>("DCSServer.UMCUsername", "");
            base.OnPropertyChanged("UMCUsername");

            UMCIP = App.Current.VarList.Get<String>("DCSServer.UMCIP", "");
            base.OnPropertyChanged("UMCIP");

            UMCPort = App.Current.VarList.Get<String>("DCSServer.UMCPort", "");
            base.OnPropertyChanged("UMCPort");

            DCSServerIP = App.Current.VarList.Get<String>("DCSServer.DCSServerIP", "");
            base.OnPropertyChanged("DCSServerIP");

            DCSServerPort = App.Current.VarList.Get<String>("DCSServer.DCSServerPort", "");
            base.OnPropertyChanged("DCSServerPort");
        }

        public void Apply()
        {
            // Each key is overwritten with the current value on every Apply, including empty
            // strings.
            App.Current.VarList.Add("DCSServer.RunUMCAPIs", EnableUMCAPIQueries);
            // The password has no view-model property and is read from the view's password box at
            // Apply time, so Apply needs the view to exist.
            App.Current.VarList.Add("DCSServer.UMCPassword", new Framework.WinApi.SdSecureString(base.View.txtPassword.SecurePassword, false));
            App.Current.VarList.Add("DCSServer.UMCUsername", UMCUsername);
            App.Current.VarList.Add("DCSServer.UMCIP", UMCIP);
            App.Current.VarList.Add("DCSServer.UMCPort", UMCPort);
            App.Current.VarList.Add("DCSServer.DCSServerIP", DCSServerIP);
            App.Current.VarList.Add("DCSServer.DCSServerPort", DCSServerPort);
        }


        /// <summary>
        /// Category selection has no effect on this page.
        /// </summary>
        public void OnCategorySelectionChanged(System.Collections.Generic.IEnumerable<Alvovio.Diag.Database.ProdScan.CategoryType> categories)
        {
        }

        public bool EnableUMCAPIQueries
        {
            get { return _EnableUMCAPIQueries; }
            // Notification is raised on every set, even when the value is unchanged.
            set { _EnableUMCAPIQueries = value; OnPropertyChanged("EnableUMCAPIQueries"); }
        }

        /// <summary>
        /// These are plain auto-properties, so changing them from code after OnCreated won't
        /// refresh the bound UI.
        /// </summary>
        public string UMCUsername { get; set; }
        public string UMCIP { get; set; }
        public string UMCPort { get; set; }
        public string DCSServerIP { get; set; }
        public string DCSServerPort { get; set; }
    }
}
