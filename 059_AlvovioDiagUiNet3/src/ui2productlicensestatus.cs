/*
 * Widget with an empty title that hosts a single product license status grid.
 */
using System.Windows.Controls;

using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3 {
   public class Ui2ProductLicenseStatus : Ui2WidgetVM {
      public Ui2ProductLicenseStatus()
         : base("") {
            base.Col.Add(new Ui2ProductLicenseStatusGridVM().View);
      }
   }
}
