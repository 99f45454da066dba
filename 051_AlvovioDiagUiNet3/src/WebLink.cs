using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Link text in a document (PsFormatter's Url spans): a click opens Url's address.
    /// </summary>
    public class WebLink : TextBlock
    {
        public Alvovio.Diag.Framework.Grid.Url Url { get; set; }

        public WebLink()
        {
            Cursor = Cursors.Hand;
            SetResourceReference(StyleProperty, "LinkStyle");
            MouseLeftButtonUp += (s, e) =>
            {
                if (Url != null && !string.IsNullOrEmpty(Url.DestUrl))
                    Process.LaunchFileOrURL(Url.DestUrl);
            };
        }
    }
}
