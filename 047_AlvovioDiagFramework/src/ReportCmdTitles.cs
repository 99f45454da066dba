/*
 * Holds three title strings, one each for OK, warning and error results.
 */
using System.Xml.Serialization;
using System.Windows.Markup;

namespace Alvovio.Diag.Framework
{
    public class ReportCmdTitles
    {
        public string ErrorTitle { get; set; }
        public string WarningTitle { get; set; }
        public string OkTitle { get; set; }

        public ReportCmdTitles(string oktitle, string warningTitle, string errorTitle)
        {
            OkTitle = oktitle;
            WarningTitle = warningTitle;
            ErrorTitle = errorTitle;
        }

        /// <summary>
        /// Uses one title for both warning and error: ("Fine", "Problem") sets WarningTitle and
        /// ErrorTitle to "Problem".
        /// </summary>
        public ReportCmdTitles(string oktitle, string warningErrorTitle)
            : this(oktitle, warningErrorTitle, warningErrorTitle)
        {}

    }
}
