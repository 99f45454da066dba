using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// A click on a knowledge link (IKbClick), sent as a JSON ping: the product it concerns and the
    /// link.
    /// </summary>
    public class KbClick : IKbClick
    {
        public string ShortName { get; set; }
        public Alvovio.Diag.Database.ProductStatus Status { get; set; }
        public Alvovio.Diag.Database.ProductType ProdType { get; set; }
        public string Version { get; set; }
        public int? RVersion { get; set; }
        public int? RId { get; set; }
        public AppType AppType { get; set; }
        public KbClickType KbClickType { get; set; }
        public string Url { get; set; }
        public string Operation { get; set; }
        public string UiLanguage { get; set; }
    }
}
