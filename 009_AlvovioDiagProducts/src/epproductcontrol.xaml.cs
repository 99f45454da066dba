/*
 * User control that edits one product-control debug value. The Source dependency property supplies
 * an EpDebugModel2, and each change installs a new view model as DataContext. The view model takes
 * the first control of the model's EpProductControlModel and exposes it both as an index into
 * DebugTypeList and as a raw string in RegValueStr. Writing either one, or a change to the
 * control's Value, raises notices for both, so the combo box and text field stay in step.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for EpProductControl.xaml
    /// </summary>
    public partial class EpProductControl : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
           DependencyProperty.Register("Source", typeof(EpDebugModel2), typeof(EpProductControl), new UIPropertyMetadata(SourceChangedCallback));

        public EpDebugModel2 Source
        {
            get { return (EpDebugModel2)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userControl = d as EpProductControl;
            userControl.Source = (EpDebugModel2)e.NewValue;
            userControl.DataContext = new EpProductControlViewModel(userControl);
        }

        public EpProductControl()
        {
            InitializeComponent();
        }

    }

    [OverridesUsingReflection]
    [Localize]
    internal class EpProductControlViewModel : UserControlViewModel<EpProductControl>
    {
        [Localize]
        public ObservableCollection<LtString> DebugTypeList { get; private set; }

        EpProductCtrlControlModel2 _EpProductControlModel;
        /// <summary>
        /// Index into DebugTypeList. Setting it also notifies RegValueStr, because both read the
        /// same underlying control.
        /// </summary>
        public int Selected
        {
            get { return _EpProductControlModel.SelectedIndex; }
            set { _EpProductControlModel.SelectedIndex = value; OnPropertyChanged("Selected"); OnPropertyChanged("RegValueStr"); }
        }


        public LtString ToolTip
        {
            get { return _EpProductControlModel.ToolTip; }
            set { _EpProductControlModel.ToolTip = value; }
        }

        public string RegValueStr
        {
            // Reads DisplayStringValue but writes DisplayValue. Setting it also notifies Selected
            // so the combo box follows typed text.
            get { return _EpProductControlModel.DisplayStringValue; }
            set { _EpProductControlModel.DisplayValue = value; OnPropertyChanged("Selected"); OnPropertyChanged("RegValueStr"); }
        }


        internal EpProductControlViewModel(EpProductControl epProductControl)
            : base(epProductControl)
        {
            // Requires the first control of EpProductControlModel to be an
            // EpProductCtrlControlModel2. Any other type leaves the field null.
            _EpProductControlModel = epProductControl.Source.EpProductControlModel.Controls[0] as EpProductCtrlControlModel2;

            // Snapshot of DisplayValues taken at construction. Later changes to that list are not
            // reflected here.
            DebugTypeList = new ObservableCollection<LtString>(_EpProductControlModel.DisplayValues);
            OnPropertyChanged("DebugTypeList");
            OnPropertyChanged("Selected");
            OnPropertyChanged("RegValueStr");
            UpdateIsoText();
            // Subscribing lets changes to the control from outside this view refresh both
            // bindings.
            _EpProductControlModel.PropertyChanged += _EpProductControlModel_PropertyChanged;
        }

        void _EpProductControlModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only "Value" changes refresh the bindings. Notices for other properties are ignored.
            if (e.PropertyName == "Value")
            {
                OnPropertyChanged("Selected");
                OnPropertyChanged("RegValueStr");
            }
        }
    }
}
