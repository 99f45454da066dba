/*
 * Displays a Progress object. ProgressUi exposes it through the Source dependency property, and
 * each new Source value gets a new ProgressUiViewModel as DataContext. The view model reads its
 * values from Source and falls back to neutral values when Source is null. Each ProgressUpdated
 * event becomes change notifications only for the properties whose flags are set in the update
 * type. The bar uses a fixed 0 to 1 range, and Source supplies the position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Help;


namespace Alvovio.Diag.Ui.Net3
{
    public partial class ProgressUi : UserControl
    {
        public Progress Source
        {
            get { return (Progress)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// The change callback is the only place a view model is created, so assigning Source is
        /// what makes the control show anything.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Progress), typeof(ProgressUi),
            new UIPropertyMetadata(new PropertyChangedCallback(SourceChangedCallback)));

        /// <summary>
        /// Assigns the value the property already holds, then replaces the DataContext with a view
        /// model built from that value.
        /// </summary>
        private static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewControl = d as ProgressUi;
            viewControl.Source = (Progress)e.NewValue;
            viewControl.DataContext = new ProgressUiViewModel(viewControl);
        }

        public ProgressUi()
        {
            InitializeComponent();
        }
    }

    class ProgressUiViewModel : UserControlViewModel<ProgressUi>
    {
        public Progress _Source;

        public string Operation
        {
            get
            {
                if (_Source == null)
                {
                    return string.Empty;
                }
                return ((LtString)_Source.Operation).Text;
            }
        }

        public string Message
        {
            get
            {
                if (_Source == null)
                {
                    return string.Empty;
                }
                return _Source.Message.Text;
            }
        }

        public bool IsSpinner
        {
            get
            {
                if (_Source == null)
                {
                    return false;
                }
                // True only for the BusySpinner mode.
                return _Source.Mode == ProgressModeType.BusySpinner;
            }

        }

        /// <summary>
        /// Shown against the fixed range below, so a PositionFP of 0.25 fills a quarter of the bar.
        /// </summary>
        public double ProgressBarValue
        {
            get
            {
                if (_Source == null)
                {
                    return 0;
                }

                return _Source.PositionFP;
            }
        }

        /// <summary>
        /// Fixed at 1 whatever Source holds, even though the Total flag still raises a notification
        /// for it.
        /// </summary>
        public double ProgressBarMax
        {
            get
            {
                return 1;
            }
        }

        public double ProgressBarMin
        {
            get
            {
                return 0;
            }
        }

        public string ProgressText
        {
            get
            {
                if (_Source == null)
                {
                    return string.Empty;
                }
                return _Source.ProgressText;
            }
        }

        public bool IsDisplayed
        {
            get
            {
                if (_Source == null)
                {
                    return false;
                }
                return _Source.IsDisplayed;
            }
        }

        /// <summary>
        /// Reads Source from the control at construction, so the control's Source must already be
        /// set, as it is when the change callback builds the view model.
        /// </summary>
        internal ProgressUiViewModel(ProgressUi progressUi)
            : base(progressUi)
        {
            _Source = progressUi.Source;
            _Source.ProgressUpdated += _Source_ProgressUpdated;
        }

        /// <summary>
        /// The update type is a set of flags. IsDisplayed is raised on every update and the other
        /// properties only when their flag is set. Example: Message combined with Position raises
        /// IsDisplayed, Message, ProgressBarValue and ProgressText.
        /// </summary>
        void _Source_ProgressUpdated(Progress sender, Progress.UpdateType type)
        {
            OnPropertyChanged("IsDisplayed");
            if ((type & Progress.UpdateType.Message) == Progress.UpdateType.Message)
            {
                OnPropertyChanged("Message");
            }

            if ((type & Progress.UpdateType.Operation) == Progress.UpdateType.Operation)
            {
                OnPropertyChanged("Operation");
            }

            if ((type & Progress.UpdateType.Mode) == Progress.UpdateType.Mode)
            {
                OnPropertyChanged("IsSpinner");
            }

            if ((type & Progress.UpdateType.Position) == Progress.UpdateType.Position)
            {
                OnPropertyChanged("ProgressBarValue");
                OnPropertyChanged("ProgressText");
            }

            if ((type & Progress.UpdateType.Total) == Progress.UpdateType.Total)
            {
                OnPropertyChanged("ProgressBarMax");
            }
        }
    }
}
