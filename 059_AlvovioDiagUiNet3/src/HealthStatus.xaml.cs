using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// "Interaction logic for HealthStatus.xaml.
    /// </summary>
    public partial class HealthStatus : UserControl
    {
        //Used by parent container.
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(HealthStatusModel), typeof(HealthStatus), new UIPropertyMetadata(new PropertyChangedCallback(SourceChangedCallback)));

        /// <summary>
        /// Null until the constructor sets DataContext, and null if the DataContext is later
        /// replaced by anything other than a HealthStatusViewModel.
        /// </summary>
        internal HealthStatusViewModel ViewModel { get { return DataContext as HealthStatusViewModel; } }

        /// <summary>
        /// "Expectation is that a HealthStatusModel object is going to be passed in.
        /// </summary>
        public HealthStatusModel Source
        {
            get { return (HealthStatusModel)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// "sets the Source and then propogates the change to the underlying ViewModel (by calling OnChanged).
        /// </summary>
        private static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Assumes d is always a HealthStatus, since the property is registered with
            // HealthStatus as owner type.
            var hs = d as HealthStatus;
            // Setting Source to the value it already holds does not raise another change, so this
            // call does not recurse.
            hs.Source = e.NewValue as HealthStatusModel;
            (hs.DataContext as HealthStatusViewModel).OnChanged();
        }

        public HealthStatus()
        {
            InitializeComponent();
            // The view model is created here, so the model constructor below can reach it through
            // ViewModel.
            DataContext = new HealthStatusViewModel(this);
        }

        /// <summary>
        /// "For use with HealthStatusViewModel.
        /// "Constructor used by the main widget when setting up HealthStatus widgets.
        /// </summary>
        /// <param name="model">"Object containing state for a bar graph (Memory, CPU or a drive) on the welcome screen.</param>
        public HealthStatus(HealthStatusModel model) : this()
        {
            // Setting the model directly does not raise a change notification, which is fine
            // because the view has not been bound yet.
            ViewModel.HealthStatusModel = model;
        }
    }

    /// <summary>
    /// "Holds HealthStatus bar graph.
    /// Can be instantiated in WidgetHealthViewModel.
    /// </summary>
    [Localize]
    public class HealthStatusModel : UserControlViewModel<HealthStatus>
    {
        /// <summary>
        /// "Name of bar graph Localized string (Memory_LT, CPU_LT or a drive name)
        /// </summary>
        public LtString Text { get; set; }

        /// <summary>
        /// "Resource Health Indicator model.
        /// </summary>
        public HealthGaugeModel HGModel { get; set; }

        /// <summary>
        /// "Constructor run when setting up HealthStatusModels.
        /// </summary>
        /// <param name="text">"Name of the bar graph... "Memory_LT", "CPU_LT" or a drive name.</param>
        /// <param name="healthGaugeModel">"Model containing the values of Error and Warning percentages as well as the value to show.</param>
        public HealthStatusModel(string text, HealthGaugeModel healthGaugeModel)
        {
            // The string key becomes an LtString through conversion, so Text holds an untranslated
            // key until SetTranslation is called on it.
            Text = text;
            HGModel = healthGaugeModel;
        }
    }
}
