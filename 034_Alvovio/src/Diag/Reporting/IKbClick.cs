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
        Training,
        // the links of a report (UrlClick: each its own UiActivityType)
        Install = 7,
        Article = 8,
        MoreInfo = 9,
        UninstallAV = 10,
        Upgrade = 11,
        Uninstall = 12,
        DownloadTool = 13,
        // the links of the tool's own pages and menus
        Help = 14,
        DynamicHelp = 15,
        Page = 16,
        MenuClicked = 17,
        WhereItGoes = 18,
    }

    /// <summary>
    /// Product fields come from IProductReporting.
    /// </summary>
    public interface IKbClick : IProductReporting
    {
        AppType AppType { get; set; }
        KbClickType KbClickType { get; set; }
        string Url { get; set; }
        string Operation { get; set; }
        string UiLanguage { get; set; }
    }
}
