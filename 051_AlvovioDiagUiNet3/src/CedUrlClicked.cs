namespace Alvovio.Diag.Ui.Net3
{
    using Alvovio.Diag.Reporting;

    /// <summary>
    /// A CED link of the tool's own pages and menus clicked: Display opens it and reports the
    /// click of that kind for the product named (or the one the link's error code names).
    /// </summary>
    public class CedUrlClicked : CedUrlClick
    {
        private readonly KbClickType _KbClickType;
        private readonly string _ProductShortName;

        protected override KbClickType KbClickType { get { return _KbClickType; } }

        public CedUrlClicked(string cedUrl, KbClickType kbClickType, string productShortName = "")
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
