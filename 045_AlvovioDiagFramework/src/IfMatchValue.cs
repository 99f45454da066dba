using System;
using Alvovio.Diag.Database;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// IfMatchValue is used to compare a user defined value against a preset value
    /// @test:Equals,Value,abc
    /// @test:NotEquals,Value,abc,Pass,None,Setting is NOT configured correctly
    /// </summary>
    public class IfMatchValue : MatchBase, IExpression {

        public enum ConditionType {
            Equals,
            NotEquals,
            GreaterThan,
            LessThan,
        }

        public enum IfType {
            RegValue,
        }

        /// <summary>
        /// Defines what the type <T> is in the string
        /// </summary>
        public IfType Type {
            get; set;
        }
        /// <summary>
        /// Type of comparison
        /// </summary>
        public ConditionType Condition {
            get; set;
        }

        /// <summary>
        /// Value to compare against
        /// </summary>
        public string Value {
            get; set;
        }

        /// <summary>
        /// How to expand, used for RegValue
        /// </summary>
        public ExpandBy ExpandBy {
            get; set;
        }

        public IfMatchValue() {
            // ExpandBy is set here but is not read by Match.
            ExpandBy = ExpandBy.None;
            // Equals is the default, so an expression written without a Condition tests for
            // equality.
            Condition = IfMatchValue.ConditionType.Equals;
        }

        /// <summary>
        /// Convert Value to the type of userValue and compare them using Condition.
        /// On a match the test is added to the report.
        /// </summary>
        /// <param name="iTest">Test that owns this expression</param>
        /// <param name="report">Report to send data to</param>
        /// <param name="userValue">Value found by the test</param>
        /// <returns>If a match was found</returns>
        public bool Match<T>(ITest iTest, Report report, T userValue) where T : IComparable<T> {
            // Value is converted to T on every call; if it cannot be converted the default of T is
            // used, so a bad Value compares as zero or null instead of throwing.
            var ConditionValue = SdConvert.ChangeType<T>(Value, default(T));
            bool fMatch = false;
            switch (Condition) {
                // For a reference type T whose conversion gives null, calling Equals on
                // ConditionValue would throw.
                case IfMatchValue.ConditionType.Equals: fMatch = ConditionValue.Equals(userValue); break;
                case IfMatchValue.ConditionType.NotEquals: fMatch = !ConditionValue.Equals(userValue); break;
                // GreaterThan means the configured Value is greater than the found value. For
                // example, Value "10" with userValue 5 matches.
                case IfMatchValue.ConditionType.GreaterThan: fMatch = ConditionValue.CompareTo(userValue) > 0; break;
                // LessThan means the configured Value is less than the found value. For example,
                // Value "10" with userValue 20 matches.
                case IfMatchValue.ConditionType.LessThan: fMatch = ConditionValue.CompareTo(userValue) < 0; break;
            }

            if (fMatch) {
                report.AddTest(new RptTestSingleCol(iTest.GetGuidForTest(), Status, TitleForRpt.FindTitle(report.TitleList, Status)));
            }
            return fMatch;
        }
    }
}
