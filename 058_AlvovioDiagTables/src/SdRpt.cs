/*
 * SdRpt is one row of SdRptTbl, and FieldProperty binds each of its properties to a column. Lookup
 * finds a report by its Source name and returns null on any failure. UpdateStatus merges a new
 * status through SdRptTbl.UpdateStatus. Delete removes a report together with the SdRow and
 * SdVarClass rows that depend on it. AreReportsDisplayed tells whether any stored report has one
 * of the four displayable statuses.
 */
namespace Alvovio.Diag.Tables
{
    using System;
    using Alvovio.Diag.Database;
    using Alvovio.Diag.Framework;

    public class SdRpt : TableRow<SdRpt, SdRptTbl>, ISdRpt
    {
        [FieldProperty(typeof(SdRptTbl), SdRptTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdRptTbl), SdRptTbl.Fields.Source)]
        public ObjectName Source { get; set; }

        [FieldProperty(typeof(SdRptTbl), SdRptTbl.Fields.ShortNameFK)]
        public string ShortName { get; set; }

        [FieldProperty(typeof(SdRptTbl), SdRptTbl.Fields.ForProductFK)]
        public string ForProduct { get; set; }

        /// <summary>
        /// One status is stored twice: as an integer in StatusI and as text in Status_LTHD.
        /// </summary>
        [FieldProperty(typeof(SdRptTbl), SdRptTbl.Fields.StatusI, SdRptTbl.Fields.Status_LTHD)]
        public SdRptTbl.StatusType Status { get; set; }

        [FieldProperty(typeof(SdRptTbl), SdRptTbl.Fields.Title_LTHD)]
        public string Title { get; set; }

        [FieldProperty(typeof(SdRptTbl), SdRptTbl.Fields.TitleForReporting, MinDbVersion = "2.1.91")]
        public string TitleForReporting { get; set; }

        [FieldProperty(typeof(SdRptTbl), SdRptTbl.Fields.CategoryI, SdRptTbl.Fields.Category_LTHD)]
        public ProdScan.CategoryType Category { get; set; }

        [FieldProperty(typeof(SdRptTbl), SdRptTbl.Fields.RptInfoRowId)]
        public long RptInfoRowId { get; set; }

        [FieldProperty(typeof(SdRptTbl), SdRptTbl.Fields.RptShGridRowId)]
        public long RptShGridRowId { get; set; }

        #region SdRptBase

        /// <summary>
        /// Keeps whichever status is more severe, meaning the lower number. For example, Warning
        /// (2) followed by Error (1) gives Error, and Ok (8) followed by Warning gives Warning.
        /// </summary>
        public void UpdateStatus(SdRptTbl.StatusType newStatus)
        {
            Status = SdRptTbl.UpdateStatus(Status, newStatus);
        }

        /// <summary>
        /// Lookup the SdRpt row for the caller's report.
        /// </summary>
        /// <returns>nothing is returned if report is not found, exceptions are ignored.</returns>
        public static SdRpt Lookup(Db db, ObjectName source)
        {
            try
            {
                // Matches Source against source.ToString(). A null source throws inside the try
                // and, like any other exception, ends in a null return.
                return SdRpt.Lookup(db, new SqlWhere().And<string>(SdRptTbl.Source, SqlWhere.Operator.EQ, source.ToString()));
            }
            catch (Exception)
            {
                // Exceptions are ignored.
            }
            return null;
        }
        #endregion
		
        public static void Delete(Db db, SdRpt sdRpt)
        {
            // The SdVarClass rows are deleted first because their ids are read from the SdRow
            // rows. If the SdRow rows were deleted first, those ids would be lost.
            foreach (var row in SdRow.LookupList(db, sdRpt.Source))
            {
                SdVarClass.Delete(db, row.VarClassRowId);
            }
			
            SdRow.Delete(db, sdRpt.Source);

            // The report row itself goes last, found by its RowId.
            var sql = new Sql<SdRptTbl>(db);
            sql.Where.And(SdRptTbl.RowId, SqlWhere.Operator.EQ, sdRpt.RowId);
            sql.Delete();
        }

        /// <summary>
        /// Returns true if at least one row has status Error, NoData, Ok or Warning. Rows with only
        /// Information, HasNotRun or other statuses don't count.
        /// </summary>
        public static bool AreReportsDisplayed(Db db)
        {
            var sql = new Sql<SdRptTbl>(db);

            sql.Where.And<string>(SdRptTbl.StatusI, SqlWhere.Operator.IN,
                          SqlBase.EscapeValues<int>(new int[] {
                          SdRptTbl.StatusType.Error.ToInt(),
                          SdRptTbl.StatusType.NoData.ToInt(),
                          SdRptTbl.StatusType.Ok.ToInt(),
                          SdRptTbl.StatusType.Warning.ToInt() }));
        
            return sql.IsRowsReturned();
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited Write.
        /// </summary>
        long ISdRpt.Write(Db db)
        {
            return Write(db);
        }

    }
}
