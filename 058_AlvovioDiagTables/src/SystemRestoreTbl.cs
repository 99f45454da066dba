/*
 * Declares the system restore table's columns. The Fields enum gives each column its storage type,
 * and static properties turn those members into Field values tagged with the table name. EventType
 * and RestorePointType name the codes that SystemRestore's enum-typed properties map onto the
 * EventTypeI and RestorePointTypeI columns.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SystemRestoreTbl : Table
    {
        private const string _tableName = "SystemRestoreTbl";
        /// <summary>
        /// This is static and marked new, so it only answers when called on the type name. A
        /// reference typed as Table or object still runs the inherited instance ToString.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public static Field Description_LTH
        {
            // Each read builds a new Field from the table name and the enum member, and the other
            // static properties repeat this form.
            get { return new Field(_tableName, Fields.Description_LTH); }
        }

        public static Field CreationTime_LTH
        {
            get { return new Field(_tableName, Fields.CreationTime_LTH); }
        }

        public static Field EventTypeI
        {
            get { return new Field(_tableName, Fields.EventTypeI); }
        }

        public static Field EventType_LTH
        {
            get { return new Field(_tableName, Fields.EventType_LTH); }
        }

        public static Field RestorePointTypeI
        {
            get { return new Field(_tableName, Fields.RestorePointTypeI); }
        }

        public static Field RestorePointType_LTH
        {
            get { return new Field(_tableName, Fields.RestorePointType_LTH); }
        }

        public static Field SequenceNumber_LTH
        {
            get { return new Field(_tableName, Fields.SequenceNumber_LTH); }
        }

        /// <summary>
        /// Members take the values 0 to 6 in declaration order, so inserting or reordering members
        /// shifts every later value.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Char)]
            Description_LTH,
            [FieldEnum(FieldType.Char)]
            CreationTime_LTH,
            [FieldEnum(FieldType.Int)]
            EventTypeI,
            [FieldEnum(FieldType.Char)]
            EventType_LTH,
            [FieldEnum(FieldType.Int)]
            RestorePointTypeI,
            [FieldEnum(FieldType.Char)]
            RestorePointType_LTH,
            [FieldEnum(FieldType.Int)]
            SequenceNumber_LTH
        }


        public enum EventType
        {
            BEGIN_SYSTEM_CHANGE = 100,
            END_SYSTEM_CHANGE = 101,
            BEGIN_NESTED_SYSTEM_CHANGE = 102,
            END_NESTED_SYSTEM_CHANGE = 103
        }

        /// <summary>
        /// Values are explicit and not contiguous. Casting an integer such as 5 gives an unnamed
        /// enum value rather than an error.
        /// </summary>
        public enum RestorePointType
        {
            APPLICATION_INSTALL = 0,
            APPLICATION_UNINSTALL = 1,
            RESTORE = 6,
            CHECKPOINT = 7,
            DEVICE_DRIVER_INSTALL = 10,
            FIRST_RUN = 11,
            MODIFY_SETTINGS = 12,
            CANCELLED_OPERATION = 13,
            BACKUP_RECOVERY = 14
        }
    }
}
