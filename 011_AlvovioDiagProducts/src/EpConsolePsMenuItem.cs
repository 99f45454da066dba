/*
 * Sends a JSON usage ping when the console's proactive-services menu item is used. The ping
 * carries an unknown mode, the console-menu activity, and the current user collection's settings
 * version and session id under the product "EPConsole".
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3; 
using Alvovio.Diag.Ui.Net3.ScanPages;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public class EpConsolePsMenuItem : ScanOverlayMenuItem<ScanOverlayForEpConsole>
    {
        protected override void SendPing()
        {
            var ping = new UiActionProducts2();
            ping.Mode = UiModeType.Unknown;
            ping.Activity = UiActivityType.ProactiveServicesConsoleMenu;
            ping.DataVersion = Globals.UserSdb.Current.Sdb.Settings.Version;
            ping.Products = new List<ProductShortName> { new ProductShortName("EPConsole", Globals.UserSdb.Current.Sdb.Settings.SessionId) };
            new Help.Pings.JsonPing<UiActionProducts2>(ping).Send();
        }
    }
}
