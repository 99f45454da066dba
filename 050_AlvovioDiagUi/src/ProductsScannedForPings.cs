using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// The products of the session database whose scans a ping names, each with the session id.
    /// </summary>
    public static class ProductsScannedForPings
    {
        /// <summary>
        /// hasRun: only the products with a scan that has run; else every product with a scan.
        /// </summary>
        public static List<ProductShortName> Create(bool hasRun)
        {
            return Create(hasRun, null);
        }

        /// <summary>
        /// category: only the products with a scan of that category; null for any category.
        /// </summary>
        internal static List<ProductShortName> Create(bool hasRun, ProdScan.CategoryType? category)
        {
            var products = new List<ProductShortName>();
            string session = UserSdb.Current.Sdb.Settings.SessionId;
            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (var prod in SdProd.LookupList(db))
                {
                    var sql = new Sql<SdProdScanTbl>(db);
                    sql.Where.And(SdProdScanTbl.ProdRowIdFK, SqlWhere.Operator.Equal, prod.RowId);
                    if (category.HasValue)
                        sql.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.Equal, (int)category.Value);
                    if (hasRun)
                        sql.Where.And(SdProdScanTbl.StatusI, SqlWhere.Operator.Equal, (int)SdProdScanTbl.StatusType.HasRun);
                    if (sql.RowCount() > 0)
                        products.Add(new ProductShortName(prod.ShortName, session));
                }
            }
            return products;
        }
    }
}
