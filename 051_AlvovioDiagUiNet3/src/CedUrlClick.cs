/*
 * Turns a clicked help URL into a KbClick report. CedUrl parses the URL's query string through
 * KbClickPing, picks a product short name (the one given, or the text before the first dot of the
 * URL's error value), looks that product up with FindProduct, asks KbClickPing for a knowledge
 * URL, and passes all of it to SendKbClickPing. SendKbClickPing fills a KbClick and sends it as a
 * JSON ping. KbClickPing sorts the query parts into seven reserved values and a list of all other
 * parameters.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Collections.Generic;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Reporting;
    using Alvovio.Help;

    /// <summary>
    /// Base class for all Ced UrlClick classes.
    /// </summary>
    public abstract class CedUrlClick : UrlClick
    {
        protected CedUrlClick(string url)
            : base(url)
        {
        }

        /// <summary>
        /// Example: with an empty productShortName and error=Prod.Op in the URL, the name is
        /// "Prod". ParseProduct runs again on the chosen name, so a given "Prod.X" is also cut to
        /// "Prod".
        /// </summary>
        protected void CedUrl(string productShortName)
        {
            KbClickPing dataProvider = new KbClickPing(Url);
            string product = string.IsNullOrEmpty(productShortName) ? ParseProduct(dataProvider.Error) : productShortName;
            // The reported Url is the one GetKnowledgeUrl returns, not the clicked URL.
            SendKbClickPing(FindProduct(ParseProduct(product)), dataProvider.GetKnowledgeUrl(), GetOperation(dataProvider.Error));
        }

        /// <summary>
        /// The product of this session with that short name, or null when the session has none.
        /// </summary>
        protected IProductReporting FindProduct(string shortName)
        {
            // Any failure while opening the database or looking up the row yields null, as does a
            // missing row. The click is then reported under UnknownStr.
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    var sdProd = Alvovio.Diag.Tables.SdProd.Lookup(db, shortName);
                    return sdProd == null ? null : new Product(sdProd);
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reports the click (KbClick) with the product's fields, or the short name alone when the
        /// product is unknown.
        /// </summary>
        protected void SendKbClickPing(IProductReporting product, string url, string operation)
        {
            // ShortName starts as UnknownStr, so a report is still sent when product is null, with
            // the other product fields left unset.
            var click = new KbClick
            {
                AppType = AppType.BrileRo,
                KbClickType = KbClickType,
                Url = url,
                Operation = operation,
                UiLanguage = UiProperties.Current.Iso,
                ShortName = UnknownStr
            };
            if (product != null)
            {
                click.ShortName = product.ShortName;
                click.Status = product.Status;
                click.ProdType = product.ProdType;
                click.Version = product.Version;
                click.RVersion = product.RVersion;
                click.RId = product.RId;
            }
            new Alvovio.Help.Pings.JsonPing<KbClick>(click).Send();
        }

        /// <summary>
        /// Returns the text before the first dot: "Prod.Op" and "Prod" both give "Prod". ".Op" or
        /// an empty string give UnknownStr because the first piece is empty.
        /// </summary>
        private string ParseProduct(string report)
        {
            if (report.Equals(UnknownStr))
            {
                return UnknownStr;
            }

            string[] errorSplit = report.Split('.');
            return errorSplit[0].Length != 0 ? errorSplit[0] : UnknownStr;
        }

        private string GetOperation(string error)
        {
            string operation;
            SdString.BisectAt(error, '.', out operation);
            return operation;
        }

        /// <summary>
        /// Packages up the data for KbClickPing
        /// </summary>
        protected class KbClickPing : IPing
        {
            #region Member Variables

            private string[] _UrlSplit;
            private List<string> _NotExtended;

            #endregion Member Variables

            #region Public Properties

            public string Language { get; private set; }

            public string MachineId { get; private set; }

            public string SessionId { get; private set; }

            public string Version { get; private set; }

            public string Product { get; private set; }

            public string Error { get; set; }

            public string Module { get; set; }
            public List<Parameter> ParameterList { get; set; }
            public bool ReplaceFirstOccurrence { get; set; }

            #endregion Public Properties

            #region Constructor
            public KbClickPing(string cedUrl)
            {
                // These are the reserved names. The constructor reads them by index, so their
                // order must match the assignments below, and SetExtendedParameters skips them.
                _NotExtended = new List<string>
                {
                    "language",
                    "machineid",
                    "build",
                    "version",
                    "product",
                    "error",
                    "module"
                };

                _UrlSplit = SplitUrl(cedUrl);
                Language = GetParameterValue(_NotExtended[0]);
                MachineId = GetParameterValue(_NotExtended[1]);
                // The "build" parameter is stored as SessionId.
                SessionId = GetParameterValue(_NotExtended[2]);
                Version = GetParameterValue(_NotExtended[3]);
                Product = GetParameterValue(_NotExtended[4]);
                Error = GetParameterValue(_NotExtended[5]);
                Module = GetParameterValue(_NotExtended[6]);
                ReplaceFirstOccurrence = false;
                // ParameterList must exist before SetExtendedParameters adds to it.
                ParameterList = new List<Parameter>();
                SetExtendedParameters();
            }

            #endregion Constructor

            #region Public Methods
            /// <summary>
            /// Ping.Create is handed this object with its parsed values. The returned URL is
            /// whatever getKnowledgeURL writes to its out parameter.
            /// </summary>
            public string GetKnowledgeUrl()
            {
                EnttTelemetry ping = Ping.Create(this);

                string knowledgeUrl;
                ping.getKnowledgeURL(out knowledgeUrl, false, 10000);
                return knowledgeUrl;
            }

            /// <summary>
            /// Splits everything after the first '?' on '&amp;'. With no '?', IndexOf gives -1 and
            /// the whole string is split. Example: "page?language=en&amp;error=Prod.Op" gives
            /// ["language=en", "error=Prod.Op"]. Nothing is URL-decoded.
            /// </summary>
            public static string[] SplitUrl(string url)
            {
                var paramSplit = url.IndexOf("?");
                var urlwithParams = url.Substring(paramSplit + 1);
                return urlwithParams.Split('&');
            }
            #endregion

            #region Private Methods
            /// <summary>
            /// Returns the value of the first piece starting with name=, or an empty string if none
            /// does. The split uses the whole "name=" text, so a piece where it recurs gives more
            /// than two parts and the search moves on. Matching is case-sensitive.
            /// </summary>
            private string GetParameterValue(string name)
            {
                string nameEqual = name + "=";
                foreach (var urlComponent in _UrlSplit)
                {
                    if (urlComponent.StartsWith(nameEqual))
                    {
                        var urlcompSplit = urlComponent.Split(new string[] { nameEqual }, System.StringSplitOptions.None);
                        if (urlcompSplit.Length == 2)
                        {
                            return urlcompSplit[1];
                        }
                    }
                }
                return string.Empty;
            }

            /// <summary>
            /// Each piece with '=' and a non-reserved name becomes a Parameter, split at the first
            /// '='. For example, "x=a=b" gives name "x" and value "a=b". Pieces without '=' are
            /// dropped, and repeated names are each added.
            /// </summary>
            private void SetExtendedParameters()
            {
                foreach (var urlComponent in _UrlSplit)
                {
                    var equalsIndex = urlComponent.IndexOf("=");
                    if (equalsIndex != -1)
                    {
                        var param = urlComponent.Substring(0, equalsIndex);
                        if (!_NotExtended.Contains(param))
                        {
                            ParameterList.Add(new Parameter(urlComponent.Substring(0, equalsIndex), urlComponent.Substring(equalsIndex + 1)));
                        }
                    }
                }
            }
            #endregion

        }
    }
}
