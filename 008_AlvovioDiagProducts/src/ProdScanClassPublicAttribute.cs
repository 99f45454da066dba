using System;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Marks a report class of this product as public to the product scans.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProdScanClassPublicAttribute : Attribute
    {
    }
}
