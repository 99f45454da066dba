using System.Windows.Markup;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// DataFormatter formats data for use by Viewer within Alvovio Diagnostic Explorer, 
    /// see developer documentation for more details.
    /// </summary>
    public abstract class DataFormatter : ScriptCmd, IStatement
    {
        /// <summary>
        /// The ForName defines the description assigned to a register (i.e., name/value assignment) which allows SDExp to recognize the
        /// allocated value and trigger an author defined action.
        /// </summary>
        public string ForName { get; set; }
    }
}
