/*
 * Extends IMultiOsProductWrite with Detect, UI menu and init hooks, an Oracle data check and an OS
 * presence flag.
 */
namespace Alvovio.Diag.Products
{
    using Alvovio.Diag;

    internal interface IEnforceProduct : IMultiOsProductWrite
    {
        void EnableUiMenus();
        Alvovio.Diag.Database.ProductStatus Detect(string versionFile, string mapDirName);
        void OnInitUiExtForNet2();
        bool IsOracleDataSaved();

        bool IsEnforceDbPresentFromOs { get; }
    }
}
