/*
 * Generic base for wizard pages whose view is a UserControl of type T. The constructor creates T,
 * makes this object its DataContext and hooks its Loaded and Unloaded events, which forward to the
 * base ControlLoaded and ControlUnloaded. DisplayName and Title default to empty strings, and
 * pages such as CollectDataViewModel override them.
 */
using System.Windows.Controls;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    internal class WizPageViewModel<T> : Diag.Ui.WizPageViewModel
         where T : System.Windows.Controls.UserControl
    {
        private T _UserControl;

        public override object Control
        {
            get
            {
                return _UserControl;
            }
        }

        public override string DisplayName { get { return string.Empty; } }
        public override string Title { get { return string.Empty; } }

        internal WizPageViewModel()
        {
            // Activator.CreateInstance needs T to have a public parameterless constructor; without
            // one it throws MissingMethodException.
            _UserControl = System.Activator.CreateInstance(typeof(T)) as T;
            Init();
        }

        private void Init()
        {
            // The DataContext is set before the events are hooked, so bindings resolve against
            // this page by the time Loaded fires.
            _UserControl.DataContext = this;

            HookEvents();
        }

        void HookEvents()
        {
            // Checks Control's runtime type so the Loaded and Unloaded events are attached through
            // the matching class.
            if (typeof(System.Windows.Controls.UserControl).IsAssignableFrom(Control.GetType()))
            {
                (Control as System.Windows.Controls.UserControl).Loaded += ViewModel_Loaded;
                (Control as System.Windows.Controls.UserControl).Unloaded += ViewModel_Unloaded;
            }
            else if (typeof(System.Windows.Window).IsAssignableFrom(Control.GetType()))
            {
                (Control as System.Windows.Window).Loaded += ViewModel_Loaded;
                (Control as System.Windows.Window).Unloaded += ViewModel_Unloaded;
            }
        }

        private void ViewModel_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            base.ControlUnloaded(sender, e);
        }

        private void ViewModel_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            base.ControlLoaded(sender, e);
        }

        public override void MovingFromPage(Moving moving)
        {
            base.MovingFromPage(moving);
        }
    }
}
