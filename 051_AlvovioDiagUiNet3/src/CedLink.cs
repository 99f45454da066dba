namespace Alvovio.Diag.Ui.Net3
{
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Reporting;

    /// <summary>
    /// A CED link named by its kbclick key (e.g. "brilero.producttraining"): Click opens it and
    /// reports the click of that kind (CedUrlClicked).
    /// </summary>
    public class CedLink
    {
        public string KbClick { get; set; }
        public KbClickType Type { get; set; }

        public void Click()
        {
            new CedUrlClicked(CED.UrlForCed("kbclick", KbClick), Type).Display();
        }
    }
}
