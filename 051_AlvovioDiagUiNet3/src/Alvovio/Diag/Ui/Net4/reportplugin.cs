/*
 * One report plugin entry in user settings: its file name, the folder holding it, and whether it
 * runs.
 */
using System.Xml.Serialization;

namespace Alvovio.Diag.Ui.Net4
{
    public class ReportPlugin
    {
        // Filename is just the file name, not the path
        public string File { get; set; }
        public bool IsEnabled { get; set; }
        public LocationType Location { get; set; }

        public ReportPlugin()
        {
        }

        public ReportPlugin(string file, LocationType location, bool isEnabled)
        {
            File = file;
            Location = location;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Report resolves to the Reports folder and Custom to ReportsCustom when the plugin's full
        /// path is built.
        /// </summary>
        public enum LocationType
        {
            Report,
            Custom,
        }
    }
}
