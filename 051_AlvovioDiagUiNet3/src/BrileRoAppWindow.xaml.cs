/*
 * Main application window whose dependency properties (menus, navigation pages, selected page,
 * overlay, status text, new-version notice) are the binding surface for its XAML. On closing, an
 * open overlay whose DataContext is an IOverlayViewModel is asked to confirm exit and is then
 * closed or the close is cancelled. With no FrameworkElement overlay and UiProductDisplayMode
 * equal to ProductBrand.RedGuide, the close is cancelled and a shutdown-request event is
 * published, but only when it has subscribers. On load, the window bounds are converted to device
 * pixels to find their screen through Windows Forms. That screen's working area is converted back
 * to WPF units, and the window's size and position are clamped to fit inside it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3 {
	/// <summary>
	/// Interaction logic for BrileRoAppWindow.xaml
	/// </summary>
	public partial class BrileRoAppWindow : Window {
		public BrileRoAppWindow() {
			InitializeComponent();
			// Set after InitializeComponent, so it overrides any Title given in the XAML.
			Title = Alvovio.Help.UiNames.ThisApp;
		}

		// Properties

		public ICollection<SdMenuItem> Menus {
			// These wrappers only forward to GetValue and SetValue; bindings and styles write the
			// dependency property directly, so logic added to a setter would be bypassed.
			get { return (ICollection<SdMenuItem>)GetValue(MenusProperty); }
			set { SetValue(MenusProperty, value); }
		}

		/// <summary>
		/// Pages in the order they're to be shown in the navigation bar.
		/// </summary>
		public ICollection<NavBarPage> Pages {
			get { return (ICollection<NavBarPage>)GetValue(PagesProperty); }
			set { SetValue(PagesProperty, value); }
		}

		public NavBarPage SelectedPage {
			get { return (NavBarPage)GetValue(SelectedPageProperty); }
			set { SetValue(SelectedPageProperty, value); }
		}

		public object Overlay {
			get { return GetValue(OverlayProperty); }
			set { SetValue(OverlayProperty, value); }
		}

		public String StatusBarText {
			get { return (String)GetValue(StatusBarTextProperty); }
			set { SetValue(StatusBarTextProperty, value); }
		}

		/// <summary>
		/// Both values sit behind private read-only keys, so this is the only way to set them from
		/// outside, and nothing here ever resets the flag to false.
		/// </summary>
		public void AddNewVersionNotification(ICommand command) {
			SetValue(NewVersionCommandProperty, command);
			SetValue(ShowNewVersionNotificationProperty, true);
		}

		// Property registry

		public static readonly DependencyProperty MenusProperty             = DependencyProperty.Register( "Menus",             typeof(ICollection<SdMenuItem>), typeof(BrileRoAppWindow));
		public static readonly DependencyProperty PagesProperty             = DependencyProperty.Register( "Pages",             typeof(ICollection<NavBarPage>), typeof(BrileRoAppWindow));
		/// <summary>
		/// Two-way by default, so a selector bound to SelectedPage writes the user's choice back
		/// without the binding stating Mode=TwoWay.
		/// </summary>
		public static readonly DependencyProperty SelectedPageProperty      = DependencyProperty.Register( "SelectedPage",      typeof(NavBarPage),              typeof(BrileRoAppWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static readonly DependencyProperty OverlayProperty           = DependencyProperty.Register( "Overlay",           typeof(object),                  typeof(BrileRoAppWindow));
		public static readonly DependencyProperty StatusBarTextProperty     = DependencyProperty.Register( "StatusBarText",     typeof(String),                  typeof(BrileRoAppWindow));

		/// <summary>
		/// XAML can bind to and read these, but only code holding the key can set them; the default
		/// of false keeps the notice hidden until AddNewVersionNotification runs.
		/// </summary>
		private static readonly DependencyPropertyKey ShowNewVersionNotificationProperty = DependencyProperty.RegisterReadOnly("ShowNewVersionNotification", typeof(Boolean), typeof(BrileRoAppWindow), new PropertyMetadata(false) );
		private static readonly DependencyPropertyKey NewVersionCommandProperty          = DependencyProperty.RegisterReadOnly("NewVersionCommand",          typeof(ICommand), typeof(BrileRoAppWindow), new PropertyMetadata());

		// Handlers

		private void Window_Closing(object sender, CancelEventArgs e) {
			// Any FrameworkElement overlay skips the ProductBrand.RedGuide branch below, even one
			// whose DataContext is not an IOverlayViewModel.
			var overlayElem = Overlay as FrameworkElement;
			if (overlayElem != null) {
				var overlay = overlayElem.DataContext as IOverlayViewModel;
				if (overlay != null) {
					if (overlay.ConfirmExit()) {
						AppUi3.Current.CloseOverlay( overlay );
					}
					else {
						// Declining keeps both the window and the overlay open.
						e.Cancel = true;
						return;
					}
				}
			}
			else if (Alvovio.Help.UiProperties.Current.UiProductDisplayMode == Alvovio.Help.ProductBrand.RedGuide) {
				// With no subscribers the close goes ahead normally, because nothing would answer
				// the event.
				if (ApplicationShutdownRequestedEventPublisher.SubscriberCount > 0) {
					// Prevent shutdown until RedGuide lets us know it's ready
					e.Cancel = true;
					ApplicationShutdownRequestedEventPublisher.SendEvent( this );
				}
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// If the app starts up and is too tall to fit on the screen, copy the overall screen height to our overlay height.
			//   Do the same thing with the width, by copying the current screen width to our overlay width
			var winSource = PresentationSource.FromVisual(this);
			// Left, Top and ActualWidth are device-independent units; at 150% scaling an
			// 800-unit-wide window becomes 1200 pixels, the units Screen.FromRectangle expects.
			var devTopLeft = winSource.CompositionTarget.TransformToDevice.Transform(new System.Windows.Point(Left, Top));
			var devBotRight = winSource.CompositionTarget.TransformToDevice.Transform(new System.Windows.Point(Left + ActualWidth, Top + ActualHeight));
			var win = new System.Drawing.Rectangle((int)devTopLeft.X, (int)devTopLeft.Y, (int)(devBotRight.X - devTopLeft.X), (int)(devBotRight.Y - devTopLeft.Y));
			DebugLog.Current.Write(DebugLog.EntryType.Dbg, "Starting window dimensions: " + win.ToString());
			// FromRectangle picks the screen holding the largest part of the rectangle, so a
			// window spanning two monitors is fitted to the one it mostly covers.
			var scr = System.Windows.Forms.Screen.FromRectangle(win);
			if (scr != null) {
				// Using WPF's GetBounds() was throwing off the DPI scaling.  Locked on 200%.
				// Instead, let's grab information from Windows Forms.
				var source = PresentationSource.FromVisual(this);
				// The working area excludes the taskbar; converting it back with
				// TransformFromDevice puts it in the same units as Left and Top.
				var topLeft = source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(scr.WorkingArea.Left, scr.WorkingArea.Top));
				var botRight = source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(scr.WorkingArea.Right, scr.WorkingArea.Bottom));
				var scrWorkingArea = new Rect(topLeft, botRight);
				DebugLog.Current.Write(DebugLog.EntryType.Dbg, "Screen working area: " + scrWorkingArea.ToString());

				// Example: a working area 0 to 1000 wide and a 600-wide window at Left 700 gives
				// width 600, startLeft 700 and Left min(700, 400) = 400; a 1200-wide window
				// shrinks to 1000 with Left 0.
				var width = System.Math.Min(ActualWidth, scrWorkingArea.Width);
				var startLeft = System.Math.Max(Left, scrWorkingArea.Left);
				Left = System.Math.Min(startLeft, scrWorkingArea.Right - width);

				var height = System.Math.Min(ActualHeight, scrWorkingArea.Height);
				var startTop = System.Math.Max(Top, scrWorkingArea.Top);
				Top = System.Math.Min(startTop, scrWorkingArea.Bottom - height);

				// MinWidth and MinHeight are lowered first; otherwise a minimum larger than the
				// screen would override the clamped Width and Height.
				MinWidth = System.Math.Min(MinWidth, width);
				MinHeight = System.Math.Min(MinHeight, height);
				Width = width;
				Height = height;

				DebugLog.Current.Write(DebugLog.EntryType.Dbg, "Set Left to: " + Left);
				DebugLog.Current.Write(DebugLog.EntryType.Dbg, "Set Top to: " + Top);
				DebugLog.Current.Write(DebugLog.EntryType.Dbg, "Set MinWidth to: " + MinWidth);
				DebugLog.Current.Write(DebugLog.EntryType.Dbg, "Set MinHeight to: " + MinHeight);
				// Logs the computed values rather than the Width and Height properties.
				DebugLog.Current.Write(DebugLog.EntryType.Dbg, "Set Width to: " + width);
				DebugLog.Current.Write(DebugLog.EntryType.Dbg, "Set Height to: " + height);
			}
		}
	}
}
