/*
 * Hosts the upload window: the constructor makes an SfdcUploadVM the DataContext, and Mode
 * forwards to its Mode.
 */
namespace Alvovio.Diag.Ui.Net3
{
    public partial class SfdcUpload
    {
        SfdcUploadVM ViewModel;

        public SfdcUpload()
        {
            InitializeComponent();
            DataContext = ViewModel = new SfdcUploadVM(this);
        }

        public SfdcUploadVM.UiType Mode
        {
            get { return ViewModel.Mode; }
            set { ViewModel.Mode = value; }
        }
    }
}
