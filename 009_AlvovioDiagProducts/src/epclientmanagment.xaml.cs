/*
 * User control and view model for client-management debug settings, driven by an EpDebugModel2
 * supplied through the Source dependency property. Each Source change builds a fresh
 * EpClientManagmentViewModel as DataContext. That view model lists the model's SMC and Sylink
 * visible controls, wraps the first SMC TSE control in an EpTSEModel and subscribes to the
 * DebugLogOn value so IsDebug refreshes when its Value changes. IsDebug and the TSE index edit the
 * model's own objects. A digit-only filter guards numeric text boxes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using System.Collections.ObjectModel;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for EpClientManagment.xaml
    /// </summary>
    public partial class EpClientManagment : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(EpDebugModel2), typeof(EpClientManagment), new UIPropertyMetadata(SourceChangedCallback));

        public EpDebugModel2 Source
        {
            get { return (EpDebugModel2)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Re-setting Source to the value it already holds does not raise this callback again,
        /// because WPF skips equal values. The new view model reads Source in its constructor, so
        /// Source must not be null here.
        /// </summary>
        static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userControl = d as EpClientManagment;
            userControl.Source = (EpDebugModel2)e.NewValue;
            userControl.DataContext = new EpClientManagmentViewModel(userControl);
        }

        public EpClientManagment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks the whole input chunk handled as soon as any character is not a digit, so typing
        /// "12a" in one composition is rejected entirely.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c))
                {
                    e.Handled = true;
                    break;
                }
            }
            base.OnPreviewTextInput(e);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TextBox_PreviewDrop(object sender, DragEventArgs e)
        {
        }
    }

    [OverridesUsingReflection]
    [Localize]
    public class EpClientManagmentViewModel : UserControlViewModel<EpClientManagment> 
    {
        public LtString DebugOnStr { get; set; }
        public LtString SylinkDebuggingStr { get; set; }
        public LtString DebugOnTip { get; set; }
        public LtString TSEDebuggingStr { get; set; }

        EpDebugModel2 _EpDebugModel;
        /// <summary>
        /// Reads and writes SmcDebugLogOn on the shared model, so a change here is visible to every
        /// other view of that model.
        /// </summary>
        public bool IsDebug
        {
            get { return _EpDebugModel.EpSMCModel.SmcDebugLogOn; }
            set { _EpDebugModel.EpSMCModel.SmcDebugLogOn = value; OnPropertyChanged("IsDebug"); }
        }

        [Localize]
        public ObservableCollection<DebugOption> DisplaySMCList { get; private set; }

        [Localize]
        public ObservableCollection<DebugOption> DisplaySylinkList { get; private set; }

        [Localize]
        public EpTSEModel TSEModel { get; set; }


        public EpClientManagmentViewModel(EpClientManagment epClientManagment)
            : base(epClientManagment)
        {
            DebugOnStr = "EnableClientMgmtDebugLogging_LT";
            DebugOnTip = "EpClientDebugClientMgmtTip_LT";
            SylinkDebuggingStr = "EnableSylinkDebugging_LT";
            TSEDebuggingStr = "EPClient_TSEDebugLogging_LT";
            // The model is taken from Source first, because every later step reads from it.
            _EpDebugModel = epClientManagment.Source;
            OnPropertyChanged("IsDebug");

            // Both lists are snapshots of VisibleControls taken at construction. The items are the
            // model's own options, but controls added later do not appear.
            DisplaySMCList = new ObservableCollection<DebugOption>(_EpDebugModel.EpSMCModel.VisibleControls);
            OnPropertyChanged("DisplaySMCList");
            DisplaySylinkList = new ObservableCollection<DebugOption>(_EpDebugModel.EpSyLinkModel.VisibleControls);
            OnPropertyChanged("DisplaySylinkList");

            TSEModel = new EpTSEModel();
            // Requires the model's SMC TSE section to have at least one control. Its first control
            // must be a RegValueComboBox for the setter to build ValueList.
            TSEModel.iEpTSEModel = _EpDebugModel.EpSMCTSEModel.Controls[0] as RegValueComboBox;
            OnPropertyChanged("EpTSEModel");
            UpdateIsoText();
            // The subscription lets changes made elsewhere to DebugLogOn refresh the IsDebug
            // binding.
            _EpDebugModel.EpSMCModel.RegValue_DebugLogOn.PropertyChanged += RegValue_DebugLogOn_PropertyChanged;
        }

        void RegValue_DebugLogOn_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to the "Value" property triggers the refresh. Other property names are
            // ignored.
            if (e.PropertyName == "Value")
            {
                OnPropertyChanged("IsDebug");
            }
        }
    }

    [Localize]
    public class EpTSEModel : NotifyPropertyChanged
    {
        RegValueComboBox _EpTSEModel;

        /// <summary>
        /// Setting the combo box rebuilds ValueList from its DisplayValues, so assign this before
        /// any binding reads ValueList or ValueListIndex.
        /// </summary>
        internal RegValueComboBox iEpTSEModel
        {
            get { return _EpTSEModel; }

            set
            {
                _EpTSEModel = value;
                ValueList = new System.Collections.ObjectModel.ObservableCollection<LtString>(_EpTSEModel.DisplayValues);
            }
        }

        public LtString ToolTip { get; set; }

        [Localize]
        public System.Collections.ObjectModel.ObservableCollection<LtString> ValueList { get; private set; }

        public int ValueListIndex
        {
            // Passes straight through to the combo box's SelectedIndex, so it needs iEpTSEModel to
            // be set.
            get { return iEpTSEModel.SelectedIndex; }
            set { iEpTSEModel.SelectedIndex = value; }
        }
    }
}
