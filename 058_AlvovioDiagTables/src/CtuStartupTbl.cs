/*
 * Describes the CtuStartupTbl schema: the table name, one Fields enum member per column, and a
 * static Field accessor per column. Each member's FieldEnum attribute gives the column type and
 * options. Row classes such as CtuStartupItem use the accessors in queries and update lists. Each
 * accessor builds a new Field on every call from the table name and the matching enum member.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class CtuStartupTbl : Table
    {
        #region Class Members
        private const string _tableName = "CtuStartupTbl";

        /// <summary>
        /// Static, so callers such as CtuStartupItem.Save get the table name without needing an
        /// instance.
        /// </summary>
        public static string ToString()
        {
            return _tableName;
        }

        public enum Fields
        {
            [FieldEnum(FieldType.INTEGER)]
            Id,
            /// <summary>
            /// ORDINAL columns back the enum-typed properties InitialStatus, CurrentStatus and
            /// StartupType in CtuStartupItem.
            /// </summary>
            [FieldEnum(FieldType.ORDINAL)]
            InitialStatus,
            [FieldEnum(FieldType.ORDINAL)]
            CurrentStatus,
            /// <summary>
            /// ProgramName and FileName carry FieldIndex.PART with a numeric argument, while
            /// Publisher uses FieldIndex.NONE; Path and ErrorMessage pass no options.
            /// </summary>
            [FieldEnum(FieldType.TEXT, FieldIndex.PART, 50)]
            ProgramName,
            [FieldEnum(FieldType.TEXT, FieldIndex.NONE, 50)]
            Publisher,
            [FieldEnum(FieldType.TEXT, FieldIndex.PART, 500)]
            FileName,
            [FieldEnum(FieldType.ORDINAL)]
            StartupType,
            [FieldEnum(FieldType.TEXT)]
            Path,
            [FieldEnum(FieldType.BOOLEAN)]
            IsError,
            [FieldEnum(FieldType.TEXT)]
            ErrorMessage,
            [FieldEnum(FieldType.DATETIME)]
            CreatedOn,
            [FieldEnum(FieldType.DATETIME)]
            ModifiedOn
        }

        public Fields Columns { get; private set; }

        public static Field Id { get { return new Field(_tableName, Fields.Id); } }
        public static Field InitialStatus { get { return new Field(_tableName, Fields.InitialStatus); } }
        public static Field CurrentStatus { get { return new Field(_tableName, Fields.CurrentStatus); } }
        public static Field ProgramName { get { return new Field(_tableName, Fields.ProgramName); } }
        public static Field Publisher { get { return new Field(_tableName, Fields.Publisher); } }
        public static Field FileName { get { return new Field(_tableName, Fields.FileName); } }
        public static Field StartupType { get { return new Field(_tableName, Fields.StartupType); } }
        public static Field Path { get { return new Field(_tableName, Fields.Path); } }
        public static Field IsError { get { return new Field(_tableName, Fields.IsError); } }
        public static Field ErrorMessage { get { return new Field(_tableName, Fields.ErrorMessage); } }
        public static Field CreatedOn { get { return new Field(_tableName, Fields.CreatedOn); } }
        public static Field ModifiedOn { get { return new Field(_tableName, Fields.ModifiedOn); } }

        #endregion
    }
}
