using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The progress the window shows on its taskbar button (WPF TaskbarItemInfo); without a
    /// window (silent run) it does nothing.
    /// </summary>
    public class TaskbarProgressBase : IDisposable
    {
        private Window _Window;

        public TaskbarProgressBase(IntPtr hwnd)
        {
            var source = (hwnd == IntPtr.Zero) ? null : HwndSource.FromHwnd(hwnd);
            _Window = (source == null) ? null : source.RootVisual as Window;
            if (_Window != null && _Window.TaskbarItemInfo == null)
                _Window.TaskbarItemInfo = new TaskbarItemInfo();
        }

        public void ShowProgress()
        {
            if (_Window != null) _Window.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
        }

        /// <summary>The percent done.</summary>
        public void SetValue(long percent)
        {
            if (_Window != null) _Window.TaskbarItemInfo.ProgressValue = percent / 100.0;
        }

        public void Dispose()
        {
            if (_Window != null) _Window.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            _Window = null;
        }
    }
}
