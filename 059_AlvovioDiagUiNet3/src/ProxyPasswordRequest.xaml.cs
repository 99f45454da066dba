/*
 * Defines the proxy password dialog and its view model: OK closes the window with a true dialog
 * result, and the view model supplies the localized labels and a user name that starts as an empty
 * string.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for ProxyPasswordRequest.xaml
    /// </summary>
    public partial class ProxyPasswordRequest : Window
    {
        public ProxyPasswordRequest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DialogResult can only be set while the window is shown with ShowDialog, which then
        /// returns true.
        /// </summary>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }
    }

    [Localize]
    class ProxyPasswordRequestViewModel : WindowViewModel<ProxyPasswordRequest>
    {
        public LtString TitleStr { get; set; }
        public LtString UserNameStr { get; set; }
        public string UserName { get; set; }
        public LtString PasswordStr { get; set; }
        public LtString OkStr { get; set; }
        public LtString CancelStr { get; set; }
        public LtString NoticeStr { get; set; }

        /// <summary>
        /// Each label comes from a localization key cast to LtString.
        /// </summary>
        internal ProxyPasswordRequestViewModel()
        {
            TitleStr = (LtString)"ProxyPasswordTitle_LT";
            UserNameStr = (LtString)"ProxyUserName_LT";
            PasswordStr = (LtString)"ProxyPassword_LT";
            OkStr = (LtString)"Ok_LT";
            CancelStr = (LtString)"Cancel_LT";
            UserName = string.Empty;
            NoticeStr = (LtString)"Notice_LT";
        }
    }

}
