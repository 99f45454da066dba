/*
 * Defines the CurrentUserGroupsTbl schema with two text columns, the group SID and the account
 * name, plus static accessors that each return a new Field bound to this table.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class CurrentUserGroupsTbl : Table
    {
        #region Class Members
        private const string _tableName = "CurrentUserGroupsTbl";

        public static string ToString()
        {
            return _tableName;
        }

        public enum Fields
        {
            /// <summary>
            /// Neither column passes an index or length option to FieldEnum.
            /// </summary>
            [FieldEnum(FieldType.TEXT)]
            GroupSID_LTH,
            [FieldEnum(FieldType.TEXT)]
            AccountName_LTH
        }

        public Fields Columns { get; private set; }

        public static Field GroupSID_LTH { get { return new Field(_tableName, Fields.GroupSID_LTH); } }
        public static Field AccountName_LTH { get { return new Field(_tableName, Fields.AccountName_LTH); } }

        #endregion
    }
}
