using System.Windows;

namespace Alvovio.Help.UI
{
    /// <summary>
    /// An interface which allows the application to easily bridge the gap of WinForms and WPF
    /// applications running in WinForms or WPF.  A WPF class can not be the base class of
    /// a WinForms class, so neither choice for the base class of our UI is best.  This interface
    /// allows the WPF classes to hold reference to a common base object as WPF only allows one
    /// dialog to be displayed with ShowDialog at a time and the same may be true with WinForms.
    /// </summary>
    public interface IWindowViewModel
    {
        /// <summary>
        /// Display the dialog.
        /// </summary>
        /// <returns>null if it can be determined that the dialog was closed by the user, the IsCanceled
        /// property otherwise due to limitations with WinForms.</returns>
        bool? ShowDialog();
    }
}
