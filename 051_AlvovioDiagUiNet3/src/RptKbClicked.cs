using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A report's knowledge link clicked: opens its address and reports the click, through the CED
    /// link's own fields when it is one, else for the report's product.
    /// </summary>
    public class RptKbClicked : CedUrlClick
    {
        private readonly RptKb _Kb;

        protected override KbClickType KbClickType { get { return KbClickType.RptKb; } }

        public RptKbClicked(RptKb kb)
            : base(kb.DestUrl)
        {
            _Kb = kb;
        }

        protected override void SendUiAction()
        {
            if (_Kb.IsCedUrl)
                CedUrl(_Kb.ProductShortName);
            else
                SendKbClickPing(FindProduct(_Kb.ProductShortName), Url, null);
        }
    }
}
