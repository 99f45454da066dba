using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The choice of the support upload's addresses when the login page opens. One set is
    /// configured (the program's app.config), the same for every brand, so it is the choice.
    /// </summary>
    public class SfdcPickUrlsVM : IUrlEndpointPicker
    {
        public UrlEndpoint Pick(UrlEndpoint configured, bool isMonsoon)
        {
            return configured;
        }
    }
}
