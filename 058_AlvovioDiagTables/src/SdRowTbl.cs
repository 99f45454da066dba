/*
 * Holds status rows grouped under a Source name, each pointing at another row's id through
 * RowIdFK. SdRow is the row type; its LookupList reads all rows for a source, highest StatusI
 * first, and Delete removes all rows for a source in one statement.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SdRow : TableRow<SdRow, SdRowTbl>
    {
        [FieldProperty(typeof(SdRowTbl), SdRowTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdRowTbl), SdRowTbl.Fields.StatusI, SdRowTbl.Fields.StatusStr)]
        public SdRptTbl.StatusType Status { get; set; }

        /// <summary>
        /// VarClassRowId is bound to the RowIdFK column, a LongFK.
        /// </summary>
        [FieldProperty(typeof(SdRowTbl), SdRowTbl.Fields.RowIdFK)]
        public long VarClassRowId { get; set; }

        [FieldProperty(typeof(SdRowTbl), SdRowTbl.Fields.Source)]
        public ObjectName Source { get; set; }

        public SdRow() { }

        public SdRow(ObjectName source, SdRptTbl.StatusType status, long varClassRowId)
        {
            Source = source;
            Status = status;
            VarClassRowId = varClassRowId;
        }

        /// <summary>
        /// Builds the query against the table name from SdRowTbl.ToString(), matches Source to
        /// source.Name, and sorts by StatusI descending, so rows with statuses 0, 2 and 1 come back
        /// as 2, 1, 0.
        /// </summary>
        public static ICollection<SdRow> LookupList(Db db, ObjectName source)
        {
            Sql sql = new Sql(db, SdRowTbl.ToString());
            sql.Where.And(SdRowTbl.Source, SqlWhere.Operator.Equal, source.Name);
            sql.AddOrderBy(SdRowTbl.StatusI, Sql.OrderBy.DESC);

            return LookupList(sql);
        }

        /// <summary>
        /// Matches Source to source.ToString() and deletes every matching row; one call can remove
        /// several rows, or none.
        /// </summary>
        public static void Delete(Db db, ObjectName source)
        {
            Sql<SdRowTbl> sql = new Sql<SdRowTbl>(db);
            sql.Where.And(SdRowTbl.Source, SqlWhere.Operator.Equal, source.ToString());
            sql.Delete();
        }
    }

    public class SdRowTbl : Table
    {
        #region name and columns

        private const string _tableName = "SdRowTbl";
        public static new string ToString()
        {
            return _tableName;
        } // ToString

        public Fields Columns { get; private set; }

        public enum Fields
        {
            [FieldEnum(FieldType.LongPK)]
            RowId,

            [FieldEnum(FieldType.Long)]
            StatusI,

            [FieldEnum(FieldType.String)]
            StatusStr,

            [FieldEnum(FieldType.LongFK)]
            RowIdFK,

            /// <summary>
            /// IndexOnly, not unique, so several rows may share one Source.
            /// </summary>
            [FieldEnum(FieldType.String, FieldIndex.IndexOnly)]
            Source
        }

        public static Field RowId         { get { return new Field(_tableName, Fields.RowId);         }}
        public static Field StatusI       { get { return new Field(_tableName, Fields.StatusI);       }}
        public static Field StatusStr     { get { return new Field(_tableName, Fields.StatusStr);     }}
        public static Field RowIdFK       { get { return new Field(_tableName, Fields.RowIdFK);       }}
        public static Field Source        { get { return new Field(_tableName, Fields.Source);        }}
        #endregion name and columns

        public SdRowTbl() { } // constructor
    }
}
