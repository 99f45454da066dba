/*
 * Window code-behind for the previous-sessions list. A double-click passes the clicked element's
 * session row to the window's view model to open, ignores clicks on anything else and swallows any
 * exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for ThreatPreviousSessions.xaml
    /// </summary>
    public partial class ThreatPreviousSessions : Window
    {
        public ThreatPreviousSessions()
        {
            InitializeComponent();
        }
        
        private void Sessions_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var row = (e.OriginalSource as FrameworkElement).DataContext as ThreatPreviousSession;
                if (row != null)
                {
                    (DataContext as ThreatPreviousSessionsVM).OpenSession(row);
                }
            }
            catch (Exception e2) { }
        }
    }
}
