using System;
using System.Windows;
using System.Windows.Interop;

namespace Alvovio.Diag.Ui.Net3
{
    public class UserControlViewModel<T> : ViewModel
        where T : System.Windows.Controls.Control
    {
        private T _UserControl;

        public override object Control
        {
            get
            {
                return _UserControl;
            }
        }

        public T View
        {
            get
            {
                return _UserControl;
            }
        }

        /// <summary>
        /// In the designer AppUi3.Current is null, so no control is made and View stays null. T
        /// needs a public parameterless constructor for Activator.CreateInstance.
        /// </summary>
        public UserControlViewModel()
        {
            // to enable the control to be instantiated in the designer we need
            // to check for a valid instantiation of AppUi3

            if (AppUi3.Current != null)
            {
                _UserControl = Activator.CreateInstance(typeof(T)) as T;
                Init();
            }
        }

        public UserControlViewModel(T userControl)
        {
            // to enable the control to be instantiated in the designer we need
            // to check for a valid instantiation of AppUi3

            if (AppUi3.Current != null)
            {
                _UserControl = userControl;
                Init();
            }
        }

        /// <summary>
        /// DataContext is set before events are hooked, so the Loaded handlers see this view model
        /// already bound.
        /// </summary>
        private void Init()
        {
            _UserControl.DataContext = this;
            HookEvents();
        }


        /// <summary>
        /// Returns IntPtr.Zero when the control is not in a window, since Window.GetWindow then
        /// yields null and WindowInteropHelper throws.
        /// </summary>
        protected IntPtr GetParentWindowHandle()
        {
            try
            {
                Window w = Window.GetWindow(View);
                return new WindowInteropHelper(w).Handle;
            }
            catch
            {
                return IntPtr.Zero;
            }
        }
    }
}
