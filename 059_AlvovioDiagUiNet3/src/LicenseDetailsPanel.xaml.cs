/*
 * Code-behind for a license details view that takes its view model from DataContext, forwards
 * calendar clicks to it, opens the calendar context menu and prints the layout root. During
 * printing, a fixed set of link and button controls is hidden while the visual goes to the
 * printer, and then made visible again.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    ///
    /// <summary>
    ///     Interaction logic for LicenseDetailsPanel.xaml
    /// </summary>
    /// 
    public partial class LicenseDetailsPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Stays null until InvisibleForPrint is first read, which happens on the first print.
        /// </summary>
        Dictionary<FrameworkElement, Visibility> _InvisibleForPrint;

        public LicenseDetailsPanel()
        {
            InitializeComponent();
        }

        internal LicenseDetailsPanelVM ViewModel
        {
            get { return DataContext as LicenseDetailsPanelVM; }
        }


        Dictionary<FrameworkElement, Visibility> InvisibleForPrint
        {
            get
            {
                // Built on first use, after InitializeComponent has assigned the named controls.
                // Hidden keeps the links' layout space, while Collapsed removes the buttons'
                // space.
                if (_InvisibleForPrint == null)
                {
                    _InvisibleForPrint = new Dictionary<FrameworkElement, Visibility> {
                        { PrintLink, Visibility.Hidden},
                        { CalendarLink, Visibility.Hidden},
                        { BuyNowButton, Visibility.Collapsed},
                        { BannerButton, Visibility.Collapsed},
                    };
                }

                return _InvisibleForPrint;
            }
        }


        void Calendar_Click(object sender, MouseButtonEventArgs e)
        {
            ViewModel.SaveCalendarRemindersAs();
        }

        /// <summary>
        /// The menu's DataContext is set to the view model before it opens, so its items bind to
        /// the current view model. Marking the event handled stops the click from being handled
        /// further.
        /// </summary>
        void CalendarMenu_Click(object sender, MouseButtonEventArgs e)
        {
            (sender as StackPanel).ContextMenu.DataContext
            = (sender as FrameworkElement).ContextMenu.DataContext = ViewModel;
            (sender as StackPanel).ContextMenu.IsOpen = true;
            e.Handled = true;
        }


        void Print_Click(object sender, MouseButtonEventArgs e)
        {
            PrintDialog pd = new PrintDialog();

            bool? dlgResult = pd.ShowDialog();
            // Prints only when the user confirms the dialog; cancelling or closing it returns
            // false or null.
            if (dlgResult.GetValueOrDefault() && dlgResult == true)
            {
                Singleton<LicensingPing>.Current.LogAction(ViewModel.ProductShortName, LicensingPing.ActionType.Printed);

                HideForPrint();

                string strTopic = LtStringEx.Translate("Licensing_LT", null, null);

                pd.PrintVisual(LayoutRoot, strTopic + ": " + ((LtString)ViewModel.ProductDisplayName).Text);

                RestoreAfterPrint();
            }
        }


        void HideForPrint()
        {
            foreach (var pair in InvisibleForPrint)
                pair.Key.Visibility = pair.Value;
        }



        /// <summary>
        /// Every listed control becomes Visible, whatever its visibility was before HideForPrint.
        /// </summary>
        void RestoreAfterPrint()
        {
            foreach (var pair in InvisibleForPrint)
                pair.Key.Visibility = Visibility.Visible;
        }
    }
}
