/*
 * A bindable row for one product in the debug options list. It holds the product's names, an
 * enable flag that raises change notification, and the product's debug settings view model. The
 * hosted panel and the DebugModel are read through that view model on each get, and their setters
 * discard any value.
 */
using System.Windows.Controls;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
	[Localize]
    public class AdvDebugPage : NotifyPropertyChanged
    {
        public LtString ProductDisplayName { get; set; }
        public LtString EnableProductDebugStr { get; set; }

        private bool _IsProductDebugEnabled = false;
        public bool IsProductDebugEnabled
        {
            get { return _IsProductDebugEnabled; }
            set 
            { 
                _IsProductDebugEnabled = value;
                // Raised by hand because the property has its own backing field, so a checkbox
                // bound to it updates when code changes the flag.
                OnPropertyChanged("IsProductDebugEnabled");
            }
        }

        public IDebugUi ProductDebugSettingsVM { get; set; }

        public string ProductShortName { get; set; }

        public UserControl ProductDebugSettings
        {
            get { return (ProductDebugSettingsVM as ViewModel).Control as UserControl; }
            set { }
        }

        public DebugModel DebugModel
        {
            get { return ProductDebugSettingsVM.DebugConfig; }
            set { }
        }

        public AdvDebugPage()
        {
            // The enable prompt is a localized format string filled with a single argument.
            EnableProductDebugStr = (LtString)LtString.Format("AllowConfigureDebugLogging_LT", new object[] { "Alvovio Help" });
        }
   }
}
