/*
 * Exposes the window menu list for binding and forwards menu calls to a WindowMenuModel. The model
 * is created only when the base Created event fires. At that point the view model registers itself
 * as the application's MenuApp and relabels the menus on each ISO language change. Until then
 * WindowMenuList returns null, and AddMenu, SetMenuText and GetWindowMenuItem cannot be used.
 */
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public class WindowMenuViewModel : UserControlViewModel<WindowMenu>
    {
        WindowMenuModel m_WindowMenuModel;
        public ObservableCollection<WindowMenuItem> WindowMenuList
        {
            get
            {
                if (m_WindowMenuModel == null)
                {
                    return null;
                }
                return m_WindowMenuModel.WindowMenuList;
            }
        }

        internal WindowMenuViewModel(WindowMenu windowMenu) :
            base(windowMenu)
        {
            base.Created += new ViewModelEventHandler(WindowMenuViewModel_Created);
        }
        void WindowMenuViewModel_Created(object sender, object eventArgs)
        {
            m_WindowMenuModel = new WindowMenuModel();
            OnPropertyChanged("WindowMenuList");
            (AppUi.Current as AppUi3).MenuApp = this;
            UiProperties.Current.IsoChanged += _MenuLanguage_IsoChanged;
        }
        void _MenuLanguage_IsoChanged(string iso)
        {
            m_WindowMenuModel.SetMenuText();
        }
        public void AddMenu(MenuHandler menuHandler)
        {
            m_WindowMenuModel.CreateMenu(menuHandler);
            // Raised again after each addition so bindings on WindowMenuList refresh.
            OnPropertyChanged("WindowMenuList");
        }

        public void SetMenuText()
        {
            m_WindowMenuModel.SetMenuText();
        }

        public WindowMenuItem GetWindowMenuItem(string menuName)
        {
            return m_WindowMenuModel.GetWindowMenuItem(menuName);
        }
    }
}
