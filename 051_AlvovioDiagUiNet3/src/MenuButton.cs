using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A button of the menu bar (MenuButtonsViewModel): it shows its view model's control when
    /// clicked. A new button registers itself with AppUi3.MenuButtons, in Order.
    /// </summary>
    public class MenuButton : NotifyPropertyChanged
    {
        private bool _IsSelected;
        private bool _IsEnabled = true;

        public MenuButton(ViewModel viewModel, int order, AppUi.Button button, string image, string imageGray)
        {
            ViewModel = viewModel;
            Order = order;
            Button = button;
            Image = image;
            ImageGray = imageGray;

            var ui = AppUi.Current as AppUi3;
            if (ui != null && ui.MenuButtons != null)
            {
                ui.MenuButtons.Add(this);
            }
        }

        public ViewModel ViewModel { get; private set; }
        public int Order { get; private set; }
        public AppUi.Button Button { get; private set; }
        public string Image { get; private set; }
        public string ImageGray { get; private set; }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        /// <summary>
        /// The products the page shows in the product list (DisplayProductList).
        /// </summary>
        public List<Product> ProductList { get; set; }

        public FilterProductEventArgs.ModeType Mode { get; set; }

        /// <summary>
        /// Has the product list show ProductList.
        /// </summary>
        public void DisplayProductList()
        {
            AppUi.Current.OnFilterProductList(new FilterProductEventArgs(Mode, ProductList ?? new List<Product>()));
        }

        /// <summary>
        /// Hands a sub command (which part of the page to show) to the page.
        /// </summary>
        public virtual void OnSubCommand(object sender, EventArgs args)
        {
        }
    }

    /// <summary>
    /// A menu button whose page takes sub commands of type T (SubCommand).
    /// </summary>
    public class MenuButton<T> : MenuButton where T : EventArgs
    {
        public MenuButton(ViewModel viewModel, int order, AppUi.Button button, string image, string imageGray)
            : base(viewModel, order, button, image, imageGray)
        {
        }

        public event EventHandler<T> SubCommand;

        public override void OnSubCommand(object sender, EventArgs args)
        {
            if (SubCommand != null && args is T)
            {
                SubCommand(sender, (T)args);
            }
        }
    }

    /// <summary>
    /// A sub command by name.
    /// </summary>
    public class MenuButtonArgs : EventArgs
    {
        public MenuButtonArgs(string subCommand)
        {
            SubCommand = subCommand;
        }

        public string SubCommand { get; private set; }
    }
}
