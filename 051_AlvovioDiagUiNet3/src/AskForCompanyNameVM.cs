using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Shows the stored company name (CompanyNameUI.ReadCompanyName); OK stores the edited name
    /// and closes with true, Cancel closes with false and stores nothing.
    /// </summary>
    [Localize]
    public class AskForCompanyNameVM : WindowViewModel<AskForCompanyName>
    {
        public AskForCompanyNameVM()
        {
            TitleStr = "CompanyName_LT";
            OkStr = "Ok_LT";
            CancelStr = "Cancel_LT";
            CompanyName = CompanyNameUI.ReadCompanyName();
            OkCmd = new RelayCommand(_ =>
            {
                CompanyNameUI.WriteCompanyName(CompanyName);
                View.DialogResult = true;
            });
            UpdateIsoText();
        }

        private string _CompanyName;
        public string CompanyName
        {
            get { return _CompanyName; }
            set { _CompanyName = value; OnPropertyChanged("CompanyName"); }
        }

        [Localize]
        public LtString TitleStr { get; private set; }
        [Localize]
        public LtString OkStr { get; private set; }
        [Localize]
        public LtString CancelStr { get; private set; }

        public ICommand OkCmd { get; private set; }
    }
}
