/*
 * Common product fields shared by the reporting records: short name, status, type, version string
 * and two nullable integers, RVersion and RId.
 */
using System;
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    public interface IProductReporting
    {
        string ShortName { get; set; }
        Alvovio.Help.Database.ProductStatus Status { get; set; }
        ProductType ProdType { get; set; }
        string Version { get; set; }
        int? RVersion { get; set; }
        int? RId { get; set; }
    }
}
