namespace Alvovio.Diag.Database
{
    /// <summary>
    /// Product type; determines icon for product type
    /// </summary>
    public enum ProductType
    {
        /// <summary>
        /// lt.productTypeAlvovio
        /// </summary>
        AlvovioProduct,
        /// <summary>
        /// lt.productTypeSysComponent
        /// </summary>
        AlvovioComponent,
        /// <summary>
        /// lt.productTypeNotAlvovio
        /// </summary>
        ThirdParty
    }
}
