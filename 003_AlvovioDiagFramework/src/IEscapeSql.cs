using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Returned text is placed directly into SQL, so escaping must match the dialect of the
    /// database in use.
    /// </summary>
    public interface IEscapeSql
    {
        /// <summary>
        /// Return an SQL escaped string, appropriate for the underlying DB
        /// </summary>
        string EscapeValue<T>(T value);

        /// <summary>
        /// Given an IEnumerable source, return a string appropriate for
        /// placement in an SQL query (ie. an IN() clause)
        /// </summary>
        string EscapeValueList<T>(IEnumerable<T> values);
    }
}
