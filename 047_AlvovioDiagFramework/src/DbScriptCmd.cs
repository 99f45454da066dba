/*
 * UpdateRunStatus takes a database, row id and status and returns without any effect.
 */
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    internal class DbScriptCmd
    {
        internal static void UpdateRunStatus(Db db, long rowId, SdCmdTbl.Status status)
        {
        }
    }
}
