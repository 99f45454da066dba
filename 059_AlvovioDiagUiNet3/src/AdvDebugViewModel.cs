/*
 * View model for the single-panel debug window. It wraps another view model and, each time the
 * window loads, puts that view model's control into the window's Panel as its only child.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class AdvDebugViewModel : WindowViewModel<AdvDebug>
    {
        public LtString Title { get; set; }
        public LtString OkStr { get; set; }
        public LtString CancelStr { get; set; }

        [Localize]
        public ViewModel _ViewModel { get; set; }

        internal AdvDebugViewModel(ViewModel viewModel)
        {
            _ViewModel = viewModel;

            Title = (LtString) UiNames.ThisApp;
            OkStr = (LtString)"Ok_LT";
            CancelStr = (LtString)"Cancel_LT";

            Loaded += AdvDebugViewModel_Loaded;
        }

        void AdvDebugViewModel_Loaded(object sender, object eventArgs)
        {
            (Control as AdvDebug).Panel.Children.Clear();
            (Control as AdvDebug).Panel.Children.Add(_ViewModel.Control as System.Windows.UIElement);
        }
    }
}
