/*
 * View model for the console's advanced scan options. Two flags, running additional database
 * queries and collecting XML schemas, are written into the application's variable list under
 * SEPMDB keys when the control is created and again on Apply. Setting the query flag sets the
 * schema flag to the same value. A pair of login-choice properties shows one stored flag in two
 * opposite forms. A separate action opens the database login window on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public class EPConsoleAdvScanOptsVM : UserControlViewModel<EPConsoleAdvScanOpts>, IAdvancedScanOptionsUi
    {
        protected override void OnCreated()
        {
            // Setting this through the property also sets CollectXMLSchemas, so both variables are
            // recorded as true here.
            EnableDbQueries = true;
            App.Current.VarList.Add("SEPMDB.RunAdditionalDbQueries", EnableDbQueries);
            App.Current.VarList.Add("SEPMDB.CollectXMLSchemas", CollectXMLSchemas);
        }

        #region IAdvancedScanOptionsUi Members

        /// <summary>
        /// Writes the current values of both flags under the same keys used in OnCreated.
        /// </summary>
        public void Apply()
        {
            App.Current.VarList.Add("SEPMDB.RunAdditionalDbQueries", EnableDbQueries);
            App.Current.VarList.Add("SEPMDB.CollectXMLSchemas", CollectXMLSchemas);
        }

        public void OnCategorySelectionChanged(IEnumerable<CategoryType> categories)
        {
        }

        public string Key
        {
            get { return "EPConsoleAdvScanOpts"; }
        }

        public string TitleLTID
        {
            get { return "EPConsole_LT"; }
        }

        public bool IsVisible
        {
            get { return true; }
        }

        public IScanPageUi ScanDialog { get; set; }
        #endregion

        private bool _EnableDbQueries;
        public bool EnableDbQueries
        {
            get
            {
                return _EnableDbQueries;
            }
            set
            {
                _EnableDbQueries = value;
                OnPropertyChanged("EnableDbQueries");
                // The schema flag follows the query flag on every set, so unticking queries also
                // clears schemas. CollectXMLSchemas can still be set on its own afterwards.
                CollectXMLSchemas = value;
            }
        }

        private bool _UseTrustedCredentials;
        
        public bool UseTrustedCredentials
        {
            get
            {
                return _UseTrustedCredentials;
            }
            set
            {
                _UseTrustedCredentials = value;
                OnPropertyChanged("UseTrustedCredentials");
            }
        }
        
        /// <summary>
        /// This has no field of its own. Reading gives the opposite of UseTrustedCredentials, and
        /// writing stores the opposite there, so the change notification comes from that setter.
        /// </summary>
        [DependsOn("UseTrustedCredentials")]
        public bool UseSepDbLogin
        {
            get
            {
                return !UseTrustedCredentials;
            }
            set
            {
                UseTrustedCredentials = !value;
            }
        }

        private bool _CollectXMLSchemas;
        public bool CollectXMLSchemas
        {
            get
            {
                return _CollectXMLSchemas;
            }
            set
            {
                _CollectXMLSchemas = value;
                OnPropertyChanged("CollectXMLSchemas");
            }
        }
    }
    public class RunAdditionalDBQueries : IAction
    {

        public void Run()
        {

            // Dispatcher.Invoke runs the delegate on the UI thread and blocks the calling thread
            // until the delegate, and so the ShowDialog call, returns.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                SepDbLoginWindowVM window = new SepDbLoginWindowVM();
                window.ShowDialog();
            }));

        }
        
    }
    
}
