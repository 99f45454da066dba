/*
 * View model for the home screen, which is laid out as five region collections bound by the view.
 * On Created, the top row is filled with a plugin-loading widget, the shared scan status and
 * support resources. When plugin loading closes, the product lists are built and the loading
 * widget is swapped for the action widget. That same step fills the bottom regions. On Loaded, the
 * products view is hidden.
 */
using System.Windows.Controls;
using System.Collections.ObjectModel;

using Alvovio.Help;
using Alvovio.Diag;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win;
using AppWpf = Alvovio.Diag.Ui.DalreLinStartup;

namespace Alvovio.Diag.Ui.Net3 {
   public class Home2VM : UserControlViewModel<Home2> {
      /// <summary>
      /// This one instance is shown in TopCenter and is also handed to the action widget, so the
      /// widget's ActionDone refreshes the status panel the user sees.
      /// </summary>
      private ScanStatusUi2VM _ScanStatusUi2VM = new ScanStatusUi2VM();

      public ObservableCollection<Ui2Widget> TopLeft { get; set; }
      public ObservableCollection<UserControl> TopCenter { get; set; }
      public ObservableCollection<UserControl> TopRight { get; set; }
      public ObservableCollection<UserControl> BottomLeft { get; set; }
      public ObservableCollection<UserControl> BottomRight { get; set; }

      private MenuButton _MenuButton;
      public Home2VM() {
         TopLeft = new ObservableCollection<Ui2Widget>();
         TopCenter = new ObservableCollection<UserControl>();
         TopRight = new ObservableCollection<UserControl>();
         BottomLeft = new ObservableCollection<UserControl>();
         BottomRight = new ObservableCollection<UserControl>();
         this.Created += new ViewModelEventHandler(Home2VM_Created);
         this.Loaded += new ViewModelEventHandler(Home2VM_Loaded);
         this.Unloaded += new ViewModelEventHandler(Home2VM_Unloaded);
         _MenuButton = new MenuButton(this, (int)AppUiMenuButtonGenius.Button.MenuButtonGenius, AppUi.Button.Home, @"/SymDiagUi3;component/Images/Home_reflective_24.png", @"/SymDiagUi3;component/Images/Home_reflective_24_gray.png");
         _MenuButton.Mode = FilterProductEventArgs.ModeType.Home2Ui;
      }

      /// <summary>
      /// Only the widget closing here triggers plugins_Closed; the other two are shown as they are.
      /// </summary>
      void Home2VM_Created(object sender, object eventArgs) {
         var loadPluginsVM = new Ui2LoadPlugins();
         loadPluginsVM.Closed += new ViewModelEventHandler(plugins_Closed);
         TopLeft.Add(loadPluginsVM.View);
         TopCenter.Add(_ScanStatusUi2VM.View);
         TopRight.Add(new Ui2SupportResources().View);
      }

      /// <summary>
      /// The product lists are filled and configured before any widget is built, because
      /// Ui2ActionWidget reads InstalledProductList in its constructor to work out brands.
      /// </summary>
      void plugins_Closed(object sender, object eventArgs) {
         ((AppUi)BrileRoUi3.Current).FillProductList();
         AppWpf.ConfigureInitalProductList();

         // The clear removes the finished plugin-loading widget so the action widget takes its
         // place rather than sitting beside it.
         TopLeft.Clear();
         TopLeft.Add(new Ui2ActionWidget(_ScanStatusUi2VM).View);
         BottomLeft.Add(new Ui2ProductLicenseStatus().View);
         BottomRight.Add(new Ui2SystemHealths().View);
      }

      /// <summary>
      /// The products view is hidden each time the home screen loads.
      /// </summary>
      void Home2VM_Loaded(object sender, object eventArgs) {
         (AppUi.Current as AppUi3).ProductsViewUi.Hide();
      }

      void Home2VM_Unloaded(object sender, object eventArgs) {
      }
   }
}
