namespace Alvovio.Diag.Framework {
    using Alvovio.Diag.Database;

    /// <summary>
    /// Converts an installed product to the support-case product and version labels through the
    /// product version table of the open session database.
    /// </summary>
    public static class SfdcProduct {
        public enum Result { Ok, NotMatched, NoTableEntry, CanNotConvert, NoProduct }

        /// <summary>
        /// Tries the exact version, then the closest version, then the fallback labels.
        /// </summary>
        public static Result TryToConvert(IProduct product, out string name, out string version) {
            name = null;
            version = null;
            if (product == null)
                return Result.NoProduct;
            if (App.Current == null || App.Current.Sdb == null || string.IsNullOrEmpty(App.Current.Sdb.FileNameInTemp))
                return Result.CanNotConvert;
            using (Db db = App.Current.Sdb.OpenDb()) {
                var fromDb = new SfdcProductFromDb(db, product);
                Result result = fromDb.FindUsingProductAndVersion();
                if (result == Result.NotMatched)
                    result = fromDb.FindUsingProductAndClosestVersion();
                if (result == Result.NotMatched)
                    result = fromDb.FindAnySfdcProductVersion();
                name = fromDb.Product;
                version = fromDb.Version;
                return result;
            }
        }
    }
}
