/*
 * User control that displays a Framework.Progress object through a view model rebuilt each time
 * Source changes. The view model copies Source when it is constructed and subscribes to its
 * ProgressUpdated event. It turns each update's flags into property-change notifications for only
 * the affected display properties. Its getters fall back to empty text, zero or false when there
 * is no source. The bar always spans 0.0 to 1.0, with PositionFP as its value.
 */
using System;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ProgressUi.xaml
    /// </summary>
    public partial class ProgressUi : UserControl
    {
        public ProgressUi()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The change callback replaces the DataContext with a fresh view model, so the bindings
        /// follow the new source.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Framework.Progress), typeof(ProgressUi), new UIPropertyMetadata(SourceChangedCallback));


        public Framework.Progress Source
        {
            get { return (Framework.Progress)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as ProgressUi;
            view.Source = (Framework.Progress)e.NewValue;
            // The view model reads view.Source in its constructor, and at this point that is
            // already the new value.
            view.DataContext = new ProgressUiViewModel(view);
        }
    }

    /// <summary>
    /// Read-only properties for the control's bindings; each getter except the fixed range checks
    /// for a null source first.
    /// </summary>
    class ProgressUiViewModel : UserControlViewModel<ProgressUi>
    {
        internal ProgressUiViewModel(ProgressUi progressUi)
            : base(progressUi)
        {
            // Reads Source in the constructor and subscribes to it at once when it is set.
            _Source = progressUi.Source;
            if (null != _Source)
            {
                _Source.ProgressUpdated += _Source_ProgressUpdated;
            }
        }

        /// <summary>
        /// Null when the control has no Source.
        /// </summary>
        public Framework.Progress _Source;

        public string Operation
        {
            get
            {
                if (null != _Source)
                {
                    return _Source.Operation.Text;
                }
                return string.Empty;
            }
        }

        public string Message
        {
            get
            {
                if (null != _Source)
                {
                    return _Source.Message.Text;
                }
                return string.Empty;
            }
        }

        public bool IsSpinner
        {
            // True only in spinner mode; false when there is no source.
            get { return (null != _Source && _Source.Mode == Alvovio.Help.ProgressModeType.SPINNER); }
        }

        public double ProgressBarValue
        {
            get
            {
                if (null != _Source)
                {
                    // Used as the bar value against the fixed range of ProgressBarMin 0.0 to
                    // ProgressBarMax 1.0.
                    return _Source.PositionFP;
                }
                return 0.0;
            }
        }

        public double ProgressBarMax
        {
            get
            {
                // A constant; the Range flag still raises a change for it, which rereads the same
                // 1.0.
                return 1.0;
            }
        }

        public double ProgressBarMin
        {
            get
            {
                return 0.0;
            }
        }

        public string ProgressText
        {
            get
            {
                if (null != _Source)
                {
                    return _Source.ProgressText;
                }
                return string.Empty;
            }
        }


        public bool IsDisplayed
        {
            get { return (null != _Source && _Source.IsDisplayed); }
        }

        /// <summary>
        /// IsDisplayed is raised on every update, and the other properties only when their flag bit
        /// is set. Flags combine: an update flagged Message and Position raises Message,
        /// ProgressBarValue and ProgressText.
        /// </summary>
        private void _Source_ProgressUpdated(Framework.Progress sender, Framework.Progress.UpdateType type)
        {
            OnPropertyChanged("IsDisplayed");
            if ((type & Framework.Progress.UpdateType.Message) == Framework.Progress.UpdateType.Message)
            {
                OnPropertyChanged("Message");
            }
            if ((type & Framework.Progress.UpdateType.Operation) == Framework.Progress.UpdateType.Operation)
            {
                OnPropertyChanged("Operation");
            }
            if ((type & Framework.Progress.UpdateType.Mode) == Framework.Progress.UpdateType.Mode)
            {
                OnPropertyChanged("IsSpinner");
            }
            // A position change affects both the bar value and the progress text, so both are
            // raised.
            if ((type & Framework.Progress.UpdateType.Position) == Framework.Progress.UpdateType.Position)
            {
                OnPropertyChanged("ProgressBarValue");
                OnPropertyChanged("ProgressText");
            }
            if ((type & Framework.Progress.UpdateType.Range) == Framework.Progress.UpdateType.Range)
            {
                OnPropertyChanged("ProgressBarMax");
            }
        }
    }
}
