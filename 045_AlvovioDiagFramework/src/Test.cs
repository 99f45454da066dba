using System;
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Base Class for tests used with a report
    /// </summary>
    public class Test {

        /// <summary>
        /// Unique Name of the test
        /// </summary>
        public string ForName {
            get; set;
        }

        /// <summary>
        /// Unique Guid of the test
        /// </summary>
        public string TestGuid {
            get; set;
        }

        /// <summary>
        /// Report to have access to the data
        /// </summary>
        protected internal Report Report {
            get; set;
        }

        /// <summary>
        /// Find the ScriptItem using its name
        /// </summary>
        /// <param name="name">Name of the item you want</param>
        /// <returns>The item from this name</returns>
        internal ScriptItem FindReportableItem(string name) {
            ScriptItem item;
            // The lookup requires Report to be set first, as RegValue.Run does; a null Report
            // throws here.
            if (Report.ScriptItemList.TryGetValue(name, out item)) {
                return item;
            } else {
                // A missing name gives null rather than an exception, so callers must check the
                // result.
                return null;
            }
        }

        /// <summary>
        /// Pass back the Guid for this test
        /// </summary>
        /// <returns></returns>
        public string GetGuidForTest() {
            // An empty TestGuid falls back to ForName, so ForName must be unique among tests
            // without a Guid.
            if (!string.IsNullOrEmpty(TestGuid)) {
                return TestGuid;
            } else {
                return ForName;
            }
        }
    }
}
