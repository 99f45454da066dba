/*
 * View model for the save page. It hides the products view while the page is loaded and shows it
 * again when the page unloads. It also registers a Home menu button with normal and gray images.
 */
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class SaveViewModel : UserControlViewModel<Save>
    {
        public LtString SaveRptStr { get; set; }

        public SaveViewModel()
        {
            SaveRptStr = (LtString)"SaveRpt_LT";
            Loaded += SaveViewModel_Loaded;
            Unloaded += SaveViewModel_Unloaded;

            // The MenuButton is created with this view model as its first argument and is not kept
            // in a field.
            new MenuButton(this, 7, AppUi.Button.Home, "/CalsaNo;component/Images/Home_reflective_24.png", "/CalsaNo;component/Images/Home_reflective_24_gray.png");
        }

        void SaveViewModel_Unloaded(object sender, object eventArgs)
        {
            ((AppUi.Current as AppUi3)).ProductsViewUi.Display();
        }

        void SaveViewModel_Loaded(object sender, object eventArgs)
        {
            ((AppUi.Current as AppUi3)).ProductsViewUi.Hide();
        }
    }
}
