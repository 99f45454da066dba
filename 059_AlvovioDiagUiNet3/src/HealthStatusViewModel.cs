using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// "Class for managing the HealthIndicator bar graphs on the welcome screen.
    /// Extends UserControlViewModel with HealthStatus as generic type.
    /// </summary>
    [Localize]
    public class HealthStatusViewModel : UserControlViewModel<HealthStatus>
    {
        /// <summary>
        /// "Model of the bar graph
        /// </summary>
        [Localize]
        public HealthStatusModel HealthStatusModel { get; set; }

        /// <summary>
        /// "Constructor.
        /// </summary>
        public HealthStatusViewModel(HealthStatus healthStatus) : base(healthStatus)
        { }

        /// <summary>
        /// "OnChanged funcion is called every time the Source member of HealthStatus is changed.
        /// It is called by HealthStatus.xaml.cs.
        /// </summary>
        public void OnChanged()
        {
            // Pulls the new value from the view, so Source must already hold it before this runs.
            HealthStatusModel = View.Source;
            // Bindings to HealthStatusModel only refresh through this notification, because the
            // property is a plain auto-property.
            OnPropertyChanged("HealthStatusModel");
        }
    }
}
