using Alvovio.Diag.Tables;
using Alvovio.Help;


namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Represents query column to UK Table Column Map, 
    /// if 'Name' doesn't exist in UK_View, compile-time error can be thrown.
    /// </summary>
    public class PsMap
    {
        /// <summary>
        /// The column name must exist in the view it is mapped to.
        /// </summary>
        public string Name { get; set; } // UK Table Column Name
        public SdView View { get; set; }
    }
}
