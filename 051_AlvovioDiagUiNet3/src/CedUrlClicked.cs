using Alvovio.Diag.Reporting;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>A CED link clicked: opens it and reports the click for the product named.</summary>
    public class CedUrlClicked : CedUrlClick
    {
        private readonly KbClickType _KbClickType;
        private readonly string _ProductShortName;

        protected override KbClickType KbClickType { get { return _KbClickType; } }

        public CedUrlClicked(string cedUrl, KbClickType kbClickType, string productShortName)
            : base(cedUrl)
        {
            _KbClickType = kbClickType;
            _ProductShortName = productShortName;
        }

        protected override void SendUiAction()
        {
            CedUrl(_ProductShortName);
        }
    }
}
