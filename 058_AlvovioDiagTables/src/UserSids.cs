/*
 * Declares the four columns of the user SID table as Fields members, with a static property
 * wrapping each member in a Field tagged with the table name.
 */
using System;
using Alvovio.Diag.Framework;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Alvovio.Diag.Tables
{
    public class UserSids : Table
    {
        private const string _tableName = "UserSids";
        public static new string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Typed as the Fields enum and settable only inside this class.
        /// </summary>
        public Fields Columns { get; private set; }

        public static Field SID_LTH
        {
            get { return new Field(_tableName, Fields.SID_LTH);}
        }

        public static Field Domain_LTH
        {
            get { return new Field(_tableName, Fields.Domain_LTH); }
        }

        public static Field Name_LTH
        {
            get { return new Field(_tableName, Fields.Name_LTH); }
        }

        public static Field SidType_LTHD
        {
            get { return new Field(_tableName, Fields.SidType_LTHD); }
        }

        /// <summary>
        /// Three text columns come first, followed by SidType_LTHD, the only integer column. Values
        /// run 0 to 3 in declaration order.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Char)]
            SID_LTH,
            [FieldEnum(FieldType.Char)]
            Domain_LTH,
            [FieldEnum(FieldType.Char)]
            Name_LTH,
            [FieldEnum(FieldType.Int)]
            SidType_LTHD
        }
    }
}
