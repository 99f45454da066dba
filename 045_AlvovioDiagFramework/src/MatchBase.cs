using System.Xml.Serialization;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Base class for the expressions that are matched in a report test
    /// </summary>
    public class MatchBase {

        /// <summary>
        /// Name of this test
        /// </summary>
        public string TestName {
            get; set;
        }
        /// <summary>
        /// Telemetry Name
        /// </summary>
        public string TelemetryName {
            // When empty, the setting match sends no telemetry ping.
            get; set;
        }

        /// <summary>
        /// Status to return for this test.
        /// </summary>
        public SdRptTbl.StatusType Status {
            // Status given to the report entry when the expression matches; it also picks the
            // entry title.
            get; set;
        }
    }
}
