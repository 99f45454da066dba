/*
 * Declares a table of report documents, each row four strings: a product short name, a report, a
 * source and a title. SdRptDoc binds one property to each column, and SdRptDocTbl supplies the
 * table name and Field references for queries.
 */
using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SdRptDoc : TableRow<SdRptDoc, SdRptDocTbl>
    {
        [FieldProperty(typeof(SdRptDocTbl), SdRptDocTbl.Fields.ProductShortName)]
        public string ProductShortName { get; set; }

        [FieldProperty(typeof(SdRptDocTbl), SdRptDocTbl.Fields.Report)]
        public string Report { get; set; }

        [FieldProperty(typeof(SdRptDocTbl), SdRptDocTbl.Fields.Source)]
        public string Source { get; set; }

        [FieldProperty(typeof(SdRptDocTbl), SdRptDocTbl.Fields.Title)]
        public string Title { get; set; }

        public SdRptDoc() {}
    }

    public class SdRptDocTbl : Table
    {
        #region name and columns

        private const string _tableName = "SdRptDocTbl";
        public static new string ToString()
        {
            return _tableName;
        } // ToString

        public Fields Columns { get; private set; }

        /// <summary>
        /// No column carries a key or index flag, unlike the other tables here, which declare a
        /// LongPK RowId; SdRptDoc likewise has no RowId property.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.String)]
            ProductShortName,
    
            [FieldEnum(FieldType.String)]
            Report,

            [FieldEnum(FieldType.String)]
            Source,

            [FieldEnum(FieldType.String)]
            Title
        }

        /// <summary>
        /// Each getter returns a new Field pairing the table name with one column's enum member.
        /// </summary>
        public static Field ProductShortName      { get { return new Field(_tableName, Fields.ProductShortName);      }}
        public static Field Report                { get { return new Field(_tableName, Fields.Report);                }}
        public static Field Source                { get { return new Field(_tableName, Fields.Source);                }}
        public static Field Title                 { get { return new Field(_tableName, Fields.Title);                 }}

        #endregion name and columns

        public SdRptDocTbl() {  } // constructor
    }

} // Alvovio.Diag.Tables
