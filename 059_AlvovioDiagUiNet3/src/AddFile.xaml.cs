/*
 * Dialog window for choosing a file or folder to add. The buttons forward to the window result or
 * to the AddFileViewModel held in DataContext. OK sets DialogResult to true before closing, so
 * ShowDialog reports true; Cancel only closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Alvovio.Diag.Tables;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for AddFile.xaml
    /// </summary>
    public partial class AddFile : Window
    {
        #region Functions

        public AddFile()
        {
            InitializeComponent();

            // ShowActivated is only set when the running framework exposes the property, so the
            // window opens without taking focus there.
            if(this.HasProperty("ShowActivated"))
            {
                Net35PlusFunctions.SetShowActivated(this, false);
            }
        }

        void Button_OK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Button_Close(sender, e);
        }
        void Button_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void Button_Browse(object sender, RoutedEventArgs e)
        {
            (DataContext as AddFileViewModel).Browse();
        }

        #endregion
    }
}
