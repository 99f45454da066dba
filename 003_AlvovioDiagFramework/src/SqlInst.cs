using System;
using System.Collections.Generic;
using System.Data;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Provides shorthand methods for queries of the form "SELECT FIELDLIST FROM SQLTABLE + WHERE CLAUSE"
    /// </summary>
    public class SqlInst : SqlBase {
        #region Enumeration: OrderBy

        /// <summary>
        /// Several names share one value, and the code compares values. Ascending, ASC and asc all
        /// behave alike, and any name set to desc sorts descending.
        /// </summary>
        public enum OrderBy {
            defaultOrder = 0,
            asc = 1,
            desc = 2,
            Ascending = asc,
            Descending = desc,
            DESC = desc,
            ASC = asc,
            Asc = asc,
            Desc = desc, ASCENDING = asc,
            LongToShortDeafault = desc
        }

        #endregion

        #region Enumeration: JoinType

        /// <summary>
        /// Defines the types of SQL join statements.
        /// </summary>
        /// <remarks>In joins, the data is only fetched of the rows that satisfy both the criteria. That is, 
        /// if there are columns A,B in 1st table and C,D in the 2nd table, the dataset received could have, for instance, the
        /// columns A,B,C. The criteria is, say, some of the values of D. If it didn't satisfy the criteria then
        /// just A,B are retrieved for a particular row.<para/>
        /// INNER JOIN (or just join) is similar to the above. JOIN, INNER JOIN, CROSS JOIN are all equivalent.<para/>
        /// RIGHT JOIN is where all the rows are retrieved from the parent table whether or not they satisfy the criteria.<para/>
        /// LEFT JOIN is the converse of RIGHT JOIN.<para/>
        /// FULL JOIN combines both LEFT and RIGHT.<para/>
        /// </remarks>
        public enum JoinType {
            /// <summary>
            /// Join, Left, Right and Full must keep the values 0 to 3, because Join(JoinType,
            /// Field, Field) indexes its keyword table by the numeric value. The other names are
            /// aliases of those values.
            /// </summary>
            Join = 0,
            Left,
            Right,
            Full,
            Inner = Join,
            INNER_JOIN = Join,
            DataOnly = Join,
            JOIN = Join,
            InnerJoin = Join,
            LeftOuter = Left, LeftJoin = Left,
            SourceTable = Join,
        }

        #endregion

        #region Enumeration: Keyword

        /// <summary>
        /// Keywords that can be used in SQL statements.
        /// </summary>
        public enum Keyword {
            /// <summary>
            /// The alias names share the value of Distinct, and AddFieldKeyword switches on the
            /// value.
            /// </summary>
            None = 0,
            Distinct,
            Sum,
            DISTINCT = Distinct,
            // 037 RBP_MountState
            DistinctAll = Distinct
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor. Sets up the database and table.
        /// </summary>
        /// <param name="db">Database of interest</param>
        /// <param name="tableName">Table name</param>
        public SqlInst() {
            Init();
        }

        public SqlInst(CommonDb db) : base(db) {
            Init();
        }

        /// <summary>
        /// Only base(db) is called. The table name is set after Init, and Init does not touch
        /// TableName.
        /// </summary>
        public SqlInst(CommonDb db, string tableName)
            : base(db) {
            Init();
            TableName = tableName;
        }

        /// <summary>
        /// Initialize the class variables to default values.
        /// </summary>
        private void Init() {
            // Gives the lists, Where and GroupBy non-null defaults, because StatementSelect, Join
            // and AddOrderBy use them without null checks. FieldsNotDisplayed, FieldConverters and
            // FieldDisplayTypes stay null here.
            SelectStr = "";
            Where = new SqlWhere();
            GroupBy = new SqlGroupBy();
            AllFieldList = new List<string>();
            JoinList = new List<string>();
            OrderByList = new List<string>();
            JoinCustomString = null;
            
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A list of fields in the SELECT clause of the SQl statement returned by @StatementSelect.
        /// </summary>
        public List<string> FieldList {
            // The getter returns a new list of names, so changing that list does not change the
            // query fields. The setter appends the names with no value and never removes existing
            // fields. A null value throws.
            get { return _Fields.ConvertAll(pair => pair.Key); }
            set { _Fields.AddRange(value.ConvertAll(name => new KeyValuePair<string, FieldValue>(name, null))); }
        }

        public List<string> AllFieldList {
            get;
            internal set;
        }

        public List<string> JoinList {
            get;
            internal set;
        }

        public string JoinCustomString {
            get;
            internal set;
        }

        public List<string> OrderByList {
            get;
            internal set;
        }
        /// <summary>
        /// Contains a list of fields that were not returned in the SELECT clause.
        /// </summary>
        public List<string> FieldsNotDisplayed {
            get; internal set;
        }
        /// <summary>
        /// List of the field converters in SqlBase. 
        /// </summary>
        public List<string[]> FieldConverters {
            get; set;
        }
        public List<FieldDisplayType> FieldDisplayTypes {
            get; set;
        }
        #region Read/Write properties

        /// <summary>
        /// Whether the SELECT statement uses DISTINCT.
        /// </summary>
        public bool SelectIsDistinct;

        /// <summary>
        /// Name of the table to query.
        /// </summary>
        public string TableName {
            get;
            internal set;
        }
        /// <summary>
        /// if this string is used, the SqlStatement will be wholly contained by this string.
        /// </summary>
        public string SelectStr {
            get;
            set;
        }

        #endregion

        #region Read-only Properties

        /// <summary>
        /// Statement of the form SELECT FIELD,FIELD,FIELD FROM TABLE WHERE CLAUSE ...GROUP BY
        /// </summary>
        public string StatementSelect {
            get {
                // The keyword text comes from the enum name, giving "Distinct " before the field
                // list.
                string distinct = (SelectIsDistinct) ? string.Format("{0} ", Keyword.Distinct) : string.Empty;
                // A non-empty SelectStr is returned as the whole statement, and fields, joins,
                // where, group by and order are then ignored.
                if (!string.IsNullOrEmpty(SelectStr))
                    return SelectStr;

                if (JoinList.Count == 0) {
                    // Parts are joined with spaces, and empty parts leave extra spaces that SQL
                    // ignores. Example: fields a and b, table t and clause x ='1' give "SELECT a,
                    // b FROM t  WHERE x ='1'  ", followed by any group and order text.
                    return "SELECT " + distinct + Delimit(_Fields) + " FROM " + TableName + (string.IsNullOrEmpty(JoinCustomString) ? " " : " " + JoinCustomString + " ") + Where.ClauseWithWhere + " " + GroupBy.WithGroupBy + " " + GetOrderBy();
                }
                // With joins, the join entries go after the table name, separated by single
                // spaces, before WHERE.
                return "SELECT " + distinct + Delimit(_Fields) + " FROM " + TableName + " " + Delimit(JoinList, " ") + (string.IsNullOrEmpty(JoinCustomString) ? " " : JoinCustomString)  + Where.ClauseWithWhere + " " + GroupBy.WithGroupBy + " " + GetOrderBy();
            }
        }

        /// <summary>
        /// Statement of the form INSERT INTO TABLE (FIELD,FIELD,...) VALUES (VALUE,VALUE,...)
        /// </summary>
        public string StatementInsert {
            get {
                var fields = new VarToSql(TableName, _Fields, false);

                return fields.SqlInsert;
            }
        }

        /// <summary>
        /// Statement of the form 
        /// UPDATE TABLE
        /// SET FIELD=VALUE,FIELD=VALUE,...
        /// WHERE CLAUSE.
        /// 
        /// A subset of the above can be updated by using the SqlUpdateRow class,
        /// same as before: SqlUpdateRow.SqlUpdate + SqlUpdateRow.SqlWhereClauseColumn + ...
        /// <see cref="SqlUpdateRow"/>
        /// </summary>
        public string StatementUpdate {
            get {
                var selectStr = new VarToSql(TableName, _Fields, false);
                // An empty Where adds no WHERE, and the UPDATE then applies to every row of the
                // table.
                return selectStr.SqlUpdate + " " + Where.ClauseWithWhere;
            }
        }

        /// <summary>
        /// Statement of the form DELETE FROM TABLE WHERE CLAUSE.
        /// </summary>
        public string StatementDelete {
            get {
                var selectStr = new VarToSql(TableName, _Fields, false);
                // With an empty Where the DELETE likewise removes every row.
                return selectStr.SqlDelete + " " + Where.ClauseWithWhere;
            }
        }

        public SqlWhere Where {
            get;
            set;
        }

        public SqlGroupBy GroupBy {
            get;
            set;
        }

        #endregion

        #endregion


        #region Private Fields

        /// <summary>
        /// Field names in insertion order, each with an optional value. The keys alone form the
        /// SELECT list, and the whole list is passed to VarToSql and the execute calls.
        /// </summary>
        private readonly List<KeyValuePair<string, FieldValue>> _Fields = new List<KeyValuePair<string, FieldValue>>();

        #endregion

        #region Public Methods

        #region Adding fields

        public void AddField(Field fieldName) {
            AddField(fieldName.DottedName);
        }

        public void AddField(string fieldName) {
            _Fields.Add(new KeyValuePair<string, FieldValue>(fieldName, null));
        }

        public void AddFieldKeyword(Field fieldName, Keyword keyword) {
            AddFieldKeyword(fieldName.DottedName, keyword);
        }

        public void AddFieldKeyword(string fieldName, Keyword keyword) {
            switch (keyword) {
                // Distinct sets a flag for the whole statement, and the field itself is added
                // unchanged.
                case Keyword.Distinct:
                    SelectIsDistinct = true;
                    break;
                case Keyword.Sum:
                    // Sum wraps the name, so "t.qty" becomes "SUM(t.qty)".
                    fieldName = "SUM(" + fieldName + ")";
                    break;
                case Keyword.None:
                    //Do nothing
                    break;
            }

            // Every keyword, None included, still adds the field.
            _Fields.Add(new KeyValuePair<string, FieldValue>(fieldName, null));
        }

        internal void AddField(string fieldName, FieldValue fieldValue) {
            _Fields.Add(new KeyValuePair<string, FieldValue>(fieldName, fieldValue));
        }

        /// <summary>
        /// These overloads key the field by ToString(), whereas AddField(Field) uses DottedName.
        /// </summary>
        public void AddField(Field fieldName, bool fieldValue) {
            AddField(fieldName.ToString(), new FieldValue(fieldValue));
        }

        public void AddField(Field fieldName, DateTime fieldValue) {
            AddField(fieldName.ToString(), new FieldValue(fieldValue));
        }

        public SqlInst AddField(Field fieldName, int fieldValue) {
            AddField(fieldName.ToString(), new FieldValue(fieldValue));
            return this;
        }

        public void AddField(Field fieldName, long fieldValue) {
            AddField(fieldName.ToString(), new FieldValue(fieldValue));
        }

        public SqlInst AddField(Field fieldName, string fieldValue) {
            AddField(fieldName.ToString(), new FieldValue(fieldValue));
            return this;
        }

        public void AddField(Field fieldName, byte[] fieldValue) {
            AddField(fieldName.ToString(), new FieldValue(fieldValue));
        }

        public virtual void AddFields(string[] fieldNames, FieldValue[] fieldValues) {
            if (fieldNames != null && fieldValues != null) {
                // Pairs names and values by index up to the shorter array and ignores the rest, so
                // 3 names and 2 values add 2 fields. If either array is null, nothing is added.
                int loopLimit = Math.Min(fieldNames.Length, fieldValues.Length);
                
                for (int i = 0; i < loopLimit; i++) {
                    AddField(fieldNames[i], fieldValues[i]);
                }
            }
        }

        public virtual void AddFields(string[] fieldNames, string[] fieldValues) {
            if (fieldNames != null && fieldValues != null) {
                // Same pairing rule, with each string wrapped as a string FieldValue.
                int loopLimit = Math.Min(fieldNames.Length, fieldValues.Length);
                for (int i = 0; i < loopLimit; i++) {
                    AddField(fieldNames[i], new FieldValue(fieldValues[i]));
                }
            }
        }

        public SqlInst AddFields(params Field[] fieldNames) {
            // This function is for DISPLAY FIELDS, we need to display displayable fields only
            foreach (Field field in fieldNames) {
                // Every field joins the select list as "TableName.ToString()". Only fields with
                // IsUsedForDisplay also get a FieldDisplayType, and that list is created on first
                // use.
                AddField(field.TableName + "." + field.ToString());
                if (field.IsUsedForDisplay) {
                    if (FieldDisplayTypes == null) {
                        FieldDisplayTypes = new List<FieldDisplayType>();
                    }
                    FieldDisplayTypes.Add(new FieldDisplayType(field));
                }
            }
            return this;
        }

        internal void AddFields(string[] fieldNames) {
            foreach (string fieldName in fieldNames) {
                AddField(fieldName);
            }
        }

        public void AddOrderBy(string orderBy) {
            // Null or empty text adds nothing. Otherwise the text is split into items by
            // SdString.ToList.
            if (!string.IsNullOrEmpty(orderBy)) OrderByList.AddRange(SdString.ToList(orderBy));
        }

        public void AddOrderBy(Field fieldName, OrderBy orderBy = OrderBy.defaultOrder) {
            string op;
            string name = fieldName.TableName + "." + fieldName.ToString();
            // defaultOrder adds the bare name and leaves the direction to the database. asc adds "
            // asc" and any other value adds " desc", so t.c with Descending gives "t.c desc".
            if (orderBy == OrderBy.defaultOrder) {
                op = name;
            }
            else {
                if (orderBy == OrderBy.asc) {
                    op = name + " asc";
                }
                else {
                    op = name + " desc";
                }
            }
            OrderByList.Add(op);
        }

        #endregion

        public void ClearFields() {
            _Fields.Clear();
        }

        public static string EscapeValues(string val) {
            return SqlBase.EscapeValues(val);
        }

        public static IEscapeSql Escape { get { return SqlBase._Escape; } }

        #region Execute Statements

        // related tables in inner join with where and and order by.
        public DataTable ExecuteRows(DbException.Throw throwException, int limit_rows=0) {
            // With Throw.No any exception is swallowed and an empty DataTable is returned.
            if (throwException == DbException.Throw.Yes) {
                return ExecuteRows(StatementSelect);
            }
            try {
                return ExecuteRows(StatementSelect);
            }
            catch (Exception) { }
            return new DataTable();
        }

        /// <summary>
        /// Runs SQL query on the table, returning all fields if none were specified.
        /// </summary>
        /// <returns>Data from table</returns>
        public DataTable ExecuteRows(ExecuteType executeType) {
            return ExecuteRows(StatementSelect);
        }

        public DataTable ExecuteRows(int limit_rows=0) {
return ExecuteRows(StatementSelect);
        }

        /// <summary>
        /// Runs SQL query on the table, returning only the first field.
        /// </summary>
        /// <typeparam name="T">Data type</typeparam>
        /// <returns>Data from table</returns>
        public T ExecuteScalar<T>() {
            return ExecuteScalar<T>(StatementSelect);
        }

        #endregion


        /// <summary>
        /// Items are joined by delim, so ["a","b","c"] gives "a, b, c". An empty list gives "".
        /// </summary>
        public static string Delimit(List<string> strList, string delim = ", ") {
            var str = new System.Text.StringBuilder();

            foreach (string item in strList) {
                if (str.Length > 0) str.Append(delim + item);
                else str.Append(item);
            }

            return str.ToString();
        }

        internal static string Delimit(List<KeyValuePair<string, FieldValue>> strList, string delim = ", ") {
            var str = new System.Text.StringBuilder();

            foreach (KeyValuePair<string, FieldValue> item in strList) {
                if (str.Length > 0) str.Append(delim + item.Key);
                else str.Append(item.Key);
            }

            return str.ToString();
        }

        private string GetOrderBy() {
            // An empty list gives "", so nothing is added to the statement. Otherwise the result
            // is, for example, " ORDER BY t.a, t.b desc".
            var str = Delimit(OrderByList);
            if (string.IsNullOrEmpty(str)) { return ""; }
            return " ORDER BY " + str;
        }

        public long Insert(DbException.Throw throwException = DbException.Throw.Yes) {
            // The insert text is built once and run with the field list. With Throw.No a swallowed
            // error returns 0.
            var fields = new VarToSql(TableName, _Fields, true);
            if (throwException == DbException.Throw.Yes) {
                return ExecuteNonScalarInsert(fields.SqlInsert, _Fields);
            }
            try {
                return ExecuteNonScalarInsert(fields.SqlInsert, _Fields);
            }
            catch (Exception) {
            }
            return 0;
        }

        public void Delete(DbException.Throw throwException = DbException.Throw.Yes) {
            if (throwException == DbException.Throw.Yes) {
                ExecuteNonScalar(StatementDelete);
                return;
            }
            try {
                ExecuteNonScalar(StatementDelete);
            }
            catch (Exception) {
            }
        }

        public void Delete(long rowid) {
            // Replaces any existing Where with a match on rowid, and that clause stays after the
            // call. The id is written as a number, unquoted.
            Where = new SqlWhere(string.Format(" rowid = {0}", rowid)); // See http://www.sqlite.org/c3ref/last_insert_rowid.html
            Delete();
        }

        /// <summary>
        /// Only DbException is caught and turned into false, and other exceptions still propagate.
        /// </summary>
        public bool TryDelete(long rowid) {
            try {
                Delete(rowid);
                return true;
            }
            catch (DbException) {
                return false;
            }
        }

        /// <summary>
        /// Tries to delete the where clause.
        /// </summary>
        /// <returns>true=passed, false=failed</returns>
        public bool TryDelete() {
            try {
                Delete();
                return true;
            }
            catch (DbException) {
                return false;
            }
        }

        /// <summary>
        /// Tries to delete the where clause.
        /// </summary>
        /// <param name="where">Where clause</param>
        /// <returns>true=passed, false=failed</returns>
        public bool TryDelete(SqlWhere where) {
            // The given clause replaces Where and stays on the object after the call.
            Where = where;
            return TryDelete();
        }

        /// <summary>
        /// Queries a table to determine if it is valid
        /// </summary>
        /// <returns>true=good, false=bad</returns>
        public bool IsValidTable() {
            return IsValidTable(TableName);
        }


        /// <summary>
        /// Determines if the SELECT query has returned rows
        /// </summary>
        /// <returns>true=yes, false=no</returns>
        /// <remarks>Used to check if a non empty cube table exists</remarks>
        public bool IsRowsReturned() {
            string strng;
            if (JoinList.Count == 0) {
                // The result is true when count(*) is above 0. Any exception returns false.
                strng = string.Format("SELECT count(*) FROM {0} {1} LIMIT 1", TableName, Where.ClauseWithWhere);
            }
            else {
                // With joins, the count runs over the joined rows filtered by the where clause.
                strng = string.Format("SELECT count(*) FROM {0} {1}{2}{3} LIMIT 1", TableName, Delimit(JoinList, " "), Where.ClauseWithWhere, GetOrderBy());
            }
            try {
                return ExecuteScalar<int>(strng) > 0;
            }
            catch {
                return false;
            }
        }

        public void Join(string joinStr) {
            if(!string.IsNullOrEmpty(joinStr)) JoinList.AddRange(SdString.ToList(joinStr));
        }

        public void Join(JoinType joinType, Field joinField, Field onField) {
            string tb1 = joinField.TableName;
            string col1 = joinField.ToString();
            string tb2 = onField.TableName;
            string col2 = onField.ToString();

            string strng = "JOIN";

            // by value, not by name: LeftJoin names the same value as Left
            if (joinType != JoinType.Join) strng = new[] { "", "LEFT", "RIGHT", "FULL" }[(int)joinType] + " " + strng;

            // Example: Left with joinField orders.id and onField trades.order_id gives "LEFT JOIN
            // orders ON orders.id = trades.order_id". The table joined is always joinField's
            // table.
            JoinList.Add(string.Format("{0} {1} ON {1}.{2} = {3}.{4}",
                                                strng,
                                                tb1,
                                                col1,
                                                tb2,
                                                col2,
                                                strng));
        }

        /// <summary>
        /// If there is no custom join stmt defined, it uses the default joins. Otherwise this custom join statement is used.
        /// For example  "join trades on trades.t_id = orders.orderID and trades.chain_id = orders.chain_id"
        /// </summary>
        /// <param name="joinStmt"></param>
        public void JoinCustom(string joinStmt) {
            // Replaces any earlier custom join. StatementSelect adds this text after the table
            // name, or after the join list, and before WHERE.
            JoinCustomString = joinStmt;
        }

        public int RowCount() {
            string strng;

            int count = 0;
            var selectField = "*";

            // With exactly one field, count(field) counts only rows where that field is not NULL.
            // Otherwise count(*) counts every row.
            if (_Fields.Count == 1) {
                selectField = _Fields[0].Key;
            }

            if (JoinList.Count == 0) {
                strng = string.Format("SELECT count({2}) FROM {0} {1}", TableName, Where.ClauseWithWhere, selectField);
            }
            else {
                strng = string.Format("SELECT count({2}) FROM {0} {1}{3}{4}", TableName, Delimit(JoinList, " "), selectField, Where.ClauseWithWhere, GetOrderBy());
            }
            try {
                // Errors are swallowed and 0 is returned.
                count = ExecuteScalar<int>(strng);
            }
            catch (Exception) {
            }
            return count;
        }

        // Used for transaction interface
        public void TransactionBegin(DbException.Throw throwException = DbException.Throw.Yes) {
            // With Throw.No any exception from starting the transaction is swallowed.
            // TransactionEnd follows the same rule.
            if (throwException == DbException.Throw.Yes) {
                base.TransactionBegin();
                return;
            }
            try {
                base.TransactionBegin();
            }
            catch (Exception) {
            }
        }

        public void TransactionEnd(DbException.Throw throwException = DbException.Throw.Yes) {
            if (throwException == DbException.Throw.Yes) {
                base.TransactionEnd();
                return;
            }
            try {
                base.TransactionEnd();
            }
            catch (Exception) {
            }
        }

        private string _UnionQuery;
        /// <summary>
        /// Adds a query to the Union.
        /// </summary>
        /// <param name="unionSelect"></param>
        public void Union(Sql unionSelect) {
            // A null argument keeps any query stored earlier.
            if (unionSelect != null) {
                _UnionQuery = unionSelect.StatementSelect;
            }
        }

        public void Update(DbException.Throw throwDbException = DbException.Throw.Yes) {
            if (throwDbException == DbException.Throw.Yes) {
                ExecuteNonScalar(StatementUpdate, _Fields);
                return;
            }
            try {
                ExecuteNonScalar(StatementUpdate, _Fields);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// With Throw.No a swallowed error returns -1.
        /// </summary>
        public int UpdateAndCount(DbException.Throw throwDbException = DbException.Throw.Yes) {
            if (throwDbException == DbException.Throw.Yes) {
                return ExecuteNonScalar(StatementUpdate, _Fields);
            }
            try {
                return ExecuteNonScalar(StatementUpdate, _Fields);
            }
            catch (Exception) {
            }
            return -1;
        }

        #endregion
    }
}
