/*
 * Navigation bar control that keeps one selected page within a bound page collection. Assigning
 * Pages unhooks the old collection and hooks the new one. The selection goes to the first page
 * already flagged IsSelected, or else to the first non-null page, and pages added later are
 * watched while nothing is selected. SelectedPage binds two-way, and its callback moves the
 * IsSelected flag from the old page to the new one. SelectPageCmd asks the application before
 * navigating and opens overlay pages instead of selecting them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class NavBar : UserControl
    {
        /// <summary>
        /// The change callback is what wires collection-change events, so assigning a new
        /// collection also resets the selection.
        /// </summary>
        public static readonly DependencyProperty PagesProperty =
                DependencyProperty.Register(
                        "Pages",
                        typeof(ICollection<NavBarPage>),
                        typeof(NavBar),
                        new PropertyMetadata(
                                PagesChanged));

        public ICollection<NavBarPage> Pages
        {
            get { return (ICollection<NavBarPage>)GetValue(PagesProperty); }
            set { SetValue(PagesProperty, value); }
        }

        private static void PagesChanged(
                DependencyObject d,
                DependencyPropertyChangedEventArgs e)
        {
            var navBar = d as NavBar;
            var oldCollection = e.OldValue as ICollection<NavBarPage>;
            var newCollection = e.NewValue as ICollection<NavBarPage>;

            // Unhooking first stops the replaced collection's events from changing the selection.
            // Both helpers ignore a null collection.
            navBar.UnhookCollection(oldCollection);
            navBar.HookCollection(newCollection);
        }


        /// <summary>
        /// Two-way by default, so a bound view model learns of selections made through the command.
        /// </summary>
        public static readonly DependencyProperty SelectedPageProperty =
                DependencyProperty.Register(
                        "SelectedPage", 
                        typeof(NavBarPage), 
                        typeof(NavBar),
                        new FrameworkPropertyMetadata(
                                null,
                                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                SelectedPageChanged));

        public NavBarPage SelectedPage
        {
            get { return (NavBarPage)GetValue(SelectedPageProperty); }
            set { SetValue(SelectedPageProperty, value); }
        }

        private static void SelectedPageChanged(
                DependencyObject d,
                DependencyPropertyChangedEventArgs e)
        {
            var oldPage = e.OldValue as NavBarPage;
            var newPage = e.NewValue as NavBarPage;

            // Both checks are needed: the old value is null on the first selection, and the new
            // value is null when the selection is cleared.
            if (oldPage != null)
            {
                oldPage.IsSelected = false;
            }
            if (newPage != null)
            {
                newPage.IsSelected = true;
            }
        }



        public ICommand SelectPageCmd
        {
            get
            {
                // A new RelayCommand is built on each get; its parameter is the page clicked.
                return new RelayCommand(o =>
                {
                    var page = o as NavBarPage;
                    if (page != null)
                    {
                        // Ask the application if it okay to move to selected screen.
                        if (AppUi3.Current != null && !AppUi3.Current.OkayToNavigate(page.Name))
                        {
                            return;  // Application said no. Get out, and stay on current page.
                        }
                        // An overlay page (Save) opens its overlay over the page shown.
                        if (page is NavBarOverlayPage)
                        {
                            ((NavBarOverlayPage)page).DisplayOverlay();
                            return;
                        }
                    }
                    // A null or non-page parameter skips the checks above and clears the
                    // selection.
                    SelectedPage = page;
                });
            }
        }

        /// <summary>
        /// Plain value with no change callback; it defaults to false.
        /// </summary>
        public static readonly DependencyProperty ShowNewVersionNotificationProperty =
                DependencyProperty.Register(
                        "ShowNewVersionNotification",
                        typeof(bool),
                        typeof(NavBar),
                        new PropertyMetadata(false));

        public bool ShowNewVersionNotification
        {
            get { return (bool)GetValue(ShowNewVersionNotificationProperty); }
            set { SetValue(ShowNewVersionNotificationProperty, value); }
        }

        public static readonly DependencyProperty NewVersionCommandProperty =
                DependencyProperty.Register(
                        "NewVersionCommand",
                        typeof(ICommand),
                        typeof(NavBar));
        public ICommand NewVersionCommand
        {
            get { return (ICommand)GetValue(NewVersionCommandProperty); }
            set { SetValue(NewVersionCommandProperty, value); }
        }

        public NavBar()
        {
            InitializeComponent();
        }

        private void HookCollection(ICollection<NavBarPage> collection)
        {
            if (collection == null)
            {
                return;
            }

            // First pass remembers the first non-null page, but the first page already marked
            // IsSelected wins. For pages A, B (selected), C the result is B; with none selected it
            // is A.
            NavBarPage firstSelectedpage = null;
            foreach (var page in collection)
            {
                if (page == null)
                {
                    continue;
                }
                if (firstSelectedpage == null)
                {
                    firstSelectedpage = page;
                }
                if (page.IsSelected)
                {
                    firstSelectedpage = page;
                    break;
                }
            }

            // Second pass clears the flag on every other page. If two pages were marked selected
            // beforehand, only the first of them stays selected.
            foreach (var page in collection)
            {
                if (page == null)
                {
                    continue;
                }
                page.IsSelected = (page == firstSelectedpage);
            }

            // Setting this fires SelectedPageChanged, which sets the flag again on the same page.
            // An empty or all-null collection sets null.
            SelectedPage = firstSelectedpage;

            var notify = collection as INotifyCollectionChanged;
            if (notify != null)
            {
                // Only collections that raise change notifications are followed; a plain list is
                // read once.
                notify.CollectionChanged += CollectionChanged;
            }
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The selected page may need to change
            if (SelectedPage == null && e.NewItems != null)
            {
                // Only fills an empty selection, taking the first added page. Removals and later
                // additions never move an existing selection.
                foreach (var o in e.NewItems)
                {
                    var page = o as NavBarPage;
                    if (page != null)
                    {
                        SelectedPage = page;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Has to mirror HookCollection's subscription, or a replaced collection would keep driving
        /// this control.
        /// </summary>
        private void UnhookCollection(ICollection<NavBarPage> collection)
        {
            var notify = collection as INotifyCollectionChanged;
            if (notify != null)
            {
                notify.CollectionChanged -= CollectionChanged;
            }
        }
    }
}
