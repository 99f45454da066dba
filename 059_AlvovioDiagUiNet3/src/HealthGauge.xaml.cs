using System.Windows;
using Alvovio.Diag.Framework;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Interaction logic for HealthGauge.xaml
	/// </summary>
	public partial class HealthGauge : UserControl
	{
		/// <summary>
		/// Identifies the HGSource dependency property.
		/// </summary>
		public readonly static DependencyProperty HGSourceProperty =
			 DependencyProperty.Register("HGSource", typeof(HealthGaugeModel), typeof(HealthGauge),
			 new UIPropertyMetadata(new PropertyChangedCallback(SourceChangedCallback)));

		/// <summary>
		/// Gets or sets the model that is displayed in the gauge.
		/// </summary>
		public HealthGaugeModel HGSource
		{
			get { return (HealthGaugeModel)GetValue(HGSourceProperty); }
			set { SetValue(HGSourceProperty, value); }
		}

		/// <summary>
		/// Called to check for a value change in the source dependency property.
		/// </summary>
		/// <param name="d">Instance of the control.</param>
		/// <param name="e">Event arguments of the dependency property change.</param>
		private static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			HealthGauge ctrl = d as HealthGauge;
			// Setting the property to the value it already holds, inside its own callback, does
			// not raise the callback again.
			ctrl.HGSource = (HealthGaugeModel)e.NewValue;
			(ctrl.DataContext as HealthGaugeViewModel).OnChanged(ctrl.HGSource);
		}

		public HealthGauge()
		{
			InitializeComponent();
			DataContext = new HealthGaugeViewModel();
		}

		/// <summary>
		/// Sets the model without raising a change notification, so it must be assigned before the
		/// bindings first read it.
		/// </summary>
		public HealthGauge(HealthGaugeModel model)
			: this()
		{
			(DataContext as HealthGaugeViewModel).Model = model;
		}
	}

	/// <summary>
	/// Usage gauge value with colour thresholds: Red at or above the error level, GoldenRod at or
	/// above the warning level, else Green.
	/// </summary>
	public class HealthGaugeModel : NotifyPropertyChanged
	{
		private int m_percentError { get; set; }
		private int m_percentWarning { get; set; }
		public int UsedPercent { get; private set; }
		public int FreePercent { get; private set; }
		public string UsedColor { get; private set; }
		/// <summary>
		/// The -1 placeholder reads "-1%" until the first Set with a real value.
		/// </summary>
		public string PercentText { get { return UsedPercent.ToString() + "%"; } }

		public HealthGaugeModel(int usedPercent, int percentError, int percentWarning)
		{
			m_percentError = percentError;
			m_percentWarning = percentWarning;
			Set(usedPercent);
		}

		/// <summary>
		/// Stores the value unclamped, so a negative or above-100 input passes through to the text
		/// and the colour.
		/// </summary>
		public void Set(int usedPercent)
		{
			UsedPercent = usedPercent;
			FreePercent = 100 - UsedPercent;
			OnPropertyChanged("UsedPercent");
			OnPropertyChanged("FreePercent");
			OnPropertyChanged("PercentText");
			SetUsedColor();
		}

		private void SetUsedColor()
		{
			if (UsedPercent >= m_percentError)
			{
				UsedColor = "Red";
			}
			else if (UsedPercent >= m_percentWarning)
			{
				UsedColor = "GoldenRod";
			}
			else
			{
				UsedColor = "Green";
			}
			OnPropertyChanged("UsedColor");
		}
	}

	public class HealthGaugeViewModel : ViewModel
	{
		public HealthGaugeModel Model { get; set; }

		public HealthGaugeViewModel()
		{
		}

		public void OnChanged(HealthGaugeModel model)
		{
			Model = model;
			OnPropertyChanged("Model");
		}
	}
}
