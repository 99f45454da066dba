using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// @test:Equals,Value,abc,Pass,None,Product  does not appear to be installed correctly
    /// @test:NotEquals,Value,abc,Warn,Sample,
    /// </summary>
    public class RegValue : Test, ITest {

        /// <summary>
        /// How to expand the string
        /// </summary>
        public ExpandBy ExpandBy {
            get; set;
        }

        /// <summary>
        /// Value to compare against
        /// </summary>
        public string Value {
            get; set;
        }


        /// <summary>
        /// Expressions to match for string values
        /// </summary>
        public List<IExpression> ExpressionList {
            get; set;
        }

        /// <summary>
        /// Constructor to initialize lists
        /// </summary>
        public RegValue() {
            ExpressionList = new List<IExpression>();
        }

        /// <summary>
        /// Using the guid from scriptitem, find the value. Compare it with the users question,
        /// report test to proper outcome
        /// </summary>
        /// <param name="report">Report used</param>
        public void Run(Report report) {
            // Report is stored so that inherited helpers such as FindReportableItem can reach the
            // report data.
            Report = report;
            ScriptItem item;
            if (Report.ScriptItemList.TryGetValue(ForName, out item)) {
                StRegValue regV;
                //Go with the Uid[0]
                ScRegValue stItem = item as ScRegValue;
                // The value is read only when the item is a registry item with exactly one Uid;
                // zero or several Uids are skipped without a report entry.
                if (stItem != null && stItem.Uids.Count == 1) {
                    regV = StRegValue.Lookup(report.Db,stItem.Uids[0].uid);
                    bool fMatch;
                    foreach (var exp in ExpressionList) {
                        fMatch = false;
                        // String-typed values are compared as text and numeric types as the 64-bit
                        // QWORD value; other types never match.
                        if (StRegEnum.GetDataType(regV.Type).Equals(typeof(string))) {
                            fMatch = exp.Match(this, report, regV.ToString());
                        } else if (StRegEnum.IsNumeric(regV.Type)) {
                            fMatch = exp.Match(this, report, regV.QwordValue);
                        }
                        // The loop stops at the first matching expression, so order in
                        // ExpressionList decides which result is reported.
                        if (fMatch) {
                            break;
                        }
                    }
                }
            }
        }
    }
}
