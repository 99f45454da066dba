using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Table of paths the cleanup tracks. A path identifies an item, as Save in SelsarexCleanupItem
    /// matches on it.
    /// </summary>
    public class SelsarexCleanupTbl : Table
    {
        const string _tableName = "SelsarexCleanupTbl";

        new public static string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            /// <summary>
            /// Limited to 500 characters, not the default length, and has no index, so each lookup
            /// by path may scan the table.
            /// </summary>
            [FieldEnum(FieldType.Str, FieldIndex.None, MaxLength=500)]
            Path,

            /// <summary>
            /// Status and Type hold the numeric values of the SelsarexDeletionStatus and
            /// SelsarexItemType enums on the row type.
            /// </summary>
            [FieldEnum(FieldType.Num)]
            Status,

            [FieldEnum(FieldType.Num)]
            Type,

            [FieldEnum(FieldType.Bool)]
            IsMarkedForDeletion,

            [FieldEnum(FieldType.Date)]
            ModifiedOn
        }

        public static Field Path { get { return new Field(_tableName, Fields.Path); } }
        public static Field Status { get { return new Field(_tableName, Fields.Status); } }
        public static Field Type { get { return new Field(_tableName, Fields.Type); } }
        public static Field IsMarkedForDeletion { get { return new Field(_tableName, Fields.IsMarkedForDeletion); } }
        public static Field ModifiedOn { get { return new Field(_tableName, Fields.ModifiedOn); } }
    }
}
