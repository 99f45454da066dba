/*
 * Declares the ScheduledTaskFolders table with two Text columns, Path_LTH, the only one with a
 * unique index, and ParentFolder_LTH, plus static Field properties that pair the table name with
 * each column.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    #region ScheduledTaskFolders Table
    public class ScheduledTaskFolders : Table
    {
        private const string _tableName = "ScheduledTaskFolders";

        public static new string ToString()
        {
            return _tableName;
        }

        public enum Fields
        {
            [FieldEnum(FieldType.Text, FieldIndex.Unique)]
            Path_LTH,
            [FieldEnum(FieldType.Text)]
            ParentFolder_LTH,
        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Each access builds a new Field.
        /// </summary>
        public static Field Path_LTH            { get { return new Field(_tableName, Fields.Path_LTH); } }
        public static Field ParentFolder_LTH    { get { return new Field(_tableName, Fields.ParentFolder_LTH); } }
    }
    #endregion
}
