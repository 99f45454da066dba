/*
 * Maps one row of the script file table onto properties through FieldProperty attributes, so the
 * TableRow base can load it. Each script belongs to a scan row through ProdScanRowId and to a
 * product through ProdRowId. Its status uses the scan table's StatusType, which lets SdProdScan
 * reset scans and scripts with the same codes. The lookup helpers join to the scan table and sort
 * by Level, and UpdateStatus writes a new status for this row by RowId.
 */
namespace Alvovio.Diag.Tables
{
    using Framework;
    using System.Collections.Generic;

    public class SdProdScriptFile : TableRow<SdProdScriptFile, SdProdScriptFileTbl>
    {
        #region Fields

        [FieldProperty(typeof(SdProdScriptFileTbl), SdProdScriptFileTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdProdScriptFileTbl), SdProdScriptFileTbl.Fields.ProdScanRowIdFK)]
        public long ProdScanRowId { get; set; }

        [FieldProperty(typeof(SdProdScriptFileTbl), SdProdScriptFileTbl.Fields.ProdRowIdFK)]
        public long ProdRowId { get; set; }

        [FieldProperty(typeof(SdProdScriptFileTbl), SdProdScriptFileTbl.Fields.ResourceFile)]
        public string ResourceFile { get; set; }

        [FieldProperty(typeof(SdProdScriptFileTbl), SdProdScriptFileTbl.Fields.ResourceName)]
        public string ResourceName { get; set; }

        [FieldProperty(typeof(SdProdScriptFileTbl), SdProdScriptFileTbl.Fields.Level)]
        public int Level { get; set; }

        /// <summary>
        /// One property backs two columns: the integer code and its text form.
        /// </summary>
        [FieldProperty(typeof(SdProdScriptFileTbl), SdProdScriptFileTbl.Fields.StatusI, SdProdScriptFileTbl.Fields.Status_LTHD)]
        public SdProdScanTbl.StatusType Status { get; set; }

        [FieldProperty(typeof(SdProdScriptFileTbl), SdProdScriptFileTbl.Fields.ForProduct)]
        public string ForProduct { get; set; }

        [FieldProperty(typeof(SdProdScriptFileTbl), SdProdScriptFileTbl.Fields.Description_LTHD)]
        public string Description { get; set; }

        /// <summary>
        /// Kept as text in the table; read and written as a number through ProgressWeight.
        /// </summary>
        [FieldProperty(typeof(SdProdScriptFileTbl), SdProdScriptFileTbl.Fields.ProgressWeight_LTH)]
        public string ProgressWeightStr { get; set; }

        public double ProgressWeight
        {
            // Parses with the current culture; a null, empty or unparseable string yields 1.0,
            // e.g. "2.5" gives 2.5 and "x" gives 1.0. The setter formats with the same culture, so
            // a value round-trips.
            get
            {
                double w;
                if (double.TryParse(ProgressWeightStr, out w))
                    return w;
                return 1.0;
            }

            set
            {
                ProgressWeightStr = value.ToString();
            }
        }
        #endregion

        public SdProdScriptFile()
            : base()
        {
        }

        /// <summary>
        /// Leaves both foreign keys at 0.
        /// </summary>
        public SdProdScriptFile(string resourceFile, string resourceName, int level, SdProdScanTbl.StatusType status)
            : this(resourceFile, resourceName, level, status, 0, 0)
        {
        }

        /// <summary>
        /// Create
        /// </summary>
        public SdProdScriptFile(string resourceFile, string resourceName, int level, SdProdScanTbl.StatusType status, long prodRowId, long prodScanRowId)
        {
            ProdScanRowId = prodScanRowId;
            ProdRowId = prodRowId;
            ResourceFile = resourceFile;
            ResourceName = resourceName;
            Level = level;
            Status = status;
        }

        /// <summary>
        /// Writes both status columns for this RowId only. Update is asked to throw, so a
        /// DbException can be caught here while other exception types still reach the caller.
        /// </summary>
        public void UpdateStatus(Db db, SdProdScanTbl.StatusType scanStatus)
        {
            Sql<SdProdScriptFileTbl> sql = new Sql<SdProdScriptFileTbl>(db);
            sql.AddField(SdProdScriptFileTbl.StatusI, (int)scanStatus);
            sql.AddField(SdProdScriptFileTbl.Status_LTHD, scanStatus.Append());

            sql.Where.And(SdProdScriptFileTbl.RowId, SqlWhere.Operator.Equal, RowId);
            try
            {
                sql.Update(DbException.Throw.Exception);
            }
            catch (DbException)
            {
                // Ignore DbException for missing/deleted record.
            }
        }

        public string GetProductShortName(Db db)
        {
            // Single-value query on the product table, keyed by this row's ProdRowId.
            Sql<SdProdTbl> sql = new Sql<SdProdTbl>(db);
            sql.AddField(SdProdTbl.ShortName);
            sql.Where.And(SdProdTbl.RowId, SqlWhere.Operator.Equal, ProdRowId);

            return sql.ExecuteScalar<string>();
        }

        public static ICollection<SdProdScriptFile> LookupList(Db db, SqlWhere where, SqlInst.OrderBy sort_level)
        {
            var sql = new Sql<SdProdScriptFileTbl>(db);
            // The caller's filter replaces any existing one. The inner join lets it test scan
            // table columns and drops scripts with no matching scan row.
            sql.Where = where;
            sql.Join(SqlInst.JoinType.Inner, SdProdScanTbl.RowId, SdProdScriptFileTbl.ProdScanRowIdFK);
            // sort_level decides whether lower or higher levels come first.
            sql.AddOrderBy(SdProdScriptFileTbl.Level, sort_level);
            return LookupList(sql);
        }

        public static SdProdScriptFile LookupByResourceName(Db db, string resourceFilename, string resourceName)
        {
            // Both the resource file and the resource name must match exactly.
            SqlWhere where = new SqlWhere();
            where.And(SdProdScriptFileTbl.ResourceFile, SqlWhere.Operator.Equal, resourceFilename);
            where.And(SdProdScriptFileTbl.ResourceName, SqlWhere.Operator.Equal, resourceName);

            return Lookup(db, where);
        }
    }
}
