/*
 * Builds a read-only home page from two columns of widget controls. When the view model is
 * created, column 0 gets a scan status view and a customer widget, and column 1 gets a product
 * widget. On load the page hides the application's left product menu and asks the first column-0
 * widget to update; on unload it shows the menu again. The constructor also registers a Home menu
 * button for this page.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class HomeReadOnly : UserControl
    {
        public HomeReadOnly()
        {
            InitializeComponent();
        }
    }

    [Localize]
    public class HomeReadOnlyViewModel : UserControlViewModel<HomeReadOnly>
    {
        [Localize]
        public ObservableCollection<UserControl> WidgetCol0List { get; set; }
        [Localize]
        public ObservableCollection<UserControl> WidgetCol1List { get; set; }

        public HomeReadOnlyViewModel()
            :base()
        {
            // The handlers are attached in the constructor, before any event can fire, because
            // Loaded relies on Created having already filled WidgetCol0List.
            Created += new Ui.ViewModel.ViewModelEventHandler(HomeReadOnlyViewModel_Created);
            Loaded += new Ui.ViewModel.ViewModelEventHandler(HomeReadOnlyViewModel_Loaded);
            Unloaded += new Ui.ViewModel.ViewModelEventHandler(HomeReadOnlyViewModel_Unloaded);

            new MenuButton(this, 0, AppUi.Button.Home, "/SharedUi3;component/Images/Home_reflective_24.png", "/SharedUi3;component/Images/Home_reflective_24_gray.png");
        }

        void HomeReadOnlyViewModel_Created(object sender, object eventArgs)
        {
            WidgetCol0List = new ObservableCollection<UserControl>();
            WidgetCol0List.Add(new ScanStatusUi2VM().View);
            WidgetCol0List.Add(new WidgetCustomer());

            // The property is replaced rather than changed in place, so bindings see the new
            // collection only through this notification.
            OnPropertyChanged("WidgetCol0List");

            WidgetCol1List = new ObservableCollection<UserControl>();
            WidgetCol1List.Add(new WidgetProduct());
            OnPropertyChanged("WidgetCol1List");
        }

        void HomeReadOnlyViewModel_Loaded(object sender, object eventArgs)
        {
            // Hide Left Menu Buttons
            (AppUi.Current as AppUi3).ProductsViewUi.Hide();

            // Index 0 is the ScanStatusUi2VM view added first in Created, and its DataContext is
            // cast to Ui2WidgetVM.
            var widget = (WidgetCol0List[0].DataContext) as Ui2WidgetVM;
            widget.Update();
        }

        void HomeReadOnlyViewModel_Unloaded(object sender, object eventArgs)
        {
            // Restore Left Menu Buttons
            (AppUi.Current as AppUi3).ProductsViewUi.Display();
        }
    }  
}
