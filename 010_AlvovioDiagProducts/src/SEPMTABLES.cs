using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// One query of the additional database queries: the local table it fills, its SQL, and the
    /// column names where the result file has no header row (the embedded database's output).
    /// </summary>
    class SEPMTABLES
    {
        internal string TableName { get; private set; }
        internal string TableQuery { get; private set; }
        internal List<string> Columns { get; private set; }

        internal SEPMTABLES(string tableName, string tableQuery)
        {
            TableName = tableName;
            TableQuery = tableQuery;
            Columns = new List<string>();
        }
    }
}
