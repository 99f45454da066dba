namespace Alvovio.Diag.Products.SEE
{
    using Framework;
    using Help;
    using Tables;

    /// <summary>The help links of the endpoint encryption family, written whether a product is installed or not.</summary>
    internal static class Resources
    {
        internal static void Add(Db db)
        {
            new BrileRoLink(BrileRoLink.Key.InstallGuide, "EndpointEncryption_LT", "SEE.0", (int)ProductBrand.Alvovio).Write(db);
            new BrileRoLink(BrileRoLink.Key.Manuals, "EndpointEncryption_LT", "SEE.0", (int)ProductBrand.Alvovio).Write(db);
            new BrileRoLink(BrileRoLink.Key.Tshoot, "EndpointEncryption_LT", "SEE.0", (int)ProductBrand.Alvovio).Write(db);
        }
    }
}
