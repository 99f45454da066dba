/*
 * Code-behind for the Oracle client download page; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
   /// <summary>
   /// Interaction logic for DownloadOracleClient.xaml
   /// </summary>
   public partial class DownloadOracleClient : UserControl
   {
      public DownloadOracleClient()
      {
         InitializeComponent();
      }
   }
}
