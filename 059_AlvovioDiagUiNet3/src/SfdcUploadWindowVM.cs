/*
 * Window view model that passes the upload inputs and its CloseWindow callback to the SfdcUploadVM
 * found as the host's DataContext, then relays the window's closing and closed events to it.
 */
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Diag.Tables;
using System.ComponentModel;


namespace Alvovio.Diag.Ui.Net3
{
   public class SfdcUploadWindowVM : WindowViewModel<SfdcUploadWindow>
   {
      private SfdcUploadVM ViewModel;

      public string WindowTitle
      {
         get { return UiNames.ThisApp; }
      }

      public SfdcUploadWindowVM(string filepath, CustomerInfo info, bool already_saved = false)
      {
         if (View != null && View.Host != null)
         {
            ViewModel = View.Host.DataContext as SfdcUploadVM;
            if (ViewModel != null)
               ViewModel.Init(filepath, info, already_saved, CloseWindow);
         }
         View.Closing += View_Closing;
      }

      private void View_Closing(object sender, CancelEventArgs e)
      {
         if (ViewModel != null)
            View.DialogResult = ViewModel.OnWindowClosing(e);
      }

      protected override void OnClosed()
      {
         if (ViewModel != null)
            ViewModel.OnWindowClosed();
      }
   }
}
