/*
 * Extends the product record with the app type, KbClickType, UI language, URL and operation of one
 * click.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Help.Reporting
{
    public interface IKbClick : IProductReporting
    {
        AppType AppType { get; set; }
        KbClickType KbClickType { get; set; }
        string UiLanguage { get; set; }
        string Url { get; set; }
        string Operation { get; set; }
    }
}
