/*
 * Declares the contract for a window view model that can be shown modally and returns the dialog's
 * nullable result.
 */
using System.Windows;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public interface IWindowViewModel
    {
        bool? ShowDialog();
    }
}
