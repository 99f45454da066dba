/*
 * Window that lets the user enter or browse for a path. It loads shared resources before its XAML
 * and closes with a true result only when its view model's Validate accepts the path.
 */
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for CustomFilesPathDlg.xaml
    /// </summary>
    public partial class CustomFilesPathDlg : Window
    {
        public CustomFilesPathDlg()
        {
            // These resources optionally present in App.xaml.
            Resources = new ResourceDictionary();
            var res = new ResourceDictionary{ Source = new System.Uri("/SharedUi3;component/Resources/NorthStarUi.xaml", System.UriKind.RelativeOrAbsolute)};
            Resources.MergedDictionaries.Add(res);
            Resources.Add("SdFontStyle", new Style() { TargetType = typeof(System.Windows.Controls.DockPanel) });

            // The resources have to be in place before InitializeComponent, or the XAML lookups
            // would fail to resolve them.
            InitializeComponent();
        }


        internal CustomFilesPathDlgVM ViewModel
        {
            get { return (DataContext as CustomFilesPathDlgVM); }
        }


        /// <summary>
        /// On failure, the message holds the resource key set by Validate, and focus returns to the
        /// path box for correction.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            string message;
            if (this.ViewModel.Validate(out message))
            {
                DialogResult = true;
                Close();
            }
            else
            {
                LtMessageBox.Show(message);
                PathBox.Focus();
            }
        }
    }
}
