/*
 * Records a proactive-services click as a telemetry action. UrlClick.Display calls SendUiAction
 * after opening the URL; this override reads the version and session values from the URL's query
 * through KbClickPing and sends one UiActionProducts2 for a single product.
 */
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Ui.Net3
{
    public class ProactiveServicesClicked : UrlClick
    {
        #region Properties
        private readonly KbClickType _KbClickType;
        private readonly string _ShortName;
        private readonly CategoryType _CategoryType;
        private readonly string _Data;
        private readonly string _Data2;
        protected override KbClickType KbClickType { get { return _KbClickType; } }
        #endregion Properties

        #region Constructors
        public ProactiveServicesClicked(string cedUrl, KbClickType kbClickType, string shortName, string data, string data2) : base(cedUrl)
        {
            _KbClickType = kbClickType;
            _ShortName = shortName;
            _Data = data;
            _Data2 = data2;
            // The category is fixed; only the click type, the product short name and the two data
            // strings vary per instance.
            _CategoryType = CategoryType.ProactiveServices;
        }
        #endregion Constructors

        #region Public Methods
        protected override void SendUiAction()
        {
            // Version comes from the URL's version parameter and SessionId from its build
            // parameter. ConvertKbClickType throws for click types outside its seven mapped
            // values; Display swallows that exception, so no ping is sent.
            var kbClickPing = new KbClickPing(Url);
            var uia = new UiActionProducts2
                {
                    Mode = UiModeType.Advanced,
                    Activity = ConvertKbClickType(),
                    Category = _CategoryType,
                    Data = _Data,
                    Data2 = _Data2,
                    DataVersion = kbClickPing.Version,
                    Products = new System.Collections.Generic.List<ProductShortName>
                        {
                            new ProductShortName
                                {ShortName = _ShortName, SessionId = kbClickPing.SessionId}
                        }
                };

            new JsonPing<UiActionProducts2>(uia).Send();
        }
        #endregion Public Methods
    }
}
