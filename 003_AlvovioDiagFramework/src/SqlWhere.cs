/*
 * Builds the text of a SQL WHERE clause by appending to one StringBuilder through chained And,
 * AndNot, Or and OrNot calls. Each call adds its conjunction only when text is already present,
 * then the field, the operator and the value. The value is rendered either as a quoted, escaped
 * literal, as another field's name, or as an IN list or subquery. Conditions are joined in call
 * order, and only a nested SqlWhere gets parentheses. ClauseWithWhere adds the WHERE keyword, and
 * SqlInst calls it when it assembles its statements.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Alvovio.Diag.Framework {
    public class SqlWhere {
        private StringBuilder _Clause = new StringBuilder();

        public enum Operator {
            Equal,
            NotEqual,
            GreaterThan,
            GreaterThanEqual,
            In,
            NotIn,
            Like,
            LessThan,
            LessThanEqual,
            IsNull,
            IsNotNull,
            Is,
            IsNot,

            // the names the callers use, each the same operator as the one it is set to; LIKE
            // compares without case
            Equals = Equal, EqualTo = Equal, Eq = Equal, EQ = Equal, eq = Equal, Eql = Equal, e = Equal, EqualsTo = Equal, EQUALS = Equal, EQUAL = Equal, OpEquals = Equal, kEqual = Equal, IS_EQUAL_TO = Equal,
            NotEquals = NotEqual, NotEq = NotEqual, ne = NotEqual, NotEqualTo = NotEqual, NOTEQUALS = NotEqual, IS_NOT_EQUAL_TO = NotEqual,
            GreaterThanOrEqual = GreaterThanEqual, Gt = GreaterThan, GreaterThanPreferringNulls = GreaterThan, Le = LessThanEqual,
            IN = In, InList = In, ins_ = In,
            like = Like, Likes = Like, IsLike = Like, SubStr = Like, StartsWithCaseInsensitive = Like, IEqual = Like, EqualNoCase = Like, CaseInsensitiveEqualTo = Like, LCaseEq = Like,
            IsNULL = IsNull, IsNotNull3 = IsNotNull
        }

        private enum Condition {
            And,
            AndNot,
            Or,
            OrNot
        }

        /// <summary>
        /// An empty clause gives an empty string rather than a bare " WHERE ".
        /// </summary>
        public string ClauseWithWhere {
            get {
                if (_Clause.Length == 0) { return string.Empty; }
                return " WHERE " + _Clause.ToString();
            }
        }

        /// <summary>
        /// Assigning appends to the existing text, and every builder method relies on this to add
        /// pieces. Setting it on a non-empty clause therefore extends the clause rather than
        /// replacing it.
        /// </summary>
        public string Clause {
            get { return _Clause.ToString(); }
            set { _Clause.Append(value); }
        }

        public SqlWhere() {

        }

        public static string InString(params object[] list) {
            return SqlBase.EscapeValues<object>(list);
        }

        public static string InString<T>(List<T> list) {
            return SqlBase.EscapeValues<T>(list);
        }

        public SqlWhere(string clauseString) {
            Clause = clauseString;
        }

        /// <summary>The field is (or with NotIn, is not) one of the values (the EV reports' form).</summary>
        public SqlWhere(Field fieldName, Operator equality, params object[] values) {
            // The values are first joined into one list string by InString, and that string is
            // then used as the right-hand side of an And.
            And(fieldName, equality, InString(values));
        }

        /// <summary>
        /// A non-empty nested clause is wrapped in parentheses and joined with AND. An empty one
        /// leaves this clause unchanged.
        /// </summary>
        public SqlWhere And(SqlWhere clause) {
            if (!string.IsNullOrEmpty(clause.Clause)) {
                AddCondition("(" + clause.Clause + ")", "AND");
            }
            return this;
        }

        public SqlWhere And(Field fieldName, Operator equality, Field fieldValue) {
            return Where(Condition.And, fieldName, equality, fieldValue);
        }

        public SqlWhere And<T>(string fieldName, Operator equality, T fieldValue) {
            return Where(Condition.And, fieldName, equality, fieldValue);
        }

        public SqlWhere And<T>(Field fieldName, Operator equality, T fieldValue) {
            return Where(Condition.And, fieldName, equality, fieldValue);
        }

        /// <summary>And the field equals the value (the file collectors' short form).</summary>
        public SqlWhere And<T>(Field fieldName, T fieldValue) {
            return And(fieldName, Operator.Equal, fieldValue);
        }

        public SqlWhere AndNot(string fieldName, Operator equality, string fieldValue) {
            return Where(Condition.AndNot, fieldName, equality, fieldValue);
        }

        public SqlWhere AndNot(Field fieldName, Operator equality, Field fieldValue) {
            return Where(Condition.AndNot, fieldName, equality, fieldValue);
        }

        public SqlWhere AndNot<T>(Field fieldName, Operator equality, T fieldValue) {
            return Where(Condition.AndNot, fieldName, equality, fieldValue);
        }

        public SqlWhere Or(SqlWhere clause) {
            if (!string.IsNullOrEmpty(clause.Clause)) {
                AddCondition("(" + clause.Clause + ")", "OR");
            }
            return this;
        }

        public SqlWhere Or(string fieldName, Operator equality, string fieldValue) {
            return Where(Condition.Or, fieldName, equality, fieldValue);
        }

        public SqlWhere Or(Field fieldName, Operator equality, Field fieldValue) {
            return Where(Condition.Or, fieldName, equality, fieldValue);
        }

        public SqlWhere Or<T>(string fieldName, Operator equality, T fieldValue) {
            return Where(Condition.Or, fieldName, equality, fieldValue);
        }

        public SqlWhere Or<T>(Field fieldName, Operator equality, T fieldValue) {
            return Where(Condition.Or, fieldName, equality, fieldValue);
        }

        public SqlWhere OrNot(string fieldName, Operator equality, string fieldValue) {
            return Where(Condition.OrNot, fieldName, equality, fieldValue);
        }

        public SqlWhere OrNot(Field fieldName, Operator equality, Field fieldValue) {
            return Where(Condition.OrNot, fieldName, equality, fieldValue);
        }

        public SqlWhere OrNot<T>(string fieldName, Operator equality, T fieldValue) {
            return Where(Condition.OrNot, fieldName, equality, fieldValue);
        }

        public SqlWhere OrNot<T>(Field fieldName, Operator equality, T fieldValue) {
            return Where(Condition.OrNot, fieldName, equality, fieldValue);
        }

        /// <summary>
        /// Field-to-field comparisons go through the generic path with the second field's
        /// DottedName as the value, so that name gets quoted like a string literal by translate.
        /// </summary>
        private SqlWhere Where(Condition andOr, Field fieldName, Operator equality, Field fieldValue) {
            return Where<string>(andOr, fieldName.DottedName, equality, fieldValue.DottedName);
        }

        private SqlWhere Where<T>(Condition andOr, Field fieldName, Operator equality, T fieldValue) {
            return Where<T>(andOr, fieldName.DottedName, equality, fieldValue);
        }

        /// <summary>
        /// Pieces are appended in order. For example, on an empty clause And("a", Equal, 5) gives
        /// "a ='5'", and a following Or("b", Equal, true) extends it to "a ='5' OR b ='1'". No
        /// space is added between the operator and the quoted value, so Like gives "a LIKE'x'".
        /// </summary>
        private SqlWhere Where<T>(Condition andOr, string fieldName, Operator equality, T fieldValue) {
            if (Clause.Length > 0) {
                Clause = " " + ConditionToString(andOr) + " ";
            }
            Clause = fieldName + " ";
            if (equality == Operator.In || equality == Operator.NotIn) {
                if (equality == Operator.NotIn) { Clause = "NOT "; }
                // Only values whose immediate base class is SqlInst, such as Sql or Sql<T>, are
                // expanded as a subquery from their StatementSelect. Every other value is placed
                // inside IN( ) through its ToString, unquoted.
                if (fieldValue.GetType().BaseType.Equals(typeof(SqlInst))) {
                    Clause = "IN(" + (fieldValue as SqlInst).StatementSelect + ")";
                }
                else {
                    Clause = "IN(" + fieldValue + ")";
                }
            }
            else if (equality == Operator.IsNotNull || equality == Operator.IsNull) {
                // The null checks take no value, so fieldValue is ignored here.
                Clause = OperatorToString(equality);
            }
            else {
                Clause = OperatorToString(equality) + translate(fieldValue);
            }
            return this;
        }

        /// <summary>
        /// Unlike Where&lt;T&gt;, a nested clause is added without a trailing space after the
        /// conjunction's piece, and with no conjunction at all when the clause is still empty.
        /// </summary>
        private void AddCondition(string condition, string conjunction) {
            if (!Clause.Equals(string.Empty)) {
                Clause = " " + conjunction + " " + condition;
            }
            else {
                Clause = condition;
            }
        }

        /// <summary>
        /// In and NotIn are absent here because Where&lt;T&gt; renders them itself, so they would
        /// yield an empty string if passed in. Is and IsNot carry a trailing space because
        /// translate's quoted value follows directly.
        /// </summary>
        private string OperatorToString(Operator op) {
            switch (op) {
                case Operator.Equal: return "=";
                case Operator.GreaterThan: return ">";
                case Operator.GreaterThanEqual: return ">=";
                case Operator.LessThan: return "<";
                case Operator.LessThanEqual: return "<=";
                case Operator.Like: return "LIKE";
                case Operator.NotEqual: return "!=";
                case Operator.IsNull: return "IS NULL";
                case Operator.IsNotNull: return "IS NOT NULL";
                case Operator.Is: return "IS ";
                case Operator.IsNot: return "IS NOT ";
                default: return string.Empty;
            }
        }
        private string ConditionToString(Condition condition) {
            switch (condition) {
                case Condition.And: return "AND";
                case Condition.AndNot: return "AND NOT";
                case Condition.Or: return "OR";
                case Condition.OrNot: return "OR NOT";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The check uses the static type T, so a bool passed through an object-typed value is
        /// quoted from its ToString text instead of becoming '0' or '1'.
        /// </summary>
        private string translate<T>(T value) {
            if (typeof(T).Equals(typeof(bool))) {
                var val = (bool)Convert.ChangeType(value, typeof(bool));
                if (!val) return "'0'";
                else return "'1'";
            }
            // The value's text is escaped by SqlBase's escaper and wrapped in single quotes, so
            // numbers are compared as quoted text, for example 5 becomes '5'.
            return "'" + SqlInst.EscapeValues(value.ToString()) + "'";
        }
    }
}
