namespace Alvovio.Help.Database
{
    public enum ProductType
    {
        /// <summary>
        /// AlvovioProduct is zero and is the default for an unset product type.
        /// </summary>
        AlvovioProduct,
        AlvovioComponent,
        ThirdParty,
        // names callers use
        Server = AlvovioProduct,
        single = AlvovioProduct
    }
}
