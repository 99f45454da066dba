/*
 * Defines log entry categories and writes one row per entry into SdCmdLogTbl through Sql. Insert
 * failures are not thrown. PluginLoad is 1, so the following members number 2 to 8, and Event,
 * stored in EntryTypeI, is 8.
 */
using System;

namespace Alvovio.Diag.Framework
{
    public class DbLog
    {
        public enum EntryType
        {
            Exception = 0,
            PluginLoad = 1,
            Rebooting,
            ReturnFromReboot,
            Error,
            Message,
            Success,
            Trace,
            Event,
        }

        public static void Entry(Db db, EntryType type, ObjectName source, string message)
        {
            Sql sql = new Sql(db, "SdCmdLogTbl");
            sql.AddField("Time_LTH", new FieldValue(DateTime.Now, false));
            sql.AddField("EntryTypeI", new FieldValue((int)type, false));
            sql.AddField("EntryType_LTH", type.ToString());
            sql.AddField("Entry_LTH", message);
            sql.Insert(DbException.Throw.No);
        }
    }
}
