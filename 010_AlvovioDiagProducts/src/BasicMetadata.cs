/*
 * Copies the per-site basic metadata stored in an endpoint console database, and typed
 * basic_metadata XML objects, into the local diagnostic database. BasicMetadata walks the sites
 * from SemSite.GetSites and opens one destination Db per site. It runs all writes for that site
 * inside a single transaction, and the finally block always ends that transaction.
 * BasicMetadataQuery selects every non-deleted basic_metadata row of one ObjectType and flattens
 * each row's XML into one DataTable row. The XmlDataColumn definitions decide which values are
 * read. XmlArray child tables take repeated elements and are keyed by the row's ID.
 * CreateDestTable must run before any row is inserted, and RunQuery(IExecuteRows) keeps that
 * order.
 */
using Alvovio.Diag.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Framework.PS;
using System.Xml.Serialization;
using System.Xml;
using System.Text;

namespace Alvovio.Diag.Products
{
    internal class BasicMetadata
    {
        /// <summary>
        /// Source connection; every select in this class goes through it.
        /// </summary>
        private readonly IEpSql _IEpSql;

        internal BasicMetadata(IEpSql iEpSql)
        {
            _IEpSql = iEpSql;
        }

        /// <summary>
        /// One pass per site. If no sites are returned, nothing is opened or written.
        /// </summary>
        internal void Insert()
        {
            List<SemSite> sites = SemSite.GetSites(_IEpSql);
            foreach (SemSite site in sites)
            {
                // Each site gets its own Db and transaction, so a failure in one site does not
                // undo rows already written for earlier sites.
                Insert(site);
            }
        }

        private void Insert(SemSite semSite)
        {
            using (Db base_sdb = Help.Globals.UserSdb.Current.OpenDb())
            {
                Db dest_sdb = base_sdb;
                // Any exception goes to the user and to the log in the same Db, and the
                // transaction is still ended in finally.
                try
                {
                    // The transaction starts before any collector writes, so the collectors and
                    // the XAML query list all share it.
                    Sql.TransactionBegin(dest_sdb);
                    XmlDocument xmldoc = new XmlDocument();
                    string xml = new BasicMetadataContent(_IEpSql).GetContent(semSite);
                    // The content must parse as XML. A parse failure jumps to the catch and skips
                    // every collector below for this site.
                    xmldoc.LoadXml(xml);

                    //CR70394 Collect SEPM client cgp data in tblClientGroupPolicy09
                    SEPM_ClientGroupPolicy.Collect(_IEpSql, dest_sdb);
                    SEPM_LogRetention.Collect(_IEpSql, dest_sdb);
                    // Loads a query list from the named script resource and runs it from the
                    // source into the same destination Db.
                    DbQueryList querylist = DbQueryList.LoadFromXaml("EPConsole", "Alvovio.Diag.Products.Scripts.PSQueries.EPConsolePS_SEPM_XmlObjects.xaml");
                    querylist.RunQueries(_IEpSql, dest_sdb);
                    TableSemDatabase.AddDbTypes(dest_sdb);
                }
                catch (Exception e)
                {
                    e.ReportToUser();
                    e.ReportTo(Help.ReportException.To.Log, dest_sdb);
                }
                finally
                {
                    // dest_sdb is the Db from the using block, so the transaction is ended before
                    // the Db is disposed.
                    if (dest_sdb != null) Sql.TransactionEnd(dest_sdb);
                }
            }
        }
    }

    internal class BasicMetadataContent
    {
        private readonly IEpSql _IEpSql;

        internal BasicMetadataContent(IEpSql iEpSql)
        {
            _IEpSql = iEpSql;
        }

        /// <summary>
        /// Returns an empty string for a null site. Otherwise it returns the first column of the
        /// first row, which is the site's content converted to XML text.
        /// </summary>
        internal string GetContent(SemSite semSite)
        {
            if (semSite == null)
                return string.Empty;

            var sql = CreateSql(semSite);
            DataTable dt = _IEpSql.ExecuteRows(sql);

            return dt.Rows[0].ItemArray[0].ToString();
        }

        private string CreateSql(SemSite semSite)
        {
            // A null Id becomes an empty string, and single quotes are doubled so the value stays
            // inside the SQL literal. For example, a'b becomes a''b. The two dialects differ only
            // in the binary type that content passes through before the xml conversion.
            string id = (semSite.Id ?? "").Replace("'", "''");
            if (!_IEpSql.IsSqlServer)
                return string.Format("select convert(xml, convert(LONG BINARY, content)) from BASIC_METADATA WHERE ID = '{0}'", id);
            else
                return string.Format("select convert(xml, convert(varbinary(max), content)) xmlschema from basic_metadata WHERE ID = '{0}'", id);
        }
    }

    [System.Windows.Markup.ContentProperty("DataColumns")]
    public class BasicMetadataQuery : DbQuery
    {
        /// <summary>
        /// One basic_metadata row: ID, name, the ObjectType it was queried for, its XML text, and
        /// the owner when CollectOwner is set.
        /// </summary>
        internal class Metadata
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
            public string Xml { get; set; }
            public object XmlObject { get; set; }
            public string Owner { get; set; }
            public bool Processing { get; set; }
        }

        /// <summary>
        /// Matched against the [type] column, with quotes doubled before it goes into the SQL.
        /// </summary>
        public string ObjectType { get; set; }
        /// <summary>
        /// Name of an extra int column holding the LockedIf count. Null or empty adds no column.
        /// </summary>
        public string AddUnlockCountColumn { get; set; }
        /// <summary>
        /// When true, owner is selected as the fourth column and stored at column index 2.
        /// </summary>
        public bool CollectOwner { get; set; }

        /// <summary>
        /// Order matters: each data column's position in the table follows its place in this list.
        /// </summary>
        private List<XmlDataColumn> _DataColumns = new List<XmlDataColumn>();
        public List<XmlDataColumn> DataColumns { get { return _DataColumns; } }
        private List<XmlArray> _Arrays = new List<XmlArray>();
        public List<XmlArray> Arrays { get { return _Arrays; } }

        /// <summary>
        /// Rebuilt by CreateDestTable on every RunQuery. Rows are appended by InsertDestTableRow.
        /// </summary>
        DataTable _DataTable;

        /// <summary>
        /// Requires an IEpSql source, or it throws ArgumentException. The returned list holds every
        /// selected row, including rows whose XML later failed to parse and so got no table row.
        /// </summary>
        internal List<Metadata> RunQuery(IExecuteRows source_db)
        {
            List<Metadata> moml = new List<Metadata>();// Metadata Object Model list

            IEpSql iEpSql = source_db as IEpSql;
            if (iEpSql == null)
                throw new ArgumentException("Must supply an IEpSql for the source DB of a BasicMetadataQuery.");

            // Fills placeholder {1}. With CollectOwner set, the select reads "... xmlschema ,
            // owner FROM ...".
            string owner = CollectOwner ? ", owner" : "";
            string objectType = (ObjectType ?? "").Replace("'", "''");
            string commandText = iEpSql.IsSqlServer ? string.Format("SELECT id, name, CONVERT(xml, CONVERT(VARBINARY(MAX), content)) xmlschema {1} FROM basic_metadata WHERE [type] = '{0}' AND DELETED = 0", objectType, owner) :
                                                          string.Format("SELECT id, name, CONVERT(xml, CONVERT(LONG BINARY, content)) xmlschema {1} FROM basic_metadata WHERE [type] = '{0}' AND DELETED = 0", objectType, owner);
            // The table must exist before the loop, because InsertDestTableRow writes into it and
            // into the array tables.
            CreateDestTable();

            DataTable dt = iEpSql.ExecuteRows(commandText);

            foreach (DataRow row in dt.Rows)
            {
                Metadata metadata = new Metadata
                {
                    Id = (row[0] ?? "").ToString(),
                    Name = (row[1] ?? "").ToString(),
                    Type = ObjectType,
                    Xml = (row[2] ?? "").ToString(),
                    Owner = CollectOwner ? (row[3] ?? "").ToString() : "",
                };
                moml.Add(metadata);

                InsertDestTableRow(metadata);
            }
            return moml;
        }

        /// <summary>
        /// Fills the tables from the source, empties any existing destination table of the same
        /// name, and inserts the rows. Each XmlArray then does the same with its own table.
        /// </summary>
        protected override void RunQuery(IExecuteRows source_db, Db destination_db)
        {
            RunQuery(source_db);

            if (destination_db.IsValidTable(_DataTable.TableName))
                Sql.DeleteRows(destination_db, _DataTable.TableName);
            _DataTable.Insert(destination_db);

            Arrays.ForEach(array => array.Insert(destination_db));
        }

        /// <summary>
        /// Layout is ID, Name, optional Owner, then one column per data column (named by Name, or
        /// by Attribute when Name is null), then the optional unlock count. For example, with no
        /// owner, two data columns and AddUnlockCountColumn "U", the columns are ID, Name, c1, c2,
        /// U, with U at index 4.
        /// </summary>
        private void CreateDestTable()
        {
            _DataTable = new DataTable(this.DestTableName);
            _DataTable.Columns.Add(new DataColumn("ID", typeof(string)));
            _DataTable.Columns.Add(new DataColumn("Name", typeof(string)));

            if (CollectOwner)
                _DataTable.Columns.Add(new DataColumn("Owner", typeof(string)));

            foreach (XmlDataColumn column in this.DataColumns)
            {
                _DataTable.Columns.Add(new DataColumn(column.Name ?? column.Attribute, typeof(string)));
            }

            if (!string.IsNullOrEmpty(AddUnlockCountColumn))
                _DataTable.Columns.Add(new DataColumn(AddUnlockCountColumn, typeof(int)));

            _Arrays.ForEach(array => array.CreateDestTable());
        }

        /// <summary>
        /// ID, Name and Owner are set first. The row is added only if the XML loads and every
        /// column step succeeds; otherwise the error is logged and neither this row nor its array
        /// rows are kept.
        /// </summary>
        private void InsertDestTableRow(Metadata metadata)
        {
            DataRow row = _DataTable.NewRow();

            row[0] = metadata.Id;
            row[1] = metadata.Name;
            if (CollectOwner)
                row[2] = metadata.Owner;

            try
            {
                System.Xml.XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(metadata.Xml);

                // Data columns with a null LockedIf never add to this count.
                int lockedCount = 0;
                // Starts just after ID, Name and the optional Owner, matching the layout built by
                // CreateDestTable.
                int i = CollectOwner ? 3 : 2;
                foreach (XmlDataColumn column in this.DataColumns)
                {
                    string default_value = GetXmlData(column, xmldoc);
                    row[i] = default_value;
                    // A column with a LockedIf value adds to the count when the data read differs
                    // from that value.
                    if (column.LockedIf != null && default_value != column.LockedIf)
                        lockedCount++;
                    i++;
                }

                if (!string.IsNullOrEmpty(AddUnlockCountColumn))
                {
                    // i now points one past the last data column, where the unlock count column
                    // was created.
                    row[i] = lockedCount;
                    i++;
                }

                _DataTable.Rows.Add(row);

                // Array rows are keyed by this row's ID and are only written once the main row has
                // been added.
                _Arrays.ForEach(array => array.InsertDestTableRows(metadata.Id, xmldoc));

            }
            catch (Exception e)
            {
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, e.ToString());
            }
        }

        /// <summary>
        /// First climbs to the FindAncestor element, or returns Default if none is found. With both
        /// ArrayDelimiter and Path set, it joins the value of every node matching Path with the
        /// delimiter. Otherwise it reads the single node at Path, or the start node itself when
        /// Path is empty. Leading slashes are trimmed, so "/a/b" is searched as "a/b" relative to
        /// the node. A missing node or attribute throws inside GetNodeValue, and the catch turns
        /// that into Default.
        /// </summary>
        internal static string GetXmlData(XmlDataColumn column, XmlNode node)
        {
            string value;
            try
            {
                node = FindAncestor(node, column.FindAncestor);
                if (node != null)
                {
                    if (!string.IsNullOrEmpty(column.ArrayDelimiter) && !string.IsNullOrEmpty(column.Path))
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (XmlNode n in node.SelectNodes(column.Path.TrimStart('/')))
                        {
                            sb.AppendDelimited(GetNodeValue(n, column) ?? "", column.ArrayDelimiter);

                        }
                        value = sb.ToString();
                    }
                    else
                    {
                        XmlNode n = node;
                        if (!string.IsNullOrEmpty(column.Path))
                            n = node.SelectSingleNode(column.Path.TrimStart('/'));
                        value = GetNodeValue(n, column);
                    }
                }
                else
                    value = column.Default;
            }
            catch
            {
                value = column.Default;
            }
            return value;
        }

        /// <summary>
        /// Returns the named attribute's value when Attribute is set, otherwise the node's inner
        /// text. A null node or missing attribute throws here and is left for GetXmlData to turn
        /// into Default.
        /// </summary>
        internal static string GetNodeValue(XmlNode node, XmlDataColumn column)
        {
            return !string.IsNullOrEmpty(column.Attribute) ?
                (node.Attributes[column.Attribute]).Value ?? column.Default :
                node.InnerText;
        }

        /// <summary>
        /// The start node itself counts as a match. A null name returns the node unchanged.
        /// Climbing past the root yields null.
        /// </summary>
        private static XmlNode FindAncestor(XmlNode node, string ancestor_name)
        {
            if (ancestor_name != null)
                while (node != null && node.Name != ancestor_name)
                    node = node.ParentNode;
            return node;
        }
    }

    //For overall column definition, please refer to method XMlArray.CreateDestTable and XMLArray.InsertDestTableRows
    public class XmlDataColumn
    {
        /// <summary>
        /// Element name to climb up to before Path is applied.
        /// </summary>
        public string FindAncestor { get; set; }
        /// <summary>
        /// Read relative to the current node after leading slashes are trimmed.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// When set, the attribute's value is read instead of inner text. It also names the column
        /// when Name is null.
        /// </summary>
        public string Attribute { get; set; }

        /// <summary>
        /// Specifies the column name to be used. 
        /// NOTE: Either Name or Attribute must be specified - not both
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Returned when the ancestor or node is missing or reading fails.
        /// </summary>
        public string Default { get; set; }
        /// <summary>
        /// A value read that differs from this counts toward the parent query's unlock count.
        /// </summary>
        public string LockedIf { get; set; }

        /// <summary>
        /// If specified then the value will be an array with the specified array delimiter
        /// </summary>
        public string ArrayDelimiter { get; set; }
    }

    [System.Windows.Markup.ContentProperty("DataColumns")]
    public class XmlArray
    {
        /// <summary>
        /// Searched from the document root for every row document.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// When set, each element matched by Path contributes all of its descendants with this tag
        /// as rows. When empty, the matched nodes themselves become rows.
        /// </summary>
        public string TagName { get; set; }
        public string DestTableName { get; set; }
        /// <summary>
        /// Name of the first column, which holds the owning row's ID. Defaults to "FK".
        /// </summary>
        public string ForeignKeyName { get; set; }

        private List<XmlDataColumn> _DataColumns = new List<XmlDataColumn>();
        public List<XmlDataColumn> DataColumns { get { return _DataColumns; } }

        DataTable _DataTable;

        #region Create and insert
        /// <summary>
        /// Column 0 is the foreign key, followed by one string column per data column, named as in
        /// BasicMetadataQuery.
        /// </summary>
        internal void CreateDestTable()
        {
            _DataTable = new DataTable(this.DestTableName);
            _DataTable.Columns.Add(new DataColumn(ForeignKeyName ?? "FK", typeof(string)));

            foreach (XmlDataColumn column in this.DataColumns)
            {
                _DataTable.Columns.Add(new DataColumn(column.Name ?? column.Attribute, typeof(string)));
            }
        }

        /// <summary>
        /// Replaces the previous contents of the destination table with the rows gathered in this
        /// run.
        /// </summary>
        internal void Insert(Db db)
        {
            if (db.IsValidTable(_DataTable.TableName))
                Sql.DeleteRows(db, _DataTable.TableName);
            _DataTable.Insert(db);
        }

        /// <summary>
        /// Any exception is logged and ends processing for this document, and rows already added
        /// stay in the table.
        /// </summary>
        internal void InsertDestTableRows(string foreign_key, XmlDocument xmldoc)
        {
            try
            {
                XmlNodeList node_list = xmldoc.SelectNodes(Path);
                if (!string.IsNullOrEmpty(TagName))
                {
                    foreach (XmlNode n in node_list)
                    {
                        if (n is XmlElement)
                        {
                            // GetElementsByTagName matches descendants at any depth, not only
                            // direct children.
                            XmlNodeList nl = ((XmlElement)n).GetElementsByTagName(TagName);
                            ProcessNodes(foreign_key, nl);
                        }
                    }
                }
                else
                    ProcessNodes(foreign_key, node_list);
            }
            catch (Exception e)
            {
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, e.ToString());
            }
        }

        /// <summary>
        /// One row per node. Each value comes from GetXmlData, so a column that cannot be read
        /// holds its Default instead of failing the row.
        /// </summary>
        private void ProcessNodes(string foreign_key, XmlNodeList nodes)
        {
            if (nodes != null)
                foreach (XmlNode n in nodes)
                {
                    DataRow row = _DataTable.NewRow();
                    row[0] = foreign_key;
                    int i = 1;
                    foreach (XmlDataColumn column in this.DataColumns)
                    {
                        row[i] = BasicMetadataQuery.GetXmlData(column, n);
                        i++;
                    }
                    _DataTable.Rows.Add(row);
                }
        }

        private string GetPath(XmlDataColumn column)
        {
            return column.Path != null ?
                string.Format("{0}/{1}/@{2}", Path, column.Path.TrimStart('/'), column.Attribute) :
                string.Format("{0}/@{1}", Path, column.Attribute);
        }
        #endregion
    }
}
