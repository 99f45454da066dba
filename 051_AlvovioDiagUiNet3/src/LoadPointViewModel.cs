using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    public class LoadPointViewModel : UserControlViewModel<LoadPoint>
    {
        public bool IsLpaComplete
        {
            get;
            set;
        }

        public LoadPointViewModel()
        {
            this.Loaded += new ViewModelEventHandler(LoadPointViewModel_Loaded);
            this.Unloaded += new ViewModelEventHandler(LoadPointViewModel_Unloaded);
            var menuButton = new MenuButton<MenuButtonArgs>(this, (int)Order.LoadPointEx, AppUi.Button.LoadPointEx, "/SharedUi3;component/Images/Reports_reflective_24.png", "/SharedUi3;component/Images/Reports_reflective_24_gray.png");
            menuButton.SubCommand += SubCommand;
            
            // When 'Wellness Check / Load Point ACE' UI is clicked, decides which sub-page(Wellness Check or LPE) to show based on LPA status
            IsLpaComplete = (new Alvovio.Diag.Smr.LpaStatus().Status == LpaStatus.StatusType.Complete);            
            OnPropertyChanged("IsLpaComplete");
            ((Control as LoadPoint).SMRUiScan).Visibility = IsLpaComplete ? Visibility.Visible : Visibility.Hidden;
            ((Control as LoadPoint).LpaNoRepDb).Visibility = IsLpaComplete ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Restores the products view that Loaded hid, so the two handlers must stay paired.
        /// </summary>
        void LoadPointViewModel_Unloaded(object sender, object eventArgs)
        {
            (AppUi.Current as AppUi3).ProductsViewUi.Display();            
        }

        void LoadPointViewModel_Loaded(object sender, object eventArgs)
        {
            (AppUi.Current as AppUi3).ProductsViewUi.Hide();
        }

        private void SubCommand(object sender, MenuButtonArgs e)        
        {            
            ((Control as LoadPoint).SMRUiScan).Visibility = Visibility.Visible;
            ((Control as LoadPoint).LpaNoRepDb).Visibility = Visibility.Hidden;
            // Set IsLpaComplete as true when the ScanAllProducts button of wellness check page is clicked 
            // For the LPE Scan start and LPE result paging are spatially set as true, can't be set based on LpaStatus or a scan
            IsLpaComplete = true;
            OnPropertyChanged("IsLpaComplete");
        }
    }
}
