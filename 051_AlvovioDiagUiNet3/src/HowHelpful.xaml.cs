/*
 * A feedback dialog asking whether the tool helped, backed by HowHelpfulVM. Every way of closing
 * runs Window_Closing, which calls SendPing with whether OK was pressed. The view model reaches
 * the two question controls' view models through View, sets their texts, and shows the second
 * question based on the first one's Clicked value. ForComponent decides both that click wiring and
 * which product list goes into the WasHelpful JSON ping.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Interaction logic for HowHelpful.xaml
	/// </summary>
	public partial class HowHelpful : Window
	{
		/// <summary>
		/// Null when DataContext is not a HowHelpfulVM, so Window_Closing needs the view model to
		/// be set as DataContext.
		/// </summary>
		private HowHelpfulVM ViewModel
		{
			get
			{
				return DataContext as HowHelpfulVM;
			}
		}

		public HowHelpful()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stays false unless the OK button closed the window; Esc and the close box leave it
		/// false.
		/// </summary>
		private bool accepted;

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			accepted = true;
			Close();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			ViewModel.SendPing(accepted);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Allow esc key to close window
		/// </summary>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				// Marking the key handled keeps Escape from reaching other handlers before the
				// window closes.
				e.Handled = true;
				this.Close();
			}
		}
	}

	public class HowHelpfulVM : WindowViewModel<HowHelpful>
	{
		public enum Component
		{
			BrileRo,
			Licensing
		}

		private string _ExitStr = "Exit_LT";
		private bool _IsMoreDisplayed;
		private Component _ForComponent;
		private bool _IsResponseRequired;

		/// <summary>
		/// Looked up through View on every access, so these need the view's controls to exist.
		/// </summary>
		private AskQuestionVM _AskIfHelpful { get { return View.AskIfHelpful.ViewModel; } }
		private AskQuestionVM _AskIfPrevent { get { return View.AskIfPrevent.ViewModel; } }

		public string TitleStr { get; set; }
		/// <summary>
		/// Write-only; it forwards to the first question.
		/// </summary>
		public string Question1Str { set { _AskIfHelpful.QuestionStr = value; } }
		public ICommand ToggleCommentsCmd
		{
			get
			{
				// Each get returns a new RelayCommand that flips IsMoreDisplayed.
				return new RelayCommand(o =>
				{
					IsMoreDisplayed = !IsMoreDisplayed;
				});
			}
		}

		/// <summary>
		/// Declared as depending on IsMoreDisplayed, whose setter raises only its own name.
		/// </summary>
		[DependsOn("IsMoreDisplayed")]
		public string MoreLessStr { get { return (IsMoreDisplayed) ? "Less_LT  -" : "More..._LT  +"; } }

		[DependsOn("IsMoreDisplayed")]
		public string PlusMinusStr { get { return (IsMoreDisplayed) ? "-" : "+"; } }
		public bool IsMoreDisplayed
		{
			get { return _IsMoreDisplayed; }
			set
			{
				_IsMoreDisplayed = value;
				OnPropertyChanged("IsMoreDisplayed");
			}
		}
		public string Comment { get; set; }
		public bool IsCancelAllowed { get; set; }
		/// <summary>
		/// Licensing unsubscribes and BrileRo subscribes the click handler; setting BrileRo twice
		/// adds the handler twice, since += does not check for an existing subscription.
		/// </summary>
		public Component ForComponent 
		{ 
			get { return _ForComponent; } 
			set 
			{ 
				_ForComponent = value;
				switch (_ForComponent)
				{
					case Component.Licensing:
					{
						_AskIfHelpful.Clicked -= _AskIfHelpful_Clicked;
						break;
					}
					case Component.BrileRo:
					{
						_AskIfHelpful.Clicked += _AskIfHelpful_Clicked;
						break;
					}
				}
			}
		}
		public string ExitStr
		{
			get { return _ExitStr; }
			set
			{
				_ExitStr = value;
				OnPropertyChanged("ExitStr");
			}
		}
		public bool IsResponseRequired
		{
			get { return _IsResponseRequired; }
			set
			{
				// A required response with nothing picked preselects Yes, so OK starts enabled.
				_IsResponseRequired = value;

				if (_IsResponseRequired)
				{
					if (!_AskIfHelpful.IsYesChecked && !_AskIfHelpful.IsNoChecked)
					{
						_AskIfHelpful.IsYesChecked = true;
					}
				}
			}
		}

		[DependsOn("IsYesChecked", "IsNoChecked")]
		public bool IsOkEnabled
		{
			get
			{
				// False only when a response is required and neither Yes nor No is checked.
				if (IsResponseRequired)
				{
					if (!_AskIfHelpful.IsYesChecked && !_AskIfHelpful.IsNoChecked)
					{
						return false;
					}
				}

				return true;
			}
		}

		public HowHelpfulVM()
		{
			Init();
		}

		public HowHelpfulVM(HowHelpful view) : base(view)
		{
			Init();
		}

		private void Init()
		{
			TitleStr = Alvovio.Help.UiNames.ThisApp;
			Question1Str = "WasToolHelpful_LT";
			_AskIfPrevent.QuestionStr = "DidToolPreventSupportCall_LT";
			IsMoreDisplayed = false;
			// Setting BrileRo here subscribes the click handler, which reaches into the view, so
			// the parameterless constructor path depends on View being available.
			ForComponent = Component.BrileRo;
			UpdateIsoText();
		}

		internal void SendPing(bool dialog_accepted)
		{
			// When cancelling is allowed, a dialog closed without OK sends no ping.
			if (IsCancelAllowed && !dialog_accepted)
			{
				return;
			}

			List<ProductShortName> product_list;
			// Licensing uses the licensing product list; any other component, BrileRo included,
			// uses the scanned product list.
			switch (ForComponent)
			{
				case Component.Licensing:
				{
					product_list = ProductsWithLicensingInfoForPings.Create();
					break;
				}
				default:
				{
					product_list = ProductsScannedForPings.Create(true);
					break;
				}
			}

			// Response2 carries the second answer only when the first is "Yes", and "None"
			// otherwise. IsProductsValid is false when no product list was produced.
			Ping ping = new JsonPing<WasHelpful>
			(
				new WasHelpful()
				{
					Response = _AskIfHelpful.UserResponse,
					Response2 = (_AskIfHelpful.UserResponse == "Yes") ? _AskIfPrevent.UserResponse : "None",
					Comment = Comment,
					Products = product_list,
					Component = ForComponent.ToString(),
					IsProductsValid = (product_list == null) ? false : true
				}
			);
			ping.Send();
		}

        private void _AskIfHelpful_Clicked(object sender, Alvovio.Diag.Framework.EventArg<bool> e)
        {
			// The second question's visibility follows the value carried by the first question's
			// click.
			_AskIfPrevent.IsVisible = e.Value;
        }
	}
}
