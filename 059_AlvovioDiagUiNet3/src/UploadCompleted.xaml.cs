/*
 * Window shown after an upload; the constructor builds the view model with this window, and
 * ViewModel reads it back from DataContext.
 */
using Alvovio.Diag.Framework;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
  public partial class UploadCompleted : Window
  {
    public UploadCompleted()
    {
      InitializeComponent();
      new UploadCompletedViewModel(this);
    }
    internal UploadCompletedViewModel ViewModel { get { return DataContext as UploadCompletedViewModel; } }
  }
}
