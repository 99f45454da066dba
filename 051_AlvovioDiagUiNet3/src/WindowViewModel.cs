using System;
using System.Windows;
using System.Windows.Interop;

namespace Alvovio.Diag.Ui.Net3
{
    public class WindowViewModel<T> : ViewModel
        where T : Window
    {
        private T _Window;

        public override object Control
        {
            get
            {
                return _Window;
            }
        }

        public T View
        {
            get
            {
                return _Window;
            }
        }

        public WindowViewModel()
        {
            // to enable the control to be instantiated in the designer we need
            // to check for a valid instantiation of AppUi3

            if (AppUi3.Current != null)
            {
                _Window = Activator.CreateInstance(typeof(T)) as T;
                Init();
            }
        }

        public WindowViewModel(bool setOwner)
        {
            // to enable the control to be instantiated in the designer we need
            // to check for a valid instantiation of AppUi3

            if (AppUi3.Current != null)
            {
                _Window = Activator.CreateInstance(typeof(T)) as T;
                Init(setOwner);
            }
        }

        public WindowViewModel(T window)
        {
            // to enable the control to be instantiated in the designer we need
            // to check for a valid instantiation of AppUi3

            if (AppUi3.Current != null)
            {
                _Window = window;
                Init();
            }
        }

        /// <summary>
        /// The main window becomes the owner, so this window stays above it and minimizes with it.
        /// This is skipped for the main window itself, when setOwner is false, and in silent mode.
        /// WPF only accepts an owner that has already been shown.
        /// </summary>
        private void Init(bool setOwner=true)
        {
            _Window.DataContext = this;

            if ((Application.Current.MainWindow != _Window)
                && (setOwner)
                && (IsSilentMode == false)
                )
            {
                _Window.Owner = Application.Current.MainWindow;
            }

            HookEvents();
        }

        /// <summary>
        /// Declared with new, so a call through a base-class reference runs the base member
        /// instead; the same holds for ShowDialog and RunSilent. The window is closed before the
        /// base Close runs.
        /// </summary>
        public new void CloseWindow()
        {
            _Window.Close();
            base.Close(this);
        }

        public new Nullable<bool> ShowDialog()
        {
            // Blocks until the window closes and returns its DialogResult.
            return _Window.ShowDialog();
        }

        public new Nullable<bool> RunSilent()
        {
            return base.Silent(this, null, true);
        }

        /// <summary>
        /// Handle is IntPtr.Zero until the window has been shown. A null View also ends up
        /// returning zero.
        /// </summary>
        protected IntPtr GetWindowHandle()
        {
            try
            {
                return new WindowInteropHelper(View).Handle;
            }
            catch
            {
                return IntPtr.Zero;
            }
        }
    }
}
