using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// One entry of a product's own menu (ICustomMenuItems.MenuItems): its text key, the report
    /// states and brands it shows for, and its sub entries. The UI binds to IsVisible and
    /// IsEnabled.
    /// </summary>
    public class CustomMenuItem : NotifyPropertyChanged
    {
        private bool _IsVisible = true;
        private bool _IsEnabled = true;

        public string LTID { get; set; }

        /// <summary>The report file states in which the entry is shown.</summary>
        public OpenReportFileStatus Mode { get; set; } = OpenReportFileStatus.All;

        /// <summary>The brands the entry is shown for; All shows it whatever the brand.</summary>
        public ProductBrand Brand { get; set; } = ProductBrand.All;

        public List<CustomMenuItem> SubMenuItems { get; set; }

        public bool IsVisible
        {
            get { return _IsVisible; }
            set { _IsVisible = value; OnPropertyChanged("IsVisible"); }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; OnPropertyChanged("IsEnabled"); }
        }
    }
}
