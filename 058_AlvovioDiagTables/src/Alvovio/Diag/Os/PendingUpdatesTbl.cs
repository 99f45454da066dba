using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Reboot-pending changes: the file renames and deletes Windows applies at the next start, and
    /// the updates that ask for a reboot (ScPendingUpdates).
    /// </summary>
    public class PendingUpdatesTbl : Table
    {
        private const string _tableName = "PendingUpdatesTbl";

        public static new string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            [FieldEnum(FieldType.String)] Source_LTH = 0,
            [FieldEnum(FieldType.String)] Destination_LTH,
            [FieldEnum(FieldType.String)] UpdateType_LTH,
        }

        public static Field Source_LTH { get { return new Field(_tableName, Fields.Source_LTH); } }

        public static Field Destination_LTH { get { return new Field(_tableName, Fields.Destination_LTH); } }

        public static Field UpdateType_LTH { get { return new Field(_tableName, Fields.UpdateType_LTH); } }
    }

    public class PendingUpdates : TableRow<PendingUpdates, PendingUpdatesTbl>
    {
        [FieldProperty(typeof(PendingUpdatesTbl), PendingUpdatesTbl.Fields.Source_LTH)]
        public string Source { get; set; }

        [FieldProperty(typeof(PendingUpdatesTbl), PendingUpdatesTbl.Fields.Destination_LTH)]
        public string Destination { get; set; }

        [FieldProperty(typeof(PendingUpdatesTbl), PendingUpdatesTbl.Fields.UpdateType_LTH)]
        public string UpdateType { get; set; }

        public PendingUpdates() { }

        public PendingUpdates(string source, string destination, string updateType)
        {
            Source = source;
            Destination = destination;
            UpdateType = updateType;
        }
    }
}
