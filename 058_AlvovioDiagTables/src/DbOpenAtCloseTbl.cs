/*
 * Declares a table with a text Source column and a boolean UsingAnotherConnection column, exposing
 * each through a static accessor that returns a new Field bound to the DbOpenAtCloseTbl name.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class DbOpenAtCloseTbl : Table
    {
        #region Class Members
        private const string _tableName = "DbOpenAtCloseTbl";

        public static string ToString()
        {
            return _tableName;
        }

        public enum Fields
        {
            [FieldEnum(FieldType.TEXT)]
            Source,
            [FieldEnum(FieldType.BOOLEAN)]
            UsingAnotherConnection
        }

        public Fields Columns { get; private set; }

        public static Field Source { get { return new Field(_tableName, Fields.Source); } }
        public static Field UsingAnotherConnection { get { return new Field(_tableName, Fields.UsingAnotherConnection); } }

        #endregion
    }
}
