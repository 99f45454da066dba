/*
 * Links the wizard to its WPF view. It exposes snapshots of the button and page lists for binding,
 * places the current page's control in the panel, and raises change events so the title and scroll
 * bar follow WizProd.CurrentPage. Closing is passed on to the application UI.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net3
{
    public class WizUiViewModel : UserControlViewModel <WizUi>, IWizUi
    {
        internal WizProd WizProd { get; set; }

        public ObservableCollection <Alvovio.Diag.Ui.WizButton> ButtonList { get; private set; }
        public ObservableCollection <WizPageViewModel> PageList { get; private set; }

        public string PageTitle
        {
            get
            {
                return WizProd.CurrentPage.Title;
            }
        }

        public WizPageViewModel.SdScrollBarVisibility HorizontalScrollBar
        {
            get
            {
                return WizProd.CurrentPage.HorizontalScrollBar;
            }
        }

        public WizUiViewModel ( WizProd wizProd )
        {
            this.WizProd = wizProd;
            this.Closing += WizUiViewModel_Closing;
        }

        void WizUiViewModel_Closing ( object sender, object eventArgs )
        {
            AppUi.Current.OnClosing ( sender, eventArgs );
        }

        public void Close ()
        {
        }

        /// <summary>
        /// Copies the wizard's button list into a new collection, so later changes show only after
        /// this method is called again.
        /// </summary>
        public void DisplayWizButtons ()
        {
            ButtonList = new ObservableCollection <Alvovio.Diag.Ui.WizButton> ( WizProd.WizButtonList );
            OnPropertyChanged ( "ButtonList" );
        }

        /// <summary>
        /// Same snapshot pattern as for buttons. SelectProductViewModel calls this after it adds or
        /// removes the Debug page.
        /// </summary>
        public void DisplayWizPages ()
        {
            PageList = new ObservableCollection <WizPageViewModel> ( WizProd.PageList );
            OnPropertyChanged ( "PageList" );
        }

        public void DisplayWizPage ( WizPageViewModel page )
        {
            Panel panel = ( Control as WizUi ).PagePanel;
            panel.Children.Clear ();
            // The panel holds only the control of the page passed in. The title and scroll-bar
            // events that follow read WizProd.CurrentPage, not this argument.
            panel.Children.Add ( page.Control as UIElement );
            panel.UpdateLayout ();
            OnPropertyChanged ( "PageTitle" );
            OnPropertyChanged ( "HorizontalScrollBar" );
        }
    }
}
