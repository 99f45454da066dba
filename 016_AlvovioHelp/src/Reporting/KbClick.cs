/*
 * Concrete KB click record. It implements the IProductReporting fields itself rather than
 * inheriting ProductReporting, so changes to that base class do not reach it.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Help.Reporting
{
    public class KbClick : IKbClick
    {
        public string ShortName { get; set; }
        public Alvovio.Help.Database.ProductStatus Status { get; set; }
        public Alvovio.Help.Database.ProductType ProdType { get; set; }
        public string Version { get; set; }
        public int? RVersion { get; set; }
        public int? RId { get; set; }
        public AppType AppType { get; set; }
        /// <summary>
        /// Defaults to RptKb, value zero.
        /// </summary>
        public KbClickType KbClickType { get; set; }
        public string Url { get; set; }
        public string Operation { get; set; }
        public string UiLanguage { get; set; }
    }
}
