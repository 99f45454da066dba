/*
 * A status panel control and its view-model: a title plus a list of status items, each with a
 * report status, a translated text and a count. Clicking an item's grid runs that item's Clicked,
 * which each item type defines for itself.
 */
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3
{    
    public partial class ScanStatus2 : UserControl
    {
        public ScanStatus2()
        {
            InitializeComponent();
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The Grid's Tag is expected to hold the ScanStaus2Item that the grid shows.
            var item = (sender as Grid).Tag as ScanStaus2Item;

            item.Clicked();
        }
    }

    [Localize]
    public abstract class ScanStatus2VM : UserControlViewModel<ScanStatus2>
    {
        public LtString Title { get; protected set; }
        [Localize]
        public System.Collections.ObjectModel.ObservableCollection<ScanStaus2Item> Items { get; set; }

        public ScanStatus2VM(string title)
        {
            this.Title = title;
            this.Items = new System.Collections.ObjectModel.ObservableCollection<ScanStaus2Item>();
        }
    }

    [Localize]
    public abstract class ScanStaus2Item : Alvovio.Diag.Framework.NotifyPropertyChanged
    {
        public abstract void Clicked();

        public SdRptTbl.StatusType Status { get; set; }
        public int Count { get; set; }
        public bool ShowCount { get; set; }
        public LtString Text { get; set; }

        public ScanStaus2Item()
        {
            ShowCount = true;
        }

        public ScanStaus2Item(int count)
        {
            this.Count = count;
            ShowCount = true;
        }

        public ScanStaus2Item(int count, SdRptTbl.StatusType status)
            : this(count)
        {
            this.Status = status;
            // Converting the status uses ReportStatusLtEx, whose first use opens the report
            // language database to translate its labels.
            this.Text = ReportStatusLtEx.Convert(this.Status);
        }
    }
}
