/*
 * Handles a click on the analyzer's menu entry: it sends a feature-use ping tagged with the
 * current session id, then shows the analyzer window modally. ShowDialog blocks until that window
 * closes. After that, the menu entry is disabled if the window added a report, so the analysis
 * cannot be run again from it.
 */
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Alvovio.Help.Pings;
using Alvovio.Diag.Reporting;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    public class SEPAnalyzerMenuItem : IAction<CustomMenuItem>
    {
        public void Run(CustomMenuItem menuitem)
        {
            // MenuItemClicked ping
            UiActionProducts actionlogging = new UiActionProducts();
            actionlogging.Mode = UiModeType.FeatureUse;
            actionlogging.Activity = UiActivityType.SEPAnalyzerMenuItemClicked;
            actionlogging.Products = new List<ProductShortName>() { new ProductShortName("EPConsole", Globals.UserSdb.Current.Sdb.Settings.SessionId)};
            new JsonPing<UiActionProducts>(actionlogging).Send();

            // Open Alvovio Endpoint Protection Analyzer Wizard
            SEPAnalyzerMain main = new SEPAnalyzerMain();
            main.ShowDialog();
            if (main.AddedReport)
            {
                menuitem.IsEnabled = false;
            }
        }

    }
}
