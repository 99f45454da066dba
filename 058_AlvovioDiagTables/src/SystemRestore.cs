/*
 * Describes one system restore point row. FieldProperty binds each property to a column of
 * SystemRestoreTbl, and TableRow is typed with this class and that table.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SystemRestore : TableRow<SystemRestore, SystemRestoreTbl>
    {
        #pragma warning disable 0659
        // No Equals operator is needed
        [FieldProperty(typeof(SystemRestoreTbl), SystemRestoreTbl.Fields.Description_LTH)]
        public string Description { get; set; }

        [FieldProperty(typeof(SystemRestoreTbl), SystemRestoreTbl.Fields.CreationTime_LTH)]
        public string CreationTime { get; set; }

        /// <summary>
        /// Names two columns for one enum-typed property: the integer EventTypeI and the text
        /// EventType_LTH. RestorePointType below follows the same pattern.
        /// </summary>
        [FieldProperty(typeof(SystemRestoreTbl), SystemRestoreTbl.Fields.EventTypeI, SystemRestoreTbl.Fields.EventType_LTH)]
        public SystemRestoreTbl.EventType EventType { get; set; }

        [FieldProperty(typeof(SystemRestoreTbl), SystemRestoreTbl.Fields.RestorePointTypeI, SystemRestoreTbl.Fields.RestorePointType_LTH)]
        public SystemRestoreTbl.RestorePointType RestorePointType { get; set; }

        [FieldProperty(typeof(SystemRestoreTbl), SystemRestoreTbl.Fields.SequenceNumber_LTH)]
        public int SequenceNumber { get; set; }
    }
}
