/*
 * Holds only the table name, returned by its static ToString, and declares no columns.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SdErrorTbl
    {
        private const string _tableName = "SdErrorTbl";
        new public static string ToString ()
        {
            return _tableName;
        }
    }
}
