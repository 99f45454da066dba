/*
 * Base for clicks that open a URL and report the click. Display opens Url and then calls the
 * subclass's SendUiAction, which can use ConvertKbClickType to turn the subclass's KbClickType
 * into a telemetry activity. When telemetry pings have failed and the proxy does not require
 * authentication, the user is first asked whether to continue, copy the URL or cancel.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Reporting;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public abstract class UrlClick
    {
        #region Properties
        public const string BrileRo = "brilero";
        protected const string UnknownStr = "UnknownStr";
        protected abstract KbClickType KbClickType { get; }
        protected string Url { get; set; }
        #endregion Properties

        #region Constructors
        protected UrlClick(string url)
        {
            Url = url;
        }
        #endregion Constructors

        #region Private Methods
        protected abstract void SendUiAction();

        /// <summary>
        /// Maps seven click types one to one; any other value throws, and when the call comes from
        /// Display that exception is swallowed.
        /// </summary>
        protected UiActivityType ConvertKbClickType()
        {
            switch (KbClickType)
            {
                case KbClickType.Install:
                    return UiActivityType.ClickInstall;
                case KbClickType.Article:
                    return UiActivityType.ClickArticle;
                case KbClickType.MoreInfo:
                    return UiActivityType.ClickMoreInfo;
                case KbClickType.UninstallAV:
                    return UiActivityType.ClickUninstallAV;
                case KbClickType.Upgrade:
                    return UiActivityType.ClickUpgrade;
                case KbClickType.Uninstall:
                    return UiActivityType.ClickUninstall;
                case KbClickType.DownloadTool:
                    return UiActivityType.ClickDownloadTool;
                default:
                    throw new System.Exception("Unknown KbClickType: " + KbClickType);
            }
        }
        #endregion Private Methods

        #region Public methods
        public void Display()
        {
            try
            {
                // The key of the chosen button is compared with the keys passed in. Cancel or a
                // null response does nothing, and only ContinuetoWebsite opens the URL and sends
                // the ping.
                if (EnttTelemetry.HasFailedPings && !EnttTelemetry.ProxyRequiresAuthentication)
                {
                    var message = LtString.Format("CheckInternetConnection_LT", Url);
                    var response = LtMessageBox.Show(message, UiNames.ThisApp, new[]
                        {"CopyURL_LT", "ContinuetoWebsite_LT", "Cancel_LT"});
                    if (response != null)
                    {
                        if (response.Equals("ContinuetoWebsite_LT"))
                        {
                            Process.LaunchFileOrURL(Url);
                            SendUiAction();
                        }
                        else if (response.Equals("CopyURL_LT"))
                        {
                            SdClipboard.SetData(System.Windows.DataFormats.UnicodeText, Url);
                        }
                    }
                }
                else
                {
                    // The URL is launched before the ping, so an exception while building or
                    // sending the ping cannot stop the page from opening; the empty catch discards
                    // it.
                    Process.LaunchFileOrURL(Url);
                    SendUiAction();
                }
            }
            catch (System.Exception)
            {
            }
        }
        #endregion Public methods
    }
}
