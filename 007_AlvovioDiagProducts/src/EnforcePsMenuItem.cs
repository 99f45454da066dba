/*
 * Menu entry for the Enforce scan overlay. Opening it sends a JSON ping that records a normal-mode
 * scan start on the box, tagged with the database settings version and one Enforce product entry
 * carrying the session id.
 */
using System.Collections.Generic;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Products
{
    public class EnforcePsMenuItem : ScanOverlayMenuItem<ScanOverlayForEnforce>
    {
        protected override void SendPing()
        {
            var uiAction = new UiActionProducts2
            {
                Mode = UiModeType.Normal,
                Activity = UiActivityType.StartScan,
                Data = "OnBox",
                DataVersion = Help.Globals.UserSdb.Current.Sdb.Settings.Version,
                Products = new List<ProductShortName>
                {
                    new ProductShortName("Enforce", Help.Globals.UserSdb.Current.Sdb.Settings.SessionId)
                }
            };

            new JsonPing<UiActionProducts2>(uiAction).Send();
        }
    }
}
