namespace Alvovio.Diag.Os
{
    using System.Collections.Generic;
    using System.Data;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Tables;

    /// <summary>
    /// One CPU model of the machine, stored as a CpuModel row: logical CPU count, speed in MHz and
    /// model name.
    /// </summary>
    public class CpuModelInfo
    {
        public CpuModelInfo(int count, int mhz, string model)
        {
            this.Count = count;
            this.MHz = mhz;
            this.Model = model;
        }

        public int Count { get; set; }

        public int MHz { get; set; }

        public string Model { get; set; }

        public void Store(Db db)
        {
            var sql = new Sql<CpuModel>(db);
            sql.AddField(CpuModel.LogicalCPUCount_LTH, this.Count);
            sql.AddField(CpuModel.MHz_LTH, this.MHz);
            sql.AddField(CpuModel.Model_LTH, this.Model);
            sql.Insert();
        }

        /// <summary>
        /// Every stored model, in row order.
        /// </summary>
        public static List<CpuModelInfo> LookupAll(Db db)
        {
            var list = new List<CpuModelInfo>();
            var sql = new Sql<CpuModel>(db);
            sql.AddFields(new[] { CpuModel.LogicalCPUCount_LTH, CpuModel.MHz_LTH, CpuModel.Model_LTH });
            foreach (DataRow row in sql.ExecuteRows().Rows)
            {
                list.Add(new CpuModelInfo(SdConvert.ChangeType(row[0], 0), SdConvert.ChangeType(row[1], 0), row[2].ToString()));
            }

            return list;
        }
    }
}
