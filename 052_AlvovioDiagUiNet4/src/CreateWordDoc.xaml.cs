/*
 * Code-behind for the window that shows Word document creation; it only loads its markup.
 */
using System.Windows;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
#pragma warning disable 659, 661
  public partial class CreateWordDoc : Window
  {
    #region CreateWordDoc Constructor

    public CreateWordDoc()
    {
      InitializeComponent();
    }

    #endregion
  }
#pragma warning restore 659, 661
}
