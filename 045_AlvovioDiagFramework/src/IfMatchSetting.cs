using System;
using Alvovio.Diag.Database;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// IfMatchSetting is used to compare a setting value against a preset value
    /// @test:Equals,Setting.Enabled
    /// @test:NotEquals,Setting.Enabled,Pass,None,Need to Turn off Auto protect.
    /// </summary>
    public class IfMatchSetting : MatchBase {


        public enum ConditionType {
            Equals,
            NotEquals,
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
        public SdProdSettingTbl.State State {
            get; set;
        }

        public IfMatchSetting() {
            State = SdProdSettingTbl.State.Disabled;
        }

        /// <summary>
        /// Compare the given state with State using Condition.
        /// On a match the test is added to the report.
        /// When the setting is available, a ping is sent if TelemetryName is set.
        /// </summary>
        /// <param name="iTest">Test that owns this expression</param>
        /// <param name="report">Report to send data to</param>
        /// <param name="state">State read for the setting</param>
        /// <returns>If a match was found</returns>
        public bool Match(ITest iTest, Report report, SdProdSettingTbl.State state) {
            bool fMatch = false;

            switch (Condition) {
                // Both cases compare the enum values directly, so only the exact state counts as
                // equal.
                case ConditionType.Equals: fMatch = state.Equals(State); break;
                case ConditionType.NotEquals: fMatch = !state.Equals(State); break;
            }
            if (fMatch) {
                // The title comes from the report's TitleList for this expression's Status; with
                // no entry for that status the title is empty.
                report.AddTest(new RptTestSingleCol(iTest.GetGuidForTest(), Status, TitleForRpt.FindTitle(report.TitleList, Status)));
            }
            // NOT_AVAILABLE suppresses telemetry but not the report entry, so a NotEquals test can
            // still add a result for a missing setting.
            if (state != SdProdSettingTbl.State.NoData) {
                if (!string.IsNullOrEmpty(TelemetryName)) {
                    // The ping carries the expected State, not the state read, and is sent whether
                    // or not the expression matched.
                    TestStatus.SendPing(Status, report.ShortName, TelemetryName, State.ToString());
                }
            }
            return fMatch;
        }
    }
}
