/*
 * Counts report table rows for each status in the fixed order Bad, Warning, Inconclusive, Ok. It
 * adds one result item per status that has rows, labelled with the row count and linked to the
 * Report_LT page for that status. A single database connection serves all four queries.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
    public class ProductScanResultsVM : ScanResultsVM
    {
        public ProductScanResultsVM(ScanResults view)
            : base(view)
        {
        }

        public override void Update()
        {
            Clear();
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    Update(db, "RequiresAttention_LT", SdRptTbl.StatusType.Bad);
                    Update(db, "Warning_LT", SdRptTbl.StatusType.Warning);
                    Update(db, "Inconclusive_LT", SdRptTbl.StatusType.Inconclusive);
                    Update(db, "Ok_LT", SdRptTbl.StatusType.Ok);
                }
            }
            catch
            {
                // Drops any items added before the failure, so the widget shows nothing rather
                // than a partial list.
                Clear();
            }
        }

        void Update(Db db, string label, SdRptTbl.StatusType status)
        {
            Sql<SdRptTbl> sql = new Sql<SdRptTbl>(db);
            // Compares the StatusI column with the enum's integer value.
            sql.Where.And(SdRptTbl.StatusI, SqlWhere.Operator.Eq, (int)status);
            int rowCount = sql.RowCount();

            // A status with zero rows adds no item.
            if (rowCount > 0)
            {
                ScanResult item = new ScanResult()
                    {
                        Status = status,
                        Text = LtString.Format("{1} {2}", rowCount, label),
                        Command = new RelayCommand((o) => AppUi3.Current.Navigate("Report_LT", status.ToString()))
                    };

                Add(item);
            }
        }
    }
}
