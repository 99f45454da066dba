using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The WPF diagnostic UI: holds the main window's menus, navigation pages and overlays. The
    /// application derives from it and sets Current.
    /// </summary>
    public abstract class AppUi3 : AppUi
    {
        public static new AppUi3 Current
        {
            get { return AppUi.Current as AppUi3; }
            set { AppUi.Current = value; }
        }

        private readonly ObservableCollection<SdMenuItem> _Menus = new ObservableCollection<SdMenuItem>();
        private readonly ObservableCollection<NavBarPage> _Pages = new ObservableCollection<NavBarPage>();

        /// <summary>
        /// Overlays waiting to be shown; the first one is the one on screen.
        /// </summary>
        private readonly List<IOverlayViewModel> _Overlays = new List<IOverlayViewModel>();

        private BrileRoAppWindow _Window;
        private OpenReportFileStatus _OpenReportFileStatus;

        public ObservableCollection<SdMenuItem> Menus { get { return _Menus; } }

        /// <summary>
        /// Pages in the order the navigation bar shows them.
        /// </summary>
        public ObservableCollection<NavBarPage> Pages { get { return _Pages; } }

        /// <summary>
        /// Makes the Word document of a proactive service; null when no builder is available.
        /// </summary>
        public IPsWordDoc PsWordDoc { get; set; }

        public bool SuppressWasHelpfulDlg { get; set; }

        /// <summary>Whether the main window shows its status bar; shown unless set.</summary>
        public System.Windows.Visibility StatusBarVisibility { get; set; }

        /// <summary>
        /// The menu bar's buttons; set by the MenuButtons control when it is made.
        /// </summary>
        public MenuButtonsViewModel MenuButtons { get; set; }

        /// <summary>
        /// The view model of the window that shows the selected menu button's page.
        /// </summary>
        public ViewModel BrileRoViewModel { get; set; }

        /// <summary>
        /// The view model of the window menu (WindowMenuViewModel sets itself here).
        /// </summary>
        public ViewModel MenuApp { get; set; }

        /// <summary>
        /// The product selection beside the reports (the Products view sets it when made).
        /// </summary>
        public ProductsViewModel ProductsViewUi { get; set; }

        public event EventHandler OpenReportFileStatusChanged;

        public OpenReportFileStatus OpenReportFileStatus
        {
            get { return _OpenReportFileStatus; }
            set
            {
                _OpenReportFileStatus = value;
                if (OpenReportFileStatusChanged != null) OpenReportFileStatusChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Binds the main window to the menus, pages and overlay held here; the status bar shows the tool and its version.
        /// </summary>
        public void SetBindings(BrileRoAppWindow window)
        {
            _Window = window;
            _Window.Menus = _Menus;
            _Window.Pages = _Pages;
            _Window.StatusBarText = App.Current.TitleWithMajorVersion;
            ShowOverlay();
        }

        /// <summary>
        /// Adds a page to the navigation bar; a page with the same name is replaced in its place.
        /// </summary>
        public void AddPage(NavBarPage page)
        {
            for (int i = 0; i < _Pages.Count; i++)
            {
                if (_Pages[i].Name == page.Name)
                {
                    _Pages[i] = page;
                    return;
                }
            }
            _Pages.Add(page);
        }

        public void NavigateFirst()
        {
            if (_Pages.Count > 0 && _Window != null)
            {
                _Window.SelectedPage = _Pages[0];
            }
        }

        /// <summary>
        /// Selects the page of that name (an overlay page opens its overlay); false when there is none.
        /// </summary>
        public override bool Navigate(string pageName)
        {
            foreach (var page in _Pages)
            {
                if (page.Name == pageName)
                {
                    if (page is NavBarOverlayPage) ((NavBarOverlayPage)page).DisplayOverlay();
                    else if (_Window != null) _Window.SelectedPage = page;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Selects the page of that name and hands it the sub command, when one is given; an
        /// overlay page opens its overlay for the sub command instead.
        /// </summary>
        public override bool Navigate(string pageName, string subCommand)
        {
            foreach (var page in _Pages)
            {
                if (page.Name == pageName && page is NavBarOverlayPage && subCommand != null)
                {
                    page.ExecuteSubcommand(subCommand);
                    return true;
                }
            }
            if (!Navigate(pageName)) return false;
            if (subCommand != null)
            {
                _Window.SelectedPage.ExecuteSubcommand(subCommand);
            }
            return true;
        }

        /// <summary>
        /// The navigation bar may move to another page only while no overlay covers the window.
        /// </summary>
        public bool OkayToNavigate(string pageName)
        {
            return _Overlays.Count == 0;
        }

        /// <summary>
        /// Shows the overlay over the window. With queue set it waits behind the overlays already
        /// queued; otherwise it is shown at once and the one on screen waits behind it.
        /// </summary>
        public void QueueOverlay(IOverlayViewModel overlay, bool queue = true)
        {
            var vm = overlay as ViewModel;
            if (vm != null) vm.Closed += OverlayClosed;
            if (queue)
                _Overlays.Add(overlay);
            else
                _Overlays.Insert(0, overlay);
            ShowOverlay();
        }

        /// <summary>
        /// Takes the overlay off the window (or out of the queue) and shows the next one.
        /// </summary>
        public void CloseOverlay(IOverlayViewModel overlay)
        {
            var vm = overlay as ViewModel;
            if (vm != null) vm.Closed -= OverlayClosed;
            _Overlays.Remove(overlay);
            ShowOverlay();
        }

        private void OverlayClosed(object sender, object eventArgs)
        {
            CloseOverlay(sender as IOverlayViewModel);
        }

        private void ShowOverlay()
        {
            if (_Window != null)
            {
                _Window.Overlay = _Overlays.Count > 0 ? _Overlays[0].Control : null;
            }
        }

        /// <summary>
        /// The product's name as the open report saved it; the short name when the report does
        /// not hold it.
        /// </summary>
        public static string GetSavedProductDisplayName(string shortName)
        {
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    return SdProd.GetName(db, shortName) ?? shortName;
                }
            }
            catch
            {
                return shortName;
            }
        }

        public override void Shutdown()
        {
            ShutdownApplication();
        }

        protected abstract void ShutdownApplication();

        /// <summary>
        /// True when this machine's DNS domain is the maker's (alvovio.com or a domain under it).
        /// </summary>
        public bool IsOnAlvovioNetwork()
        {
            string domain = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName ?? string.Empty;
            return domain.Equals("alvovio.com", StringComparison.OrdinalIgnoreCase)
                || domain.EndsWith(".alvovio.com", StringComparison.OrdinalIgnoreCase);
        }
    }
}
