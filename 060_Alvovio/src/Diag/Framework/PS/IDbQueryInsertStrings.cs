using System.Collections.Generic;

namespace Alvovio.Diag.Framework.PS
{
    /// <summary>
    /// A source of named strings (from markup or a library class) added into a query's map.
    /// </summary>
    public interface IDbQueryInsertStrings
    {
        void Compile(Dictionary<string, string> map);
    }
}
