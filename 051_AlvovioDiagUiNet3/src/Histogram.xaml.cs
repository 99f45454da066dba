/*
 * Draws a histogram whose bars each stack three counts, with heights proportional to the square
 * root of the counts. HistogramBarCollection keeps MaximumCount equal to the largest bar total and
 * raises MaximumCountsChanged when it moves. Histogram listens to that event, to the collection's
 * own changes and to its own resizing, and on each one Refresh recomputes the shared BarMargin and
 * writes a new Scale into every bar. Each HistogramBar then derives its segment heights from its
 * counts and that Scale.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for Histogram.xaml
    /// </summary>
    [System.Windows.Markup.ContentProperty("Bars")]
    public partial class Histogram : UserControl
    {
        /// <summary>
        /// Assigning a new collection runs BarsChanged, which moves the handlers to it and
        /// refreshes.
        /// </summary>
        public static readonly DependencyProperty BarsProperty =
            DependencyProperty.Register("Bars", typeof(HistogramBarCollection), typeof(Histogram), new PropertyMetadata(new PropertyChangedCallback(BarsChanged)));

        public static readonly DependencyProperty BarColor1Property=
            DependencyProperty.Register("BarColor1", typeof(Color), typeof(Histogram), new PropertyMetadata());

        public static readonly DependencyProperty BarColor2Property=
            DependencyProperty.Register("BarColor2", typeof(Color), typeof(Histogram), new PropertyMetadata());

        public static readonly DependencyProperty BarColor3Property=
            DependencyProperty.Register("BarColor3", typeof(Color), typeof(Histogram), new PropertyMetadata());

        public static readonly DependencyProperty BarSeparationProperty =
            DependencyProperty.Register("BarSeparation", typeof(double), typeof(Histogram), new PropertyMetadata());

        /// <summary>
        /// Read-only, so it is set only through this key; Refresh writes the horizontal space
        /// around each bar here.
        /// </summary>
        internal static readonly DependencyPropertyKey BarMarginPropertyKey =
            DependencyProperty.RegisterReadOnly("BarMargin", typeof(Thickness), typeof(Histogram), new PropertyMetadata());

        public HistogramBarCollection Bars
        {
            get { return GetValue(BarsProperty) as HistogramBarCollection; }
            set { SetValue(BarsProperty, value); }
        }

        public Color BarColor1
        {
            get { return (Color)GetValue(BarColor1Property); }
            set { SetValue(BarColor1Property, value); }
        }

        public Color BarColor2
        {
            get { return (Color)GetValue(BarColor2Property); }
            set { SetValue(BarColor2Property, value); }
        }

        public Color BarColor3
        {
            get { return (Color)GetValue(BarColor3Property); }
            set { SetValue(BarColor3Property, value); }
        }

        /// <summary>
        /// Last collection handed to BarsChanged, kept so the finalizer can detach from it.
        /// </summary>
        private HistogramBarCollection _Bars;

        public double BarSeparation
        {
            get { return (double)GetValue(BarSeparationProperty); }
            set { SetValue(BarSeparationProperty, value); }
        }

        private Thickness BarMargin
        {
            set { SetValue(BarMarginPropertyKey, value); }
        }

        /// <summary>
        /// Setting Bars here runs BarsChanged and hooks the new collection. ActualWidth and
        /// ActualHeight are still zero, so this first Refresh rests on zero sizes; real values come
        /// with the first SizeChanged.
        /// </summary>
        public Histogram()
        {
            InitializeComponent();
            Bars = new HistogramBarCollection();
            BarMargin = new Thickness(0);
            BarSeparation = .5;
            BarColor1 = Colors.DarkRed;
            BarColor2 = Colors.Yellow;
            BarColor3 = Colors.DarkGreen;

            LayoutRoot.DataContext = this;

            Refresh();
            SizeChanged += new SizeChangedEventHandler(Histogram_SizeChanged);
        }

        private void Histogram_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Detaches both handlers from the old collection and attaches them to the new one, so only
        /// the current collection triggers Refresh. A null new value leaves _Bars holding the
        /// previous collection. The empty catches hide any failure in the swap.
        /// </summary>
        private static void BarsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Histogram histogram = d as Histogram;
            if(histogram!=null)
            {
                var oldCollection = e.OldValue as HistogramBarCollection;
                var newCollection = e.NewValue as HistogramBarCollection;

                if(oldCollection!=null)
                {
                    try
                    {
                        oldCollection.CollectionChanged -= histogram.Bars_CollectionChanged;
                        oldCollection.MaximumCountsChanged -= histogram.Bars_MaximumCountsChanged;
                    }catch{}
                }
                if(newCollection!=null)
                {
                    try
                    {
                        histogram._Bars = newCollection;
                        newCollection.CollectionChanged += histogram.Bars_CollectionChanged;
                        newCollection.MaximumCountsChanged += histogram.Bars_MaximumCountsChanged;
                    }
                    catch { }
                }
                histogram.Refresh();
            }
        }

        /// <summary>
        /// Runs on the finalizer thread and removes the CollectionChanged handler from the
        /// collection held in _Bars; failures are ignored.
        /// </summary>
        ~Histogram()
        {
            try
            {
                if (_Bars != null)
                {
                    _Bars.CollectionChanged -= Bars_CollectionChanged;
                }
            }catch{}
        }

        public void Refresh()
        {
            try
            {
                // Side margin as a share of each bar's slot: ActualWidth 200, four bars and
                // BarSeparation 0.5 give 200 / 4 * 0.5 * 0.5 = 12.5 on each side, so gaps take
                // half of each 50 wide slot.
                var desiredBarWidth = ActualWidth / Bars.Count*BarSeparation*.5;
                BarMargin = new Thickness(desiredBarWidth,0,desiredBarWidth,0);
                foreach(HistogramBar bar in Bars)
                {
                    // Scale maps the largest total to the full height: ActualHeight 100 and
                    // MaximumCount 25 give 100 / 5 = 20, so a total of 25 draws sqrt(25) * 20 =
                    // 100. Any exception is swallowed, leaving earlier values in place.
                    bar.Scale = ActualHeight / Math.Sqrt(Bars.MaximumCount);
                }
            }catch{}
        }

        private void Bars_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void Bars_MaximumCountsChanged(object sender, EventArgs e)
        {
            Refresh();
        }
    }

    /// <summary>
    /// One bar holding three counts and a Scale set by Histogram; its height properties are
    /// recomputed on each read, and DependsOn lists the values each one reads.
    /// </summary>
    public class HistogramBar : NotifyPropertyChanged
    {
        private int _Count1,_Count2,_Count3;
        public int Count1
        {
            get
            {
                return this._Count1;
            }
            set
            {
                if (value != _Count1)
                {
                    _Count1 = value;
                    OnPropertyChanged("Count1");
                }
            }
        }
        public int Count2
        {
            get
            {
                return this._Count2;
            }
            set
            {
                if (value != _Count2)
                {
                    _Count2 = value;
                    OnPropertyChanged("Count2");
                }
            }
        }

        public int Count3
        {
            get
            {
                return this._Count3;
            }
            set
            {
                if (value != _Count3)
                {
                    _Count3 = value;
                    OnPropertyChanged("Count3");
                }
            }
        }

        [DependsOn("Count1", "Count2", "Count3")]
        public int TotalCount
        {
            get
            {
                return Count1 + Count2 + Count3;
            }
        }

        private double _Scale;
        public double Scale
        {
            get
            {
                return this._Scale;
            }
            set
            {
                if (value != _Scale)
                {
                    _Scale = value;
                    OnPropertyChanged("Scale");
                }
            }
        }

        /// <summary>
        /// First segment's height, carried in the Bottom of a Thickness: sqrt(Count1) * Scale,
        /// never below 2 so a nonzero count stays visible, and 0 when Count1 is not positive. The
        /// setter does nothing.
        /// </summary>
        [DependsOn("Count1", "Scale")]
        public Thickness Height1
        {
            get
            {
                if (Count1 <= 0) return new Thickness(0);                
                return new Thickness(0, 0, 0, Math.Max(2,Math.Sqrt(Count1) * Scale));
            }
            set {  }
        }

        /// <summary>
        /// Second segment's height is the stacked height of Count1 + Count2 minus Height1, so the
        /// square root applies to the running total. With Count1 4, Count2 5 and Scale 10 the stack
        /// is sqrt(9) * 10 = 30, Height1 is 20, giving 10.
        /// </summary>
        [DependsOn("Count1", "Count2", "Scale")]
        public Thickness Height2
        {
            get
            {
                if (Count2 <= 0) return new Thickness(0);
                var height1 = Height1.Bottom;
                var totalHeight = Math.Max(2, Math.Sqrt(Count1 + Count2) * Scale);
                return new Thickness(0, 0, 0, totalHeight - height1);
            }
            set {  }
        }

        /// <summary>
        /// Full stacked height with the same minimum of 2; counts 4, 5, 7 and Scale 10 give
        /// sqrt(16) * 10 = 40, and a non-positive total gives 0.
        /// </summary>
        [DependsOn("Count1","Count2","Count3","Scale")]
        public double TotalHeight
        {
            get
            {
                var total = Count1 + Count2 + Count3;
                if (total <= 0) return 0;
                return Math.Max(2, Math.Sqrt(total) * Scale);
            }
        }

        public HistogramBar()
        { }

        public HistogramBar(int count1,int count2, int count3,double scale=0)
        {
            Count1 = count1;
            Count2 = count2;
            Count3 = count3;
            Scale = scale;
        }
    }

    /// <summary>
    /// Observable list of bars that keeps MaximumCount equal to the largest TotalCount by listening
    /// to every member's PropertyChanged.
    /// </summary>
    public class HistogramBarCollection : System.Collections.ObjectModel.ObservableCollection<HistogramBar>
    {
        /// <summary>
        /// Bar that last set MaximumCount, so when it grows the maximum can follow without a scan.
        /// </summary>
        private HistogramBar histowithMaxCount;

        public event EventHandler MaximumCountsChanged;
        private double maximumCount;
        public double MaximumCount
        {
            get
            {
                return maximumCount;
            }
            set
            {
                if (value != maximumCount)
                {
                    maximumCount = value;
                    if (MaximumCountsChanged != null) MaximumCountsChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Attaches to added items and detaches from removed ones, then recalculates before the
        /// base class raises CollectionChanged, so listeners see the new maximum.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (args.NewItems != null)
            {
                foreach (System.ComponentModel.INotifyPropertyChanged item in args.NewItems)
                {
                    item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnItemPropertyChanged);
                }
            }
            if (args.OldItems != null)
            {
                foreach (System.ComponentModel.INotifyPropertyChanged item in args.OldItems)
                {
                    item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnItemPropertyChanged);
                }
            }

            CalculateMaximumCount();
            base.OnCollectionChanged(args);
        }

        /// <summary>
        /// Reset notices carry no OldItems, so handlers are detached here from every current item
        /// first. A new delegate instance still removes the earlier one because delegates compare
        /// by target and method.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (System.ComponentModel.INotifyPropertyChanged item in this.Items)
            {

                item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnItemPropertyChanged);

            }

            base.ClearItems();

            CalculateMaximumCount();
        }

        /// <summary>
        /// Reacts to any property whose name contains "Count". If the tracked bar grew, the maximum
        /// follows it; if it shrank, a rescan finds the new largest. Another bar forces a rescan
        /// only when it exceeds the maximum.
        /// </summary>
        private void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            var bar = sender as HistogramBar;
            if (args.PropertyName.Contains("Count")) 
            {
                if (bar == histowithMaxCount)
                {
                    if (bar.TotalCount > MaximumCount)
                        MaximumCount = bar.TotalCount;
                    else
                        CalculateMaximumCount();
                }
                else if(bar.TotalCount>MaximumCount)
                {
                    CalculateMaximumCount();
                }
            }
        }

        /// <summary>
        /// Resets and rescans every item; "&gt;=" makes the last of tied bars the tracked one, and
        /// an empty list leaves 0. Each assignment that changes the value raises
        /// MaximumCountsChanged, so one scan can cause several Refresh calls.
        /// </summary>
        private void CalculateMaximumCount()
        {
            histowithMaxCount = null;
            MaximumCount = 0;
            foreach (HistogramBar item in this.Items)
            {
                if (item.TotalCount >= MaximumCount)
                {
                    histowithMaxCount = item;
                    MaximumCount = item.TotalCount;
                }
            }
        }
    }

}
