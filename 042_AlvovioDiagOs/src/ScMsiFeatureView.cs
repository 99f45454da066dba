/*
 * Defines a grid view of MSI features whose SQL is rebuilt from include and exclude product-name
 * LIKE patterns on every read of Sql.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Collections.Generic;

namespace Alvovio.Diag.Os
{
    public class ProductName
    {
        public string Like { get; set; }
    }

    public class ScMsiFeatureView : ScGridView
    {
        public List<ProductName> IncludeProduct { get; set; }
        public List<ProductName> ExcludeProduct { get; set; }

        public ScMsiFeatureView()
            : base(null, new ObjectName(), "")
        {
            IncludeProduct = new List<ProductName>();
            ExcludeProduct = new List<ProductName>();
        }

        public override Framework.Sql Sql
        {
            get
            {
                // With no include pattern there is no query, so null is returned.
                if (IncludeProduct.Count < 1)
                {
                    return null;
                }
                
                Alvovio.Diag.Framework.Sql sql = new Framework.Sql(null, MsiFeatureTbl.ToString());
                sql.AddFields(MsiProductTbl.ProductName_LTH, MsiFeatureTbl.FeatureName_LTH, MsiFeatureTbl.InstallState_LTHD);
                
                foreach (ProductName ip in IncludeProduct)
                {
                    // Include patterns are joined with OR, and each exclude adds AND NOT. A
                    // product is shown when it matches any include and no exclude.
                    sql.Where.Or<string>(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Like, ip.Like);
                }

                if (ExcludeProduct.Count > 0)
                {
                    foreach (ProductName ip in ExcludeProduct)
                    {
                        sql.Where.AndNot<string>(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Like, ip.Like);
                    }
                }
                
                sql.AddOrderBy(MsiProductTbl.ProductName_LTH, SqlInst.OrderBy.Descending);
                
                // The inner join on the product GUID keeps only features whose product row exists.
                sql.Join(SqlInst.JoinType.Inner, MsiProductTbl.Guid_LTH, MsiFeatureTbl.ProductGuid_LTH);

                return sql;
            }
            // Assigned values are discarded, so the query always comes from the pattern lists.
            set
            {
                
            }
        }
    }
}
