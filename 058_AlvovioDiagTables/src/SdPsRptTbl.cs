/*
 * Stores product scan report rows, one per unique Source name, each linked to a product short
 * name, a target product and a report info row. SdPsRptTbl declares the columns; SdPsRpt binds its
 * properties to them, with Status and Category each spanning a Long column and a String column.
 * The two lookups query by Source or by target product and turn any exception into null, and the
 * explicit ISdRpt.Write lets interface callers save a row through the inherited Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Tables
{
    public class SdPsRpt : TableRow<SdPsRpt, SdPsRptTbl>, ISdRpt
    {
        [FieldProperty(typeof(SdPsRptTbl), SdPsRptTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdPsRptTbl), SdPsRptTbl.Fields.Source)]
        public ObjectName Source { get; set; }

        [FieldProperty(typeof(SdPsRptTbl), SdPsRptTbl.Fields.ShortNameFK)]
        public string ShortName { get; set; }

        [FieldProperty(typeof(SdPsRptTbl), SdPsRptTbl.Fields.ForProductFK)]
        public string ForProduct { get; set; }

        /// <summary>
        /// Bound to two columns, the Long StatusI and the String Status_LTHD; Category below is
        /// bound the same way.
        /// </summary>
        [FieldProperty(typeof(SdPsRptTbl), SdPsRptTbl.Fields.StatusI, SdPsRptTbl.Fields.Status_LTHD)]
        public SdRptTbl.StatusType Status { get; set; }

        [FieldProperty(typeof(SdPsRptTbl), SdPsRptTbl.Fields.Title_LTHD)]
        public string Title { get; set; }

        [FieldProperty(typeof(SdPsRptTbl), SdPsRptTbl.Fields.TitleForReporting, MinDbVersion="2.1.91")]
        public string TitleForReporting { get; set; }

        [FieldProperty(typeof(SdPsRptTbl), SdPsRptTbl.Fields.CategoryI, SdPsRptTbl.Fields.Category_LTHD)]
        public ProdScan.CategoryType Category { get; set; }
        
        [FieldProperty(typeof(SdPsRptTbl), SdPsRptTbl.Fields.RptInfoRowId)]
        public long RptInfoRowId { get; set; }

        /// <summary>
        /// Matches Source against source.ToString(). A null source throws inside the try, and that
        /// exception, like any other from the query, makes the method return null.
        /// </summary>
        public static SdPsRpt Lookup(Db db, ObjectName source)
        {
            try
            {
                return Lookup(db, new SqlWhere().And(SdPsRptTbl.Source, SqlWhere.Operator.Equal, source.ToString()));
            }
            catch (System.Exception e)
            {
                e.GetType();    // No-op.  Avoid warning.
            }

            return null;
        }

        /// <summary>
        /// The inner call resolves to the inherited overload that takes a SqlWhere, not back to
        /// this one, since its second argument is a SqlWhere. On any exception the result is null
        /// rather than an empty collection, so callers must check for null.
        /// </summary>
        public static ICollection<SdPsRpt> LookupList(Db db, String for_product)
        {
            try
            {
                return SdPsRpt.LookupList(db, new SqlWhere().And(SdPsRptTbl.ForProductFK, SqlWhere.Operator.Equal, for_product));
            }
            catch
            {
                return null;
            }
        }

		#region ISdRpt Members

        /// <summary>
        /// Explicit implementation: only callers holding an ISdRpt see this Write, and it returns
        /// whatever the inherited TableRow Write returns.
        /// </summary>
        long ISdRpt.Write(Db adb)
        {
            return base.Write(adb);
        }

        #endregion
    }

    public class SdPsRptTbl : Table
    {
        #region name and columns
        private const string _tableName = "SdPsRptTbl";
        public static new string ToString()
        {
            return _tableName;
        } // ToString

        public Fields Columns { get; private set; }

        public enum Fields
        {
            [FieldEnum(FieldType.LongPK)]
            RowId,

            /// <summary>
            /// Declared UniqueOnly, the only column here with that flag; Lookup by Source relies on
            /// it to expect a single row.
            /// </summary>
            [FieldEnum(FieldType.String, FieldIndex.UniqueOnly)]
            Source,

            [FieldEnum(FieldType.String, FieldIndex.IndexOnly)]
            ShortNameFK,

            [FieldEnum(FieldType.String, FieldIndex.IndexOnly)]
            ForProductFK,

            [FieldEnum(FieldType.Long)]
            StatusI,

            [FieldEnum(FieldType.String)]
            Status_LTHD,

            [FieldEnum(FieldType.String)]
            Title_LTHD,

            [FieldEnum(FieldType.String)]
            TitleForReporting,

            [FieldEnum(FieldType.Long)]
            CategoryI,

            [FieldEnum(FieldType.String)]
            Category_LTHD,

            [FieldEnum(FieldType.LongFK)]
            RptInfoRowId,
        }


        public static Field RowId               { get { return new Field(_tableName, Fields.RowId);             }}
        public static Field Source              { get { return new Field(_tableName, Fields.Source);            }}
        public static Field ShortNameFK         { get { return new Field(_tableName, Fields.ShortNameFK);       }}
        public static Field ForProductFK        { get { return new Field(_tableName, Fields.ForProductFK);      }}
        public static Field StatusI             { get { return new Field(_tableName, Fields.StatusI);           }}
        public static Field Status_LTHD         { get { return new Field(_tableName, Fields.Status_LTHD);       }}
        public static Field Title_LTHD          { get { return new Field(_tableName, Fields.Title_LTHD);        }}
        public static Field TitleForReporting   { get { return new Field(_tableName, Fields.TitleForReporting); }}
        public static Field CategoryI           { get { return new Field(_tableName, Fields.CategoryI);         }}
        public static Field Category_LTHD       { get { return new Field(_tableName, Fields.Category_LTHD);     }}
        public static Field RptInfoRowId        { get { return new Field(_tableName, Fields.RptInfoRowId);      }}

        #endregion

		public SdPsRptTbl() : base () {} // constructor
    }
}
