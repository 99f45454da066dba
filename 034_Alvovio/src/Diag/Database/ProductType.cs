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
        ThirdParty,
        // names callers use
        Enterprise = AlvovioProduct,
        /// <summary>
        /// Each alias shares its target's number (AlvovioProduct 0, AlvovioComponent 1, ThirdParty
        /// 2), so stored values cannot tell the names apart.
        /// </summary>
        Consumer = AlvovioProduct,
        Server = AlvovioProduct,
        Application = AlvovioProduct,
        Product = AlvovioProduct,
        Solution = AlvovioProduct,
        ENDPOINT = AlvovioProduct,
        Gui = AlvovioProduct,
        ThreatProtect = AlvovioProduct,
        BackupExec = AlvovioProduct,
        NonRtvscan = AlvovioProduct,
        LOCAL = AlvovioProduct,
        local = AlvovioProduct,
        Manual = AlvovioProduct,
        LiveUpdate = AlvovioComponent,
        Tools = AlvovioComponent,
        /// <summary>
        /// A member added after single without an explicit value would get 1, AlvovioComponent.
        /// </summary>
        Database = ThirdParty,
        Other = ThirdParty,
        // the BackupExec media server's type
        single = AlvovioProduct,
    }
}
