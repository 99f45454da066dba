using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.Pings
{
    /// <summary>
    /// The products of the open session database as a ping names them: short name and the
    /// session's id. displayedOnly keeps the products the UI lists (SdProd.LookupDisplayedProducts);
    /// without it every product row (TypeI 0). No session database gives an empty list.
    /// </summary>
    public static class ProductsScannedForPings
    {
        public static List<ProductShortName> Create(bool displayedOnly)
        {
            var list = new List<ProductShortName>();
            var sdb = Globals.UserSdb.Current;
            if (sdb == null || !sdb.IsPresent)
                return list;

            try
            {
                using (Db db = sdb.OpenDb())
                {
                    List<SdProd> products;
                    if (displayedOnly)
                    {
                        products = SdProd.LookupDisplayedProducts(db);
                    }
                    else
                    {
                        var where = new SqlWhere();
                        where.And(SdProdTbl.TypeI, SqlWhere.Operator.Equal, 0);
                        products = SdProd.LookupList(db, where) as List<SdProd>;
                    }

                    foreach (var product in products ?? new List<SdProd>())
                    {
                        list.Add(new ProductShortName(product.ShortName, sdb.Sdb.Settings.SessionId));
                    }
                }
            }
            catch (Exception)
            {
            }
            return list;
        }
    }
}
