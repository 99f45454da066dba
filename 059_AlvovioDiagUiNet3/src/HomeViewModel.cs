/*
 * Builds the home page's two widget columns and its menu button, and grows the main window when a
 * widget gets taller. The base class raises Created and Loaded; the handlers wired in the
 * constructor fill the columns on Created and show the menu button's product list on Loaded. When
 * the quick-scan widget reports a height change, ExpandWindowIfNeeded compares the home view's
 * content grid with its scroller and makes the window taller, limited to the screen's working
 * area.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Drawing;
using Alvovio.Diag.Framework;
using UserControl = System.Windows.Controls.UserControl;
using Application = System.Windows.Application;

namespace Alvovio.Diag.Ui.Net3
{
	public class HomeViewModel : UserControlViewModel<Home>
	{
		/// <summary>
		/// Home-mode menu button; it gets the application's product list on Created and is asked to
		/// show it on Loaded.
		/// </summary>
		private MenuButton _MenuButton;

		public ObservableCollection<UserControl> WidgetCol0List { get; set; }
		public ObservableCollection<UserControl> WidgetCol1List { get; set; }

		public HomeViewModel()
		{
			Created += new ViewModelEventHandler(HomeViewModel_Created);
			Loaded += new ViewModelEventHandler(HomeViewModel_Loaded);
			_MenuButton = new MenuButton(this, 0, AppUi.Button.MenuHome, "/CalsaNo;component/Images/Home_reflective_24.png", "/CalsaNo;component/Images/Home_reflective_24_gray.png");
			_MenuButton.Mode = FilterProductEventArgs.ModeType.Home;
		}

		private void HomeViewModel_Created(object sender, object eventArgs)
		{
			// Column 0 holds only the quick-scan widget, the one widget whose height changes are
			// watched.
			WidgetCol0List = new ObservableCollection<UserControl>();
			var quickScan = new WidgetQuickScan();
			quickScan.WidgetHeightChanged += new EventHandler(OnWidgetHeightChanged);
			WidgetCol0List.Add(quickScan);
			OnPropertyChanged("WidgetCol0List");

			WidgetCol1List = new ObservableCollection<UserControl>();
			WidgetCol1List.Add(new WidgetBrileRo());
			WidgetCol1List.Add(new WidgetHealth());
			OnPropertyChanged("WidgetCol1List");
			_MenuButton.ProductList = AppUi.AppUi.Current.ProductList;
		}

		private void OnWidgetHeightChanged(object sender, EventArgs e)
		{
			ExpandWindowIfNeeded();
		}

		private void HomeViewModel_Loaded(object sender, object eventArgs)
		{
			_MenuButton.DisplayProductList();
		}

		private Screen GetScreenForWindow(Window window, out System.Drawing.Rectangle rect)
		{
			// Rounds the window's WPF position and size to whole numbers so Screen.FromRectangle
			// can find the screen the window is mostly on, falling back to the primary screen.
			rect = new Rectangle(Convert.ToInt32(window.Left), Convert.ToInt32(window.Top), Convert.ToInt32(window.ActualWidth), Convert.ToInt32(window.ActualHeight));
			try
			{
				return Screen.FromRectangle(rect) ?? Screen.PrimaryScreen;
			}
			catch
			{
				// A null result here makes the caller's WorkingArea access throw, and that call's
				// catch-all then leaves the window as it is.
				return null;
			}
		}

		public void ExpandWindowIfNeeded()
		{
			try
			{
				var mainWindow = Application.Current.MainWindow as MainWindow;
				var home = Control as Home;

				// Acts only on a normal, non-maximized window whose content is more than one unit
				// taller than the visible scroller area.
				if(mainWindow != null && mainWindow.WindowState == WindowState.Normal && home.ContentGrid.ActualHeight > home.Scroller.ActualHeight + 1)
				{
					// Example: content 700 and scroller 600 give a delta of 101, so an 800-high
					// window asks for 901, capped at the working area's height.
					double heightDelta = home.ContentGrid.ActualHeight - home.Scroller.ActualHeight + 1;
					System.Drawing.Rectangle thisRect;
					var screen = GetScreenForWindow(mainWindow, out thisRect);

					var workArea = screen.WorkingArea;
					double screenHeight = workArea.Height;

					double top = mainWindow.Top;
					double height = Math.Min(mainWindow.ActualHeight + heightDelta, screenHeight);
					if(height > mainWindow.ActualHeight)
					{
						// Moves the window up so its bottom stays inside the working area, for
						// example top 300 with height 901 against a bottom of 1040 becomes top
						// 139.
						if(top + height > screen.WorkingArea.Bottom)
						{
							top = screen.WorkingArea.Bottom - height;
						}
						mainWindow.Top = top;
						mainWindow.Height = height;
					}
				}
			}
			catch
			{}
		}
	}
}
