namespace Alvovio.Diag.Products {

	// PLEASE CONFINE THESE CLASSES TO USE IN OTHER PRODUCTS GENERATED FOR EXCHANGE
    public static class Var {
        /// <summary>
        /// These are key strings for Exchange folder variables, shared by other Exchange products.
        /// </summary>
        public static class Folder {
            public const string Install = "MsftExchange.Folder.Install";
            public const string VSAPILogLocation = "MsftExchange.Folder.VSAPILogLocation";
        }
    }
}
