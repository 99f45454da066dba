/*
 * Builds the "Enforce" menu entry, or returns null when the UI properties report UiDotNet.None;
 * the entry is enabled only when isInstalled is true.
 */
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Products {
  class EnforceProactiveServiceMenu {
    internal static CustomMenuItems Create(bool isInstalled) {
      if (SdFactory.Return<IUiProperties>().UiDotNet == UiDotNet.None) {
        return null;
      }

      return
        new Ui3MenuItem("Enforce", "DLPUiExt3.dll", "Alvovio.Diag.Products.EnforcePsMenuItem", new CustomMenuItem() {
          LTID = "Enforce_LT",   
          Brand = ProductBrand.Enforce,
          Mode = OpenReportFileStatus.File,
          IsEnabled = isInstalled
        }
      );
    }
  }
}
