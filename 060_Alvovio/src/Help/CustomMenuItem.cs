using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// One entry of a product's extra menu: its text key, the brand and report states it shows
    /// for, and its sub-entries. The menu binds to IsVisible and IsEnabled.
    /// </summary>
    public class CustomMenuItem : NotifyPropertyChanged
    {
        public string LTID { get; set; }
        public ProductBrand Brand { get; set; }
        // like the menu's own entries, shown in every report state unless set
        public OpenReportFileStatus Mode { get; set; } = OpenReportFileStatus.All;
        public List<CustomMenuItem> SubMenuItems { get; set; }

        bool _IsVisible = true;
        public bool IsVisible { get { return _IsVisible; } set { Set("IsVisible", ref _IsVisible, value); } }

        bool _IsEnabled = true;
        public bool IsEnabled { get { return _IsEnabled; } set { Set("IsEnabled", ref _IsEnabled, value); } }
    }
}
