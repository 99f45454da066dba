/*
 * View model for a widget that shows up to four scan results in fixed slots, each raising a
 * property change when set. Clear empties every slot and collapses the view. Add fills the first
 * empty slot and makes the view visible. Both are protected, for derived classes, and Update is an
 * empty virtual hook for them to override.
 */
using System.Windows;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
    public class ScanResultsVM : UserControlViewModel<ScanResults>
    {
        public ScanResultsVM(ScanResults view) : base(view)
        {
            Title = "ScanResults_LT";
            TitleFontSize = 14;
            // Starts with all slots empty and the view collapsed.
            Clear();
        }

        public string            Title         { get; set; }
        public double            TitleFontSize { get; set; }
        protected void Clear()
        {
            Item1 = null;
            Item2 = null;
            Item3 = null;
            Item4 = null;
            // The null check lets this run when the base was given no view.
            if (View != null) View.Visibility = Visibility.Collapsed;
        }

        protected void Add(ScanResult item)
        {
            // Slots fill in order 1 to 4. A fifth item while all four are full is dropped, and
            // adding null leaves the slot empty; in both cases the view is still made visible.
            if (Item1 == null)
            {
                Item1 = item;
            }
            else if (Item2 == null)
            {
                Item2 = item;
            }
            else if (Item3 == null)
            {
                Item3 = item;
            }
            else if (Item4 == null)
            {
                Item4 = item;
            }

            if (View != null) View.Visibility = Visibility.Visible;
        }

        public virtual void Update()
        {

        }

        private ScanResult _Item1;

        public ScanResult Item1
        {
            get { return _Item1; }
            protected set { _Item1 = value; OnPropertyChanged("Item1"); }
        }

        private ScanResult _Item2;

        public ScanResult Item2
        {
            get { return _Item2; }
            protected set { _Item2 = value; OnPropertyChanged("Item2"); }
        }

        private ScanResult _Item3;

        public ScanResult Item3
        {
            get { return _Item3; }
            protected set { _Item3 = value; OnPropertyChanged("Item3"); }
        }

        private ScanResult _Item4;

        public ScanResult Item4
        {
            get { return _Item4; }
            protected set { _Item4 = value; OnPropertyChanged("Item4"); }
        }

    }
}
