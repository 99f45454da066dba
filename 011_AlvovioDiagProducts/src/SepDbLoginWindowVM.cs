/*
 * Window view model for SEPDBLOGINWINDOW, with no members of its own.
 */
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Products
{
    public class SepDbLoginWindowVM : WindowViewModel<SEPDBLOGINWINDOW>
    {
    }
}
