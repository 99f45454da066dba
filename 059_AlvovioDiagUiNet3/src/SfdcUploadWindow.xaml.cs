using Alvovio.Diag.Framework;
using System.Windows;


namespace Alvovio.Diag.Ui.Net3
{
   /// <summary>
   /// Interaction logic for SfdcUploadWindow.xaml
   /// </summary>
   public partial class SfdcUploadWindow : Window
   {
      /// <summary>
      /// SfdcUploadWindowVM reaches the hosted SfdcUpload control through Host.
      /// </summary>
      public SfdcUploadWindow()
      {
         InitializeComponent();
      }
}
}
