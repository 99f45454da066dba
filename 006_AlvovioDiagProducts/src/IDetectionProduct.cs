/*
 * Adds a Detect call returning a ProductStatus to IMultiOsProductWrite.
 */
namespace Alvovio.Diag.Products
{
    using Alvovio.Diag;

    internal interface IDetectionProduct : IMultiOsProductWrite
    {
        Alvovio.Diag.Database.ProductStatus Detect(string versionFile, string mapDirName);
    }
}
