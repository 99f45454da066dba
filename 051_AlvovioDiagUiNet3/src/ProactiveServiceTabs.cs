/*
 * Adds a navigation-bar page for each proactive service that has a tab title. A static list shared
 * by all calls remembers source class names, so repeated calls skip services already shown.
 * Passing onReportOpened clears that list, so every titled service gets a page again.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// ProactiveServiceTabs
    /// </summary>
    public class ProactiveServiceTabs
    {
        static readonly List<string> _Tabs = new List<string>();

        /// <summary>
        /// Add
        /// </summary>
        /// <param name="ui3">ui3.</param>
        /// <param name="onReportOpened">on report opened.</param>
        public static void Add(AppUi3 ui3, bool onReportOpened)
        {
            if (onReportOpened)
                _Tabs.Clear();

            using (var db = Globals.UserSdb.Current.OpenDb())
            {
                foreach (var ps in ProactiveService.Lookup(db))
                {
                    if (!_Tabs.Contains(ps.SourceClassName) &&
                        !string.IsNullOrEmpty(ps.UiTabTitle))
                    {
                        ui3.AddPage(new PsNavBarPage(ps, ui3.PsWordDoc));
                        _Tabs.Add(ps.SourceClassName);
                    }
                }
            }
        }
    }
}
