/*
 * Defines text spans that can be translated and tabular data sources for the document model.
 * SpanBase translations come from the current user's language database, which is opened on every
 * read of TranslatedText. FixedDataSource keeps columns and rows in arrays. DbDataSource
 * subclasses run a query or read a whole table once, cache the DataTable, and return columns and
 * rows from it. MergeData combines data from another source of the same kind. GetChildElements
 * overrides also return Element objects stored inside cells, so a walk of the document reaches
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mime;
using System.Xml;
using System.Xml.Serialization;

using Ionic.Zip;


using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;


namespace Alvovio.Diag.Framework.PsDoc
{
    [Serializable, XmlInclude(typeof(Span)), XmlInclude(typeof(Url)), XmlInclude(typeof(SectionLink))]
    public abstract class SpanBase : TextElement
    {
        /// <summary>
        /// This backing value is never changed, because the property setter ignores what it is
        /// given.
        /// </summary>
        private string _PreserveWhitespace = "preserve";

        /// <summary>
        /// Serialized as the standard xml:space attribute, so every span is written with
        /// xml:space="preserve" and keeps its whitespace.
        /// </summary>
        [XmlAttribute("space", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string PreserveWhitespace { get { return _PreserveWhitespace; } set { /* no-op, we want this internal for now */ } }

        public virtual string Text { get; set; }
        public Translate Translate { get; set; }
        public FontStyle Style { get; set; }

        /// <summary>
        /// Null Text gives null, and Translate.No returns Text unchanged. Otherwise the language
        /// database is opened for this single lookup, and Text is returned if the translation comes
        /// back null or empty. ToString goes through this path as well, so each call can open the
        /// database.
        /// </summary>
        public string TranslatedText
        {
            get
            {
                if (Text == null) return null;
                if (Translate == Translate.No) return Text;

                using (var lang = Help.Globals.UserSdb.Current.Sdb.OpenDbLang())
                {
                    string temp = Text.Translate(lang);
                    return (String.IsNullOrEmpty(temp) ? Text : temp);
                }
            }
        }

        public static bool IsNullOrEmpty(SpanBase s)
        {
            return (s == null || String.IsNullOrEmpty(s.Text));
        }

        public override string ToString()
        {
            return TranslatedText;
        }

        public static string TranslateSpan(SpanBase span)
        {
            if (span == null) return null;

            return span.TranslatedText;
        }

        /// <summary>
        /// Lets a plain string be assigned wherever a SpanBase is expected; for example, Title =
        /// "Summary" creates a Span marked for translation.
        /// </summary>
        public static implicit operator SpanBase(string text)
        {
            return new Span(text, Translate.Yes);
        }

        /// <summary>
        /// The internal constructor means only types in this assembly can derive from SpanBase.
        /// </summary>
        internal SpanBase() { }
    }

    public sealed class DataSourceColumn : SpanBase
    {
        private Translate? _TranslateCellsInColumn;

        public DataSourceColumn() { }

        public DataSourceColumn(string text, Translate translate = Translate.Yes)
        {
            this.Text = text;
            this.Translate = translate;
        }

        /// <summary>
        /// An explicitly set value takes precedence; while none has been set, the value is worked
        /// out from Text on every read.
        /// </summary>
        public Translate TranslateCellsInColumn
        {
            get
            {
                return _TranslateCellsInColumn ?? DetectDefaultCellTranslation();
            }
            set
            {
                _TranslateCellsInColumn = value;
            }
        }

        /// <summary>
        /// A null Text is treated as empty, which gives Translate.No.
        /// </summary>
        private Translate DetectDefaultCellTranslation()
        {
            // For now, we're just guessing this based on whether
            // the column name ends in "_LTHD" or not, which is our
            // way to specify a literal column name string that
            // should still be translated.
            return (Text ?? "").EndsWith("_LTHD") ? Translate.Yes : Translate.No;
        }
    }

    [Serializable]
    public sealed class FixedDataSource : DataSource
    {
        public FixedDataSource() { }

        /// <summary>
        /// Copies the column array and each row array, so later changes to the caller's arrays do
        /// not affect this source. The objects inside the arrays are still shared.
        /// </summary>
        public FixedDataSource(DataSourceColumn[] columns, params object[][] rows)
        {
            FixedColumns = CloneArray(columns);
            FixedRows = Clone2dArray(rows);
        }

        public DataSourceColumn[] FixedColumns { get; set; }
        public object[][] FixedRows { get; set; }

        public override IEnumerable<DataSourceColumn> Columns
        {
            get { return FixedColumns; }
        }

        public override IEnumerable<IEnumerable<object>> Rows
        {
            get { return FixedRows; }
        }

        /// <summary>
        /// Works only with another FixedDataSource and appends its rows that have no equal row
        /// here. For example, own rows [1,"a"] and incoming rows [1,"a"],[2,"b"] give
        /// [1,"a"],[2,"b"]. Columns are not merged, and duplicate rows within the incoming set are
        /// all kept.
        /// </summary>
        internal override void MergeData(DataSource dataSource)
        {
            FixedDataSource ds = dataSource as FixedDataSource;
            if (ds == null) return;

            object[][] itemsToMerge = ItemsToMerge(ds);

            if (itemsToMerge.Length == 0)
                return;

            FixedRows = Add2dArray(FixedRows, itemsToMerge);
        }

        /// <summary>
        /// Compares every incoming row with every existing row, checking against the rows as they
        /// were before the merge.
        /// </summary>
        private object[][] ItemsToMerge(FixedDataSource ds)
        {
            List<Object> itemsToMerge = new List<Object>();

            bool foundMatch;
            foreach (object[] item in ds.FixedRows)
            {
                foundMatch = false;
                foreach (object[] row in FixedRows)
                {
                    if (AreEqual(item, row))
                    {
                        foundMatch = true;
                        break;
                    }
                }

                if (!foundMatch)
                    itemsToMerge.Add(item);
            }

            return CloneList(itemsToMerge);
        }

        /// <summary>
        /// Compares cell by cell using Equals over row1's length; two null cells count as equal.
        /// </summary>
        private bool AreEqual(object[] row1, object[] row2)
        {
            for (Int32 i = 0; i < row1.Length; i++)
            {
                var value1 = row1[i];
                var value2 = row2[i];

                if (value1 == null && value2 == null)
                    continue;

                if (value1 == null || value2 == null)
                    return false;

                if (!value1.Equals(value2))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each element in the list is an object[] row, so Array.Copy can store it in the jagged
        /// array; only the row references are copied.
        /// </summary>
        private object[][] CloneList(List<Object> list)
        {
            object[][] tempArray = new object[list.Count][];
            Array.Copy(list.ToArray(), tempArray, list.Count);
            return tempArray;
        }

        /// <summary>
        /// After the base children, scans every cell and yields those that are Element instances,
        /// skipping null rows and null cells.
        /// </summary>
        public override IEnumerable<Element> GetChildElements()
        {
            foreach (var child in base.GetChildElements())
                yield return child;

            if (this.Rows != null)
                foreach (var resultRow in this.Rows)
                    if (resultRow != null)
                        foreach (object obj in resultRow)
                            if (obj != null)
                            {
                                Element element = obj as Element;

                                if (element != null)
                                    yield return element;
                            }
        }

        private T[] CloneArray<T>(T[] source)
        {
            if (source == null) return null;

            var result = new T[source.Length];
            Array.Copy(source, result, source.Length);
            return result;
        }

        private T[][] Clone2dArray<T>(T[][] source)
        {
            if (source == null) return null;

            var result = new T[source.Length][];
            for (int i = 0; i < source.Length; i++)
                result[i] = CloneArray(source[i]);
            return result;
        }

        /// <summary>
        /// Builds a new array of length source plus add, with clones of the source rows followed by
        /// clones of the added rows. A null source returns null.
        /// </summary>
        private T[][] Add2dArray<T>(T[][] source, T[][] add)
        {
            if (source == null) return null;

            int length = source.Length + add.Length;

            T[][] result = new T[length][];
            Int32 iteratorIndex;

            for (iteratorIndex = 0; iteratorIndex < source.Length; iteratorIndex++)
                result[iteratorIndex] = CloneArray(source[iteratorIndex]);

            Int32 addIndex = 0;
            for (; iteratorIndex < length; iteratorIndex++)
                result[iteratorIndex] = CloneArray(add[addIndex++]);

            return result;
        }
    }

    [Serializable]
    public abstract class DbDataSource : DataSource
    {
        /// <summary>
        /// Cached result of the abstract Populate, filled on first access to Columns or Rows.
        /// </summary>
        protected DataTable DataTable;

        [XmlIgnore]
        public DbFile DbFile { get; set; }

        protected abstract DataTable Populate(Db db);

        /// <summary>
        /// Name of the table that MergeData reads from the other source's database.
        /// </summary>
        public string MergeTable { get; set; }

        internal DbDataSource() { }

        public string AutoTranslateColumnHeaderPrefix { get; set; }

        /// <summary>
        /// Each column name is first passed through MapColumnName, then may be wrapped for
        /// automatic translation.
        /// </summary>
        public override IEnumerable<DataSourceColumn> Columns
        {
            get
            {
                if (Populate())
                {
                    foreach (DataColumn column in DataTable.Columns)
                    {
                        string columnName = MapColumnName(column.ColumnName);

                        // If an automatic lt prefix string is specified, then automatically translate the column content in some cases.
                        // This allows source files to remove all lt values for each and every column that has a common prefix. It
                        // also allows the later translation to be found without us having to modify the column values themselves,
                        // which in turn makes debugging with SQL controls easier.

                        if (AutoTranslateColumnHeaderPrefix != null && !columnName.StartsWith("| ") && !columnName.EndsWith("_LT"))
                        {
                            // With prefix "Rep_" and column "Speed", the key "Rep_Speed_LT" is
                            // passed to LtString.FormatOption together with "Speed". Names
                            // starting with "| " or already ending in "_LT" are skipped.
                            columnName = LtString.FormatOption(AutoTranslateColumnHeaderPrefix + columnName + "_LT", columnName);
                        }

                        yield return new DataSourceColumn(columnName);
                    }
                }
            }
        }

        /// <summary>
        /// SetSortOrder runs before every enumeration, and rows are read through DefaultView, so
        /// the view's sort order decides the row order. Each row's cells are yielded lazily in
        /// column order.
        /// </summary>
        public override IEnumerable<IEnumerable<object>> Rows
        {
            get
            {
                if (Populate())
                {
                    SetSortOrder();
                    foreach (DataRowView rowView in DataTable.DefaultView)
                    {
                        yield return EnumerateCells(rowView.Row);
                    }
                }
            }
        }

        private IEnumerable<object> EnumerateCells(DataRow row)
        {
            int ncolumns = row.Table.Columns.Count;
            for (int i = 0; i < ncolumns; i++)
            {
                yield return row[i];
            }
        }

        /// <summary>
        /// The database is opened only while the cache is empty. A null result from Populate(db) is
        /// not cached, so the query runs again on the next access.
        /// </summary>
        private bool Populate()
        {
            if (DataTable == null)
            {
                using (var db = Help.Globals.UserSdb.Current.Sdb.OpenDb())
                    DataTable = Populate(db);
            }

            return DataTable != null;
        }

        protected virtual void SetSortOrder()
        {
        }

        protected virtual string MapColumnName(string name)
        {
            return name;
        }

        /// <summary>
        /// Reads all rows of the other source's MergeTable from its DbFile, names the resulting
        /// table after MergeTable, and inserts it through a connection to this source's DbFile. The
        /// cached DataTable is left as it is.
        /// </summary>
        internal override void MergeData(DataSource dataSource)
        {
            DbDataSource ds = dataSource as DbDataSource;
            if (ds == null) return;

            DataTable dt;
            using (var db = ds.DbFile.OpenDb())
            {
                var command = new Sql(db) { SelectStr = String.Format("Select * from {0}", ds.MergeTable) };
                dt = command.ExecuteRows();
                dt.TableName = ds.MergeTable;
            }

            using (var db = DbFile.OpenDb())
            {
               dt.Insert(db);
            }
        }
    }

    [Serializable]
    public sealed class SqlDataSource : DbDataSource
    {
        public string Sql { get; set; }

        /// <summary>
        /// An empty Sql gives null, so the source shows no columns or rows.
        /// </summary>
        protected override DataTable Populate(Db db)
        {
            if (String.IsNullOrEmpty(Sql)) return null;

            using (var cmd = new SqlInst(db) { SelectStr = Sql })
                return cmd.ExecuteRows();
        }
    }

    [Serializable]
    public sealed class SqlDataSourceWithSectionLinks : DbDataSource
    {
        public string Sql { get; set; }
        public Int32 SectionIdColumn { get; set; }

        /// <summary>
        /// Copies the query result into a table where the section id column is typed as object, so
        /// it can hold a SectionLink. Each cell is then replaced by a numeric SectionLink built
        /// from its text; for example, 12 becomes SectionLink("12"), and null becomes an empty
        /// string. Any exception returns the unconverted result instead.
        /// </summary>
        protected override DataTable Populate(Db db)
        {
            if (String.IsNullOrEmpty(Sql)) return null;

            using (var cmd = new SqlInst(db) { SelectStr = Sql })
            {
                DataTable templateDataTable = cmd.ExecuteRows();

                try
                {
                    DataTable resultDataTable = new DataTable();

                    Int32 columnIndex = 0;
                    foreach (DataColumn column in templateDataTable.Columns)
                    {
                        Type newColumnType = (columnIndex == SectionIdColumn ? typeof(object) : column.DataType);
                        resultDataTable.Columns.Add(new DataColumn(column.ColumnName, newColumnType));
                        columnIndex++;
                    }

                    foreach (DataRow row in templateDataTable.Rows)
                    {
                        DataRow newRow = resultDataTable.NewRow();
                        newRow.ItemArray = row.ItemArray;

                        var sectionIdsNum = (newRow[SectionIdColumn] ?? "").ToString();
                        newRow[SectionIdColumn] = new SectionLink(sectionIdsNum) { Format = SectionLink.FormatType.Numeric };

                        resultDataTable.Rows.Add(newRow);
                    }

                    // This descending sort is replaced by SetSortOrder whenever Rows is
                    // enumerated.
                    resultDataTable.DefaultView.Sort = templateDataTable.Columns[SectionIdColumn].ColumnName + " DESC";

                    return resultDataTable;
                }
                catch
                {
                    // If anything went wrong, just use the standard one.
                }

                return templateDataTable;
            }
        }

        /// <summary>
        /// The second assignment overwrites the first, so the view ends up sorted ascending on the
        /// section id column.
        /// </summary>
        protected override void SetSortOrder()
        {
            try
            {
                DataTable.DefaultView.Sort = DataTable.Columns[SectionIdColumn].ColumnName + " DESC";

                DataTable.DefaultView.Sort = DataTable.Columns[SectionIdColumn].ColumnName + " ASC";
            }
            catch
            {
                // Ignore - do not sort.
            }
        }

        /// <summary>
        /// Yields the SectionLink objects that Populate put into the cells, so they are reached as
        /// document elements.
        /// </summary>
        public override IEnumerable<Element> GetChildElements()
        {
            foreach (var child in base.GetChildElements())
                yield return child;

            if (this.Rows != null)
                foreach (var resultRow in this.Rows)
                    if (resultRow != null)
                        foreach (object obj in resultRow)
                            if (obj != null)
                            {
                                Element element = obj as Element;

                                if (element != null)
                                    yield return element;
                            }
        }
    }

    public class StringPair
    {
        /// <summary>
        /// Key and value pair used to serialize ColumnMap.
        /// </summary>
        public string Key { get; set; }
        public string Value { get; set; }
    }

    [Serializable]
    public sealed class TableDataSource : DbDataSource
    {
        public string TableName { get; set; }

        [XmlIgnore]
        public Dictionary<string, string> ColumnMap { get; set; }

        /// <summary>
        /// XmlSerializer cannot serialize a Dictionary, so the map is exposed as an array of pairs.
        /// When the array is read back, a later duplicate key overwrites an earlier one.
        /// </summary>
        public StringPair[] SerializedColumnMap
        {
            get
            {
                return ColumnMap == null ? null :
                    ColumnMap.ToList().ConvertAll<StringPair>(kvp => new StringPair { Key = kvp.Key, Value = kvp.Value }).ToArray();
            }
            set
            {
                if (value == null)
                {
                    ColumnMap = null;
                }
                else
                {
                    ColumnMap = new Dictionary<string, string>();
                    foreach (StringPair pair in value)
                        ColumnMap[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Reads every column and row of TableName; an empty name gives null.
        /// </summary>
        protected override DataTable Populate(Db db)
        {
            if (String.IsNullOrEmpty(TableName)) return null;

            using (var cmd = new SqlInst(db) { SelectStr = "SELECT * FROM " + TableName })
                return cmd.ExecuteRows();
        }

        /// <summary>
        /// Names without an entry in ColumnMap, or all names when the map is null, are returned
        /// unchanged.
        /// </summary>
        protected override string MapColumnName(string name)
        {
            string result;
            if (ColumnMap != null && ColumnMap.TryGetValue(name, out result))
            {
                return result;
            }
            return name;
        }
    }
}
