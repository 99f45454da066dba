using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using Alvovio.Diag.Database;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// @test:Equals,Setting.Enabled,Pass,None,Verify that Auto-protect is turned on.
    /// @product_setting:Setting.Enabled,Pass,None,Verify that Auto-protect is turned on.
    /// </summary>
    [ContentProperty("ExpressionList")]
    public class ProductSetting : Test , ITest{

        /// <summary>
        /// Expressions to match for string values
        /// </summary>
        public List<IfMatchSetting> ExpressionList {
            get; set;
        }

        /// <summary>
        /// Lookup Name for the setting
        /// </summary>
        public string LookupName {
            get; set;
        }

        /// <summary>
        /// Constructor to initialize lists
        /// </summary>
        public ProductSetting() {
            // The list is created here so that XAML content items can be added to it directly.
            ExpressionList = new List<IfMatchSetting>();
        }

        /// <summary>
        /// Read the setting state and report the first matching expression
        /// </summary>
        /// <param name="report">Report to send data to.</param>
        public void Run(Report report) {

            // DISABLED is only the starting value; ExecuteScalar either replaces it or throws
            // before any expression runs.
            SdProdSettingTbl.State value = SdProdSettingTbl.State.Disabled;
            var sql = new Sql<SdProdSettingTbl>(report.Db);
            sql.AddField(SdProdSettingTbl.StateI);
            // LookupName is expected to select a single row, and only the state column is read.
            sql.Where.And(SdProdSettingTbl.LookupName, SqlWhere.Operator.Equals, LookupName);
            try {
                value = sql.ExecuteScalar<SdProdSettingTbl.State>();
                foreach (var item in ExpressionList) {
                    // Only the first matching expression adds a test, although each one before it
                    // may still send a ping.
                    if (item.Match(this, report, value)) {
                        break;
                    }
                }
            } catch (DbException) {
                //Database issue
            }
        }
    }
}
