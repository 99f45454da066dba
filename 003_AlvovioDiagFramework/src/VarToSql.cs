using System;
using System.Collections.Generic;
using System.Text;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Description:    Convert a tables fields into a delimited SQL insert/update/delete statement
    /// </summary>
    public class VarToSql
    {
        // This is the table name
        private string m_tableName;

        // This is the sql Insert Statment
        private StringBuilder _SqlInsert;
        // This is the sql Update Statment
        private StringBuilder _SqlUpdate;
        // This is the sql Delete Statment
        private StringBuilder _SqlDelete;

        // This is the sql field list to be inserted and updated. 
        private List<KeyValuePair<string,string>> _SqlFieldList = new List<KeyValuePair<string, string>>();
        // The is the list of fieldnames
        private List<string> _SqlFieldNameList;

        // Generate next Param Field Name    
        private static string NextParamName( ref int index)
        {
            // Pre-increment starts names at P1. Three non-null fields get P1, P2 and P3.
            ++index;
            return "P" + index;
        }

        // constructor: 
        public VarToSql(string tableName, List<KeyValuePair<string,FieldValue>> fields, bool isInsertStmt=false)
        {
            // Set the table name
            m_tableName = tableName;

            // Create the Sql field and value list
            int index = 0;               
            // Field order fixes both the column order and the parameter numbering. A null field
            // takes no number: a, null b, c give @P1, NULL, @P2.
            foreach (KeyValuePair<string,FieldValue> kv in fields)
            {
                FieldValue field = kv.Value;
                if (field != null)
                {
                    // Writes the name onto the caller's FieldValue, so parameters must be bound
                    // with these names. A second VarToSql over the same fields renumbers them.
                    field.ParamName = NextParamName(ref index);
                    _SqlFieldList.Add(new KeyValuePair<string, string>(kv.Key, "@" + field.ParamName));
                }
                else
                    _SqlFieldList.Add(new KeyValuePair<string, string>(kv.Key, null));
            }

            // initialize
            _SqlInsert = null;
            // Statements are built on first read of their property and cached after that.
            _SqlUpdate = _SqlDelete = null;
        }

        // Build the SQL insert 
        private void BuildInsertStmt()
        {
            _SqlInsert = new StringBuilder();
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            foreach (KeyValuePair<string, string> item in _SqlFieldList)
            {
                sb1.AppendDelimited(item.Key, ",");
                // A null field becomes the literal NULL rather than a parameter.
                sb2.AppendDelimited(item.Value ?? "NULL", ",");
            }
            // Table and column names are placed as given. An empty field list yields empty
            // parentheses.
            this._SqlInsert.AppendFormat("INSERT INTO {0} ({1}) VALUES ({2})", m_tableName, sb1.ToString(), sb2.ToString());
        }

        // Build the SQL update stmt
        private void BuildUpdateStmt()
        {
            _SqlUpdate = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> item in _SqlFieldList)
                sb.AppendDelimited(item.Key + "=" + (item.Value ?? "NULL"), ",");

            this._SqlUpdate.AppendFormat("UPDATE {0} SET {1}", m_tableName, sb.ToString());
        }

        // Build the SQL delete stmt
        private void BuildDeleteStmt()
        {
            this._SqlDelete = new StringBuilder();
            this._SqlDelete.Append("DELETE FROM " + m_tableName);
        }

        // Build the SQL field name list
        private void BuildSqlFieldNameList()
        {
            _SqlFieldNameList = new List<string>();
            foreach (KeyValuePair<string, string> item in _SqlFieldList)
                _SqlFieldNameList.Add(item.Key);
        }

        // return the sql field list
        public List<string> FieldNameList
        {
            get
            {
                // _SqlFieldList never changes after the constructor, so the cached list stays in
                // step with it.
                if (_SqlFieldNameList == null)
                    BuildSqlFieldNameList();
                return _SqlFieldNameList;
            }
        }

        // Sql insert statment    
        public string SqlInsert
        {
            get
            {
                if (this._SqlInsert == null)
                    this.BuildInsertStmt();
                return this._SqlInsert.ToString();
            }
        }

        // Sql Update stmt
        public string SqlUpdate
        {
            get
            {
                if (this._SqlUpdate == null)
                    this.BuildUpdateStmt();
                return this._SqlUpdate.ToString();
            }
        }

        // Sql Delete Stmt
        public string SqlDelete
        {
            get
            {
                if (this._SqlDelete == null)
                    this.BuildDeleteStmt();
                return this._SqlDelete.ToString();
            }
        }

        // Convert types as necessary
        private string ConvertSqlTypes(object value)
        {
            // Null yields an empty string, not the SQL literal NULL.
            if (value == null)  return string.Empty;

            Type type = value.GetType();

            if (type.Equals(typeof(bool)))
            {
                if (!((bool)value)) return "0"; else return "1";
            }
            else if (type.Equals(typeof(DateTime)))
            {
                // Convert it to a string that sqlite can interpret
                DateTime dt = (DateTime)value;
                // Uses a 24-hour clock and drops fractions of a second and DateTime.Kind, so
                // 2:05:09.7 PM becomes 14:05:09.
                return dt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                // Converting to the value's own type changes nothing, so this is value.ToString()
                // under the current culture, which can affect decimal separators.
                return Convert.ChangeType(value, value.GetType()).ToString();
            }
        }
    }
}
