/*
 * Menu item whose children come from the app's proactive service items; each construction passes
 * in, then replaces, a static cached list.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
   internal class ProactiveServiceMenu : SdMenuItem
   {
      static List<SdMenuItem> _MenuItems;
      internal ProactiveServiceMenu()
         : base("ProactiveServiceMenu_LT", _MenuItems = CreateCustomMenuOptions(_MenuItems, AppUi.Current.ProactiveServiceMenuItems))
      {
      }
   }
}
