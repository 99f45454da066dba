using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Reporting
{
    public enum KbClickType
    {
        RptKb,
        Video,          
        Resource,        
        TranslateCloud,
        Licensing,
        Sfdc,
        Training
    }

    public interface IKbClick : IProductReporting
    {
        AppType AppType { get; set; }
        KbClickType KbClickType { get; set; }
        string Url { get; set; }
        string Operation { get; set; }
        string UiLanguage { get; set; }
    }
}
