/*
 * User control with a Menus dependency property that holds an SdMenuItem collection. The property
 * has no default and no change callback, so setting it only stores the collection for bindings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class MenuBar : UserControl
    {
        public MenuBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Menus Dependency Property
        /// </summary>
        public static readonly DependencyProperty MenusProperty =
                DependencyProperty.Register(
                        "Menus",
                        typeof(ICollection<SdMenuItem>),
                        typeof(MenuBar));

        public ICollection<SdMenuItem> Menus
        {
            // The wrapper only reads and writes the dependency property; bindings set the value
            // directly, so no logic belongs here.
            get { return (ICollection<SdMenuItem>)GetValue(MenusProperty); }
            set { SetValue(MenusProperty, value); }
        }
    }
}
