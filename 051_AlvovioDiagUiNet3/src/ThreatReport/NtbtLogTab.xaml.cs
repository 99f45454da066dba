/*
 * Hosts the NTBT log tab. After loading its markup, it builds a view model that holds a reference
 * to this control and makes it the data context.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using WinShared = Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Ui.Net3.ThreatReport
{
    /// <summary>
    /// Interaction logic for NtbtLogTab.xaml
    /// </summary>
    public partial class NtbtLogTab : UserControl
    {
        public NtbtLogTab()
        {
            InitializeComponent();
            this.DataContext = new NtbtLogTabVM(this);
        }
    }
}
