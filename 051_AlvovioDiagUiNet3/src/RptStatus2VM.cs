/*
 * Builds the items of the report status widget. It opens one database connection, checks that
 * report rows name at least one distinct product, then counts report rows for each status and adds
 * one clickable RptStatus2 for each count above zero. The order of the AddStatus calls sets the
 * display order: Bad, Investigate, Ignored, Ok.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
   public class RptStatus2VM : ScanStatus2VM
   {
      public RptStatus2VM() : base("Report_LT")
      {
         using (Db db = App.Current.Sdb.OpenDb())
         {
            List<string> ProductList = GetProductList(db);
            // The product values are not used further; the list only decides whether any status is
            // counted at all.
            if (ProductList.Count > 0)
            {
               AddStatus(db, SdRptTbl.StatusType.Bad);
               AddStatus(db, SdRptTbl.StatusType.Investigate);
               AddStatus(db, SdRptTbl.StatusType.Ignored);
               AddStatus(db, SdRptTbl.StatusType.Ok);
            }
         }
      }

      private void AddStatus(Db db, SdRptTbl.StatusType status)
      {
         Sql<SdRptTbl> Sql = new Sql<SdRptTbl>(db);
         Sql.Where.And<int>(SdRptTbl.StatusI, SqlWhere.Operator.Equal, (int)status);
         // A status with zero matching rows adds nothing, so Items can stay empty.
         int count = Sql.RowCount();
         if (count > 0)
         {
            Items.Add(new RptStatus2(count, status));
         }
      }

      private List<string> GetProductList(Db db)
      {
         List<string> ProductList = new List<string>();

         Sql<SdRptTbl> Sql = new Sql<SdRptTbl>(db);

         Sql.AddFieldKeyword(SdRptTbl.ForProductFK, SqlInst.Keyword.Distinct);
         DataTable DataRows = Sql.ExecuteRows();
         foreach (DataRow Row in DataRows.Rows)
         {
            ProductList.Add(Row.ItemArray[0].ToString());
         }

         return ProductList;
      }
   }

}
