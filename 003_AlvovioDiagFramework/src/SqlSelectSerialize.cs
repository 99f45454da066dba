/*
 * Holds a plain snapshot of a Sql select's state so it can be serialized, and rebuilds a Sql from
 * that snapshot. The constructor copies the table, distinct flag, field lists, joins, order-by,
 * WHERE text, converters and select string out of a Sql. GetSql reverses the copy onto a new Sql
 * and moves any "DISTINCT " field prefix into the distinct flag.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Called through DataGridUpdater to serialize the sql object.
    /// </summary>
    public class SqlSelectSerialize {
        #region Properties

        public string SelectStr {
            get;
            set;
        }

        public string FromTable {
            get;
            set;
        }

        public bool IsDistinct {
            get;
            set;
        }

        public List<string> SelectFields {
            get;
            set;
        }

        public List<string> SelectAllFields {
            get;
            set;
        }

        public List<string> JoinList {
            get;
            set;
        }

        public List<string> OrderByList {
            get;
            set;
        }

        public List<string> FieldsNotDisplayed {
            get;
            set;
        }

        public string WhereClause {
            get;
            set;
        }

        public List<string[]> FieldConverters {
            get;
            set;
        }

        public List<FieldDisplayType> FieldDisplayTypes {
            get;
            set;
        }
        #endregion

        #region Methods

        public SqlSelectSerialize() {

        }

        /// <summary>
        /// FieldList is a newly built list of names, but JoinList, OrderByList, AllFieldList and
        /// FieldConverters are the same list objects the Sql holds, so later changes to the Sql
        /// show up here.
        /// </summary>
        public SqlSelectSerialize(Sql sql) {
            FromTable = sql.TableName;
            IsDistinct = sql.SelectIsDistinct;
            SelectFields = sql.FieldList;
            SelectAllFields = sql.AllFieldList;
            JoinList = sql.JoinList;
            OrderByList = sql.OrderByList;
            WhereClause = sql.Where.Clause;
            FieldConverters = sql.FieldConverters;
            SelectStr = sql.SelectStr;
            FieldDisplayTypes = sql.FieldDisplayTypes;
        }

        public SqlSelectSerialize(Sql sql, List<string> fieldsNotDisplayed) : this(sql) {
            FieldsNotDisplayed = fieldsNotDisplayed;
        }

        /// <summary>
        /// The FieldList setter and the nested Where initializer both append: the fields go after
        /// any already present, and WhereClause goes onto the empty SqlWhere that Init created.
        /// FieldsNotDisplayed and FieldDisplayTypes are not restored.
        /// </summary>
        public Sql GetSql(Db db) { 
            var sql = new Sql(db){
                TableName = FromTable, 
                FieldList = FixFieldsForDistinct(SelectFields),
                AllFieldList = SelectAllFields,
                JoinList = JoinList,
                OrderByList = OrderByList,
                Where = {Clause=WhereClause},
                FieldConverters = FieldConverters,
                SelectStr = SelectStr,
            };
            // This must come after the initializer, because FixFieldsForDistinct runs inside it
            // and may switch IsDistinct on.
            sql.SelectIsDistinct = IsDistinct;
            return sql;
        }

        /// <summary>
        /// Each field that starts with "DISTINCT " has every occurrence of that text removed, so
        /// "DISTINCT t.a" becomes "t.a". The method also sets this object's IsDistinct. It returns
        /// a new list, and the input list is left unchanged.
        /// </summary>
        private List<string> FixFieldsForDistinct(List<string> selectFields) {
            var fields = new List<string>(selectFields);
            var fieldIndex = 0;
            foreach (var field in selectFields) {
                if (field.StartsWith("DISTINCT ")) {
                    fields[fieldIndex] = field.Replace("DISTINCT ", string.Empty);
                    IsDistinct = true;
                }
                ++fieldIndex;
            }
            return fields;
        }
        #endregion
    }
}
