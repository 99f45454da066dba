/*
 * Maps rows of SdFlowDocTbl to FlowDoc objects and back. Which constructor chain builds a row
 * decides what it carries: either XAML with a class name, or document text. Both kinds also carry
 * a name, an optional short name and a source. Lookups select one row by RowId or by Name through
 * the inherited TableRow lookup. Update rewrites the document column of a row already stored.
 * SdFlowDocTbl supplies the Field descriptors, column types and indexes that these queries use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class FlowDoc : TableRow<FlowDoc, SdFlowDocTbl>
    {
        #region Fields

        /// <summary>Row id</summary>
        [FieldPropertyAttribute(typeof(SdFlowDocTbl), SdFlowDocTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldPropertyAttribute(typeof(SdFlowDocTbl), SdFlowDocTbl.Fields.Name)]
        public string Name { get; set; }

        [FieldPropertyAttribute(typeof(SdFlowDocTbl), SdFlowDocTbl.Fields.ShortName)]
        public string ShortName { get; set; }

        [FieldPropertyAttribute(typeof(SdFlowDocTbl), SdFlowDocTbl.Fields.Xaml)]
        public string Xaml { get; set; }

        /// <summary>
        /// The Doc property is stored in the column named FlowDoc, which is the field that Update
        /// writes.
        /// </summary>
        [FieldPropertyAttribute(typeof(SdFlowDocTbl), SdFlowDocTbl.Fields.FlowDoc)]
        public string Doc { get; set; }

        [FieldPropertyAttribute(typeof(SdFlowDocTbl), SdFlowDocTbl.Fields.CreateClass)]
        public string CreateClass { get; set; }

        [FieldPropertyAttribute(typeof(SdFlowDocTbl), SdFlowDocTbl.Fields.Source)]
        public ObjectName Source { get; set; }

        #endregion Fields

        #region Constructors

        public FlowDoc()
            :base()
        { }

        /// <summary>
        /// Shared start of the XAML chain. It is private, so callers always go through a public
        /// overload that also sets Xaml.
        /// </summary>
        private FlowDoc(string name, ObjectName source, string createClass)
            : base()
        {
            this.Name = name;
            this.Source = source;
            this.CreateClass = createClass;
        }

        public FlowDoc(string name, ObjectName source, string createClass, string xaml)
            : this(name, source, createClass)
        {
            this.Xaml = xaml;
        }

        public FlowDoc(string name, ObjectName source, string createClass, string xaml, string shortName)
            : this(name, source, createClass, xaml)
        {
            this.ShortName = shortName;
        }

        /// <summary>
        /// The document-text chain leaves Xaml and CreateClass unset, while the XAML chain leaves
        /// Doc unset.
        /// </summary>
        public FlowDoc(string name,  string doc, ObjectName source)
            : this()
        {
            this.Name = name;
            this.Doc = doc;
            this.Source = source;
        }

        public FlowDoc(string name, string doc, ObjectName source, string shortName)
            : this(name, doc, source)
        {
            this.ShortName = shortName;
        }
        #endregion Constructors

        /// <summary>
        /// Sets Doc, then passes only the FlowDoc field to the base Update, matched on this
        /// object's RowId. RowId must therefore come from a stored row, for example one returned by
        /// Lookup.
        /// </summary>
        public void Update(Db db, string flowDoc)
        {
            this.Doc = flowDoc;
            SqlWhere matchRow = new SqlWhere();
            matchRow.And(SdFlowDocTbl.RowId, SqlWhere.Operator.Equal, this.RowId);
            base.Update(db, new List<Field>() { SdFlowDocTbl.FlowDoc }, matchRow);
        }

        /// <summary>
        /// Get Rows matching RowId in database
        /// </summary>
        /// <param name="db">Database to retrieve rows from</param>
        public static FlowDoc Lookup(Db db, long rowId)
        {
            // Builds a one-condition WHERE on the RowId column and hands it to the generic lookup.
            SqlWhere matchRow = new SqlWhere();
            matchRow.And(SdFlowDocTbl.RowId, SqlWhere.Operator.Equal, rowId);
            return TableRow<FlowDoc, SdFlowDocTbl>.Lookup(db, matchRow);
        }

        /// <summary>
        /// Get Rows matching name in database
        /// </summary>
        /// <param name="db">Database to retrieve rows from</param>
        public static FlowDoc Lookup(Db db, string name)
        {
            // The same lookup keyed on Name, which the table indexes; ShortName is not searched.
            SqlWhere matchRow = new SqlWhere();
            matchRow.And(SdFlowDocTbl.Name, SqlWhere.Operator.Equal, name);
            return TableRow<FlowDoc, SdFlowDocTbl>.Lookup(db, matchRow);
        }

        public static bool IsTableEmpty(Db db)
        {
            // Any exception while building the query or counting rows is swallowed, and the method
            // falls through to return true, so a table that cannot be read counts as empty.
            try
            {
                Sql<SdFlowDocTbl> sql = new Sql<SdFlowDocTbl>(db);
                return sql.RowCount() == 0;
            }
            catch {}
            return true;
        }
    }

    public class SdFlowDocTbl : Table
    {
        private const string _tableName = "SdFlowDocTbl";
        
        new public static string ToString ()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Each getter returns a fresh Field naming this table and one Fields member.
        /// </summary>
        public static Field RowId
        {
            get
            {
               return new Field ( _tableName, Fields.RowId );
            }
        }

        public static Field Name
        {
            get
            {
               return new Field ( _tableName, Fields.Name );
            }
        }

        public static Field ShortName
        {
            get
            {
                return new Field(_tableName, Fields.ShortName);
            }
        }

        public static Field Xaml
        {
            get
            {
                return new Field(_tableName, Fields.Xaml);
            }
        }

        public static Field FlowDoc
        {
            get
            {
               return new Field ( _tableName, Fields.FlowDoc );
            }
        }

        public static Field CreateClass
        {
            get
            {
               return new Field ( _tableName, Fields.CreateClass );
            }
        }
        
        public static Field Source
        {
            get
            {
               return new Field ( _tableName, Fields.Source );
            }
        }

        /// <summary>
        /// RowId is the row-id primary key, and Name and ShortName are indexed; the other columns
        /// are plain strings.
        /// </summary>
        public enum Fields : int
        {
            [FieldEnumAttribute ( FieldType.RowIdPrimaryKey )]
            RowId,
            [FieldEnumAttribute ( FieldType.String, FieldIndex.Indexed )]
            Name,
            [FieldEnumAttribute(FieldType.String, FieldIndex.Indexed)]
            ShortName,
            [FieldEnumAttribute(FieldType.String)]
            Xaml,
            [FieldEnumAttribute(FieldType.String)]
            FlowDoc,
            [FieldEnumAttribute(FieldType.String)]
            CreateClass,
            [FieldEnumAttribute(FieldType.String)]
            Source,
        }
    }
}
