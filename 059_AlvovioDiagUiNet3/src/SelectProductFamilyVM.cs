using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Overlay that asks which brand's products the tool shows when more than one may be shown:
    /// the choice becomes the UI's product display mode.
    /// </summary>
    [Localize]
    public class SelectProductFamilyVM : OverlayViewModel<SelectProductFamily>
    {
        public LtString EnterpriseStr { get; set; }
        public LtString ConsumerStr { get; set; }

        public SelectProductFamilyVM()
        {
            EnterpriseStr = (LtString)"UiShowEnterpriseProducts_LT";
            ConsumerStr = (LtString)"UiShowConsumerProducts_LT";
        }

        public ICommand EnterpriseCmd { get { return new RelayCommand(o => Select(ProductBrand.Enterprise)); } }
        public ICommand ConsumerCmd { get { return new RelayCommand(o => Select(ProductBrand.Consumer)); } }

        private void Select(ProductBrand brand)
        {
            UiProperties.Current.UiProductDisplayMode = brand;
            Close(this);
        }
    }
}
