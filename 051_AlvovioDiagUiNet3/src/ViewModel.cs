using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;
using System;

namespace Alvovio.Diag.Ui.Net3
{
    public class ViewModel : Alvovio.Diag.Ui.ViewModel
    {
        private object _UserControl;

        public override object Control
        {
            get { return _UserControl; }
        }

        /// <summary>
        /// Control must already return the view here, since a null Control throws on GetType.
        /// </summary>
        protected override void UnHookEvents()
        {
            Alvovio.Help.UiProperties.Current.IsoChanged -= ViewModel_IsoChanged;
            if (typeof(UserControl).IsAssignableFrom(Control.GetType()))
            {
                (Control as UserControl).Loaded -= ViewModel_Loaded;
                (Control as UserControl).Unloaded -= ViewModel_Unloaded;
            }
            else if (typeof(Window).IsAssignableFrom(Control.GetType()))
            {
                (Control as Window).Loaded -= ViewModel_Loaded;
                (Control as Window).Unloaded -= ViewModel_Unloaded;
                (Control as Window).Closing -= ViewModel_Closing;
            }
        }

        /// <summary>
        /// A UserControl forwards only Loaded and Unloaded. A Window also forwards Initialized and
        /// Closing, and Closing passes its CancelEventArgs on so the handler can cancel the close.
        /// </summary>
        protected void HookEvents()
        {
            Alvovio.Help.UiProperties.Current.IsoChanged += ViewModel_IsoChanged;
            if (typeof(UserControl).IsAssignableFrom(Control.GetType()))
            {
                (Control as UserControl).Loaded += ViewModel_Loaded;
                (Control as UserControl).Unloaded += ViewModel_Unloaded;
            }
            else if (typeof(Window).IsAssignableFrom(Control.GetType()))
            {
                (Control as Window).Initialized += ViewModel_Initialized;
                (Control as Window).Loaded += ViewModel_Loaded;
                (Control as Window).Unloaded += ViewModel_Unloaded;
                (Control as Window).Closing += ViewModel_Closing;
            }
        }

        /// <summary>
        /// Runs when the UI language changes, for view models whose content depends on it.
        /// </summary>
        protected virtual void OnIsoChanged()
        {
        }

        private void ViewModel_IsoChanged(string iso)
        {
            OnIsoChanged();
        }

        private void ViewModel_Initialized(object sender, EventArgs e)
        {
            ControlInitialized(sender, e);
        }

        private void ViewModel_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ControlClosing(sender, e);
        }

        private void ViewModel_Unloaded(object sender, RoutedEventArgs e)
        {
            ControlUnloaded(sender, e);
        }

        private void ViewModel_Loaded(object sender, RoutedEventArgs e)
        {
            ControlLoaded(sender, e);
        }


        /// <summary>
        /// Empty hook for derived view models to override.
        /// </summary>
        public virtual void UpdateViewModel()
        {
        }

    }
}
