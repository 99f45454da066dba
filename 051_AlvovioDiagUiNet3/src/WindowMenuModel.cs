/*
 * Builds and holds the top-level window menu items from MenuHandler descriptions. CreateSubmenu
 * recurses through each handler's items: a null name becomes a separator, a name found in Submenus
 * becomes a nested submenu, and any other name becomes a leaf whose command passes the item to its
 * Action. Every item keeps its handler in Tag, which SetMenuText uses to relabel the top-level
 * menus for the current language.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public class WindowMenuModel
    {
        public ObservableCollection<WindowMenuItem> WindowMenuList { get; private set; }

        public WindowMenuModel()
        {
            WindowMenuList = new ObservableCollection<WindowMenuItem>();
        }
        public void CreateMenu(MenuHandler menuHandler)
        {
            // Only top-level names are checked, with case-sensitive string equality; a handler
            // whose name already exists is ignored.
            if (GetWindowMenuItem(menuHandler.Name) != null)
            {
                return;
            }
            WindowMenuList.Add(CreateSubmenu(menuHandler));
        }
        private WindowMenuItem CreateSubmenu(MenuHandler menuHandler)
        {
            WindowMenuItem submenu = CreateMenuItem(menuHandler, menuHandler.Name);
            submenu.SubmenuOpened += menuOpen_Click;
            submenu.Command = menuHandler.MenuOpenCommand;
            // The handler receives its menu item before the children are built, and InitMenuItems
            // runs only after all of them have been added.
            menuHandler.WindowMenuItem = submenu;
            foreach (MenuHandler.MenuItem item in menuHandler.Items)
            {
                if (item.Name == null)
                {
                    submenu.Items.Add(new Separator());
                    continue;
                }
                MenuHandler subMenuHandler;
                if ((menuHandler.Submenus != null) && menuHandler.Submenus.TryGetValue(item.Name, out subMenuHandler))
                {
                    submenu.Items.Add(CreateSubmenu(subMenuHandler));
                }
                else
                {
                    submenu.Items.Add(CreateMenuItem(menuHandler, item, submenu));
                }
            }
            menuHandler.InitMenuItems();
            return submenu;
        }
        /// <summary>
        /// Opening a submenu runs its command, normally the handler's MenuOpenCommand, with the
        /// item as parameter; items with no command do nothing.
        /// </summary>
        private void menuOpen_Click(object sender, RoutedEventArgs e)
        {
            WindowMenuItem window = sender as WindowMenuItem;
            if ((window != null) && (window.Command != null))
            {
                window.Command.Execute(sender);
            }
        }
        
        private WindowMenuItem CreateMenuItem(MenuHandler handler, MenuHandler.MenuItem item, WindowMenuItem parent)
        {
            WindowMenuItem menuItem = CreateMenuItem(handler, item.Name);
            menuItem.ParentMenu = parent;
            if (item.Action != null)
            {
                // The lambda captures the created item so Action receives the menu item that was
                // clicked.
                menuItem.Command = new RelayCommand(o =>
                {
                    item.Action.Invoke(menuItem);
                });
            }
            return menuItem;
        }
        private WindowMenuItem CreateMenuItem(MenuHandler handler, string name)
        {
            WindowMenuItem mi = new WindowMenuItem();
            mi.Name = name;
            mi.Header = name;
            mi.IsChecked = false;
            mi.IsEnabled = true;
            mi.Tag = handler;
            return mi;
        }

        public void SetMenuText()
        {
            string iso = App.Current.Iso;
            using (DbLang dbLang = App.Current.OpenDbLang())
            {
                // Only top-level menus are visited, each handler getting the shared DbLang and the
                // current ISO code.
                foreach(WindowMenuItem menu in WindowMenuList)
                {
                    (menu.Tag as MenuHandler).SetMenuText(dbLang, iso);
                }
            }
        }
        public WindowMenuItem GetWindowMenuItem(string name)
        {
            foreach (WindowMenuItem window in WindowMenuList)
            {
                if (window.Name.Equals(name))
                {
                    return window;
                }
            }
            return null;
        }
    }
}
