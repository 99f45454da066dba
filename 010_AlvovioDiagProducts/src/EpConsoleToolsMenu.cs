using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The product's proactive-service menu entry (its UI assembly's EpConsolePsMenuItem), as the
    /// other products make theirs; enabled only when the product is installed.
    /// </summary>
    class EpConsoleToolsMenu
    {
        internal static CustomMenuItems Create(bool isInstalled)
        {
            if (SdFactory.Return<IUiProperties>().UiDotNet == UiDotNet.None)
            {
                return null;
            }

            return new Ui3MenuItem(EPConsole.ProductShortName, "EPConsoleUi3.dll", "Alvovio.Diag.Products.EpConsolePsMenuItem", new CustomMenuItem()
            {
                LTID = EPConsole.ProductName,
                Brand = ProductBrand.Alvovio,
                IsEnabled = isInstalled
            });
        }
    }
}
