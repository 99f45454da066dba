namespace Alvovio.Diag.Framework {
    /// <summary>
    /// A class to define the conditions where a Report is available.
    /// This is a "For" class that calls out ScriptItems that are included in the report
    /// </summary>
    public class Condition {
        /// <summary>
        /// Unique Name of the report
        /// </summary>
        public string ForName {
            // The report name that this condition refers to.
            get; set;
        }

    }
}
