/*
 * Declares two classes, RowBase and RowMultiple, each holding only an empty parameterless
 * constructor and no other members.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;


namespace Alvovio.Diag
{
    // -----------------------------------------------------------------------
    public class RowBase
    {
        public RowBase()
        {
        }
    }

    // -----------------------------------------------------------------------
    public class RowMultiple
    {
        public RowMultiple()
        {
        }

    }

}
